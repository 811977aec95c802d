/*
 * Runs a scripted tutorial as a chain of Unity coroutines. Play numbers the steps and starts
 * StartPlay, which walks the task list. For each task it slides in a character bubble, moves the
 * player to the task's menu if needed, and then waits for the input that the task type requires.
 * The shared fields currentTask, viewToHit and blockRayCast connect these coroutines to
 * IsRaycastLocationValid, which decides which taps this overlay absorbs. ForceFinish clears
 * currentTask, and the wait loops and StartPlay check it to stop early. TutorialScenario builds
 * fixed task lists, and TutorialTask holds the settings for each step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Acts as a full-screen tap filter through ICanvasRaycastFilter. While a step waits on a view,
/// only taps inside that view reach the game underneath.
/// </summary>
public class TutorialPlayer: MonoBehaviour, ICanvasRaycastFilter
{
    public GameController game;
    public SceneController scene;

    public Image charNode;
    public Text textNode;
    public RectTransform tutorialNode;
    public CanvasGroup group;
    
    /// <summary>
    /// Used only while viewToHit is null. True makes the overlay catch every tap; false lets every
    /// tap through.
    /// </summary>
    public bool blockRayCast;
    /// <summary>
    /// When set, it overrides blockRayCast: taps inside this rect pass through and all other taps
    /// are caught.
    /// </summary>
    private RectTransform viewToHit; 
			
    /// <summary>
    /// Set by Hit and polled each frame by WaitForPress.
    /// </summary>
    public bool pressed;
    public RectTransform animatedArrow;
    public Camera cam;

    /// <summary>
    /// Emits each task at the very start of its step, before any window wait or bubble.
    /// </summary>
    public Subject<TutorialTask> TutorialStepEvent = new Subject<TutorialTask>();
    private TutorialTask currentTask;
    /// <summary>
    /// The number of events still needed before WaitForEvent returns.
    /// </summary>
    private int currentTimes = 0;
    private RectTransform _viewForArrow;

    /// <summary>
    /// Only non-Press tasks get a stepNum and tutorialName. For tasks Press, Press, Action, the
    /// Action gets "1" and both Press tasks keep null. The game object is activated before
    /// StartCoroutine because Unity cannot start a coroutine on an inactive object.
    /// </summary>
    public Coroutine Play(TutorialScenario scenario, Action onFinish)
    {
        var actionCount = 0;
        for (int i = 0; i < scenario.tasks.Count; i++)
        {
            if (scenario.tasks [i].type != TutorialTask.Type.Press)
            {
                actionCount++;
                scenario.tasks [i].stepNum = actionCount.ToString ();
                scenario.tasks [i].tutorialName = scenario.tutorialName;
            }

        }

        blockRayCast = true;
        gameObject.SetActive (true);

        return StartCoroutine (StartPlay (scenario, onFinish));
    }

    private IEnumerator StartPlay(TutorialScenario scenario, Action onFinish)
    {
		// Vertical scrolling of the actions table stays off for the whole run and is turned back
		// on once the loop ends.
		scene.actionsView.table.GetComponent<ScrollRect> ().vertical = false;

        foreach (var task in scenario.tasks)
        {
            currentTask = task;

            TutorialStepEvent.OnNext(task);

            // Taps pass through during this wait so the player can close the open window. The
            // block is restored afterwards.
            if (task.waitForWindowToBeClosed)
            {
                blockRayCast = false;
                yield return StartCoroutine(WaitWindowClosing());
                blockRayCast = true;
            }

            yield return StartCoroutine(ShowCharAndText(task));

            // A ForceFinish during the bubble ends the scenario here, before any navigation.
            if (currentTask == null)
                break;
            
            // Only Action and Menu tasks navigate. A Menu task's whole step is this navigation.
            if (task.type == TutorialTask.Type.Action || task.type == TutorialTask.Type.Menu)
            {
                if (scene.currentNav != task.target)
                    yield return StartCoroutine(WaitForMenu(task.target));
            }

            yield return new WaitForSeconds(0.1f);

            switch (task.type)
            {
                case TutorialTask.Type.Action:

                    if (!task.pressSkip)
                    {
                        yield return StartCoroutine(WaitForAction(task.actionIndex, task.pressCount));
                    } else
                    {
                        yield return StartCoroutine(WaitForActionSkipButton(task.actionIndex, task.pressCount));
                    }

                    break;

                case TutorialTask.Type.OnlyAction:
                    yield return StartCoroutine(WaitForAction(task.actionIndex, task.pressCount));
                    break;

                // Press, Menu and Delivery need nothing more once the bubble and navigation are
                // done.
                case TutorialTask.Type.Press:
                    break;

                case TutorialTask.Type.Restriction:
                    yield return StartCoroutine(WaitForRestriction());
                    break;

                case TutorialTask.Type.RestrictionShop:
                    yield return StartCoroutine(WaitForRestrictionShop());
                    break;

                case TutorialTask.Type.LevelUp:
                    yield return StartCoroutine(WaitForLevelUp());
                break;
                
                case TutorialTask.Type.Menu:
                    break;

                case TutorialTask.Type.Delivery:
                    // do nothing here
                    break;
                case TutorialTask.Type.WaitForGoldChange:
                    yield return StartCoroutine(WaitForMoneyChange());
                    break;
            }

            // ForceFinish during a wait above ends the scenario too.
            if (currentTask == null)
                break;
        }

        // Clearing the task makes IsTutorialActive false before onFinish runs.
        currentTask = null;
		scene.actionsView.table.GetComponent<ScrollRect> ().vertical = true;    
        gameObject.SetActive(false);

        if (onFinish != null)
            onFinish();
    }

    /// <summary>
    /// Stops nothing directly. The coroutines notice the null task at their next check.
    /// WaitWindowClosing, WaitWindowOpening and the bubble slide animations do not check it, so
    /// they run to their end first.
    /// </summary>
    public void ForceFinish()
    {
        currentTask = null;
    }

    public bool IsTutorialActive
    {
        get { return currentTask != null; }
    }

    /// <summary>
    /// Two stages, main tab then sub-tab, and each one is skipped when the current nav already
    /// matches. During each stage the arrow points at the control, and only taps on that control
    /// pass through.
    /// </summary>
    private IEnumerator WaitForMenu(NavInfo menuItem)
    {
        blockRayCast = false;

        var toggle = scene.tabBar.categoryToggleMap[menuItem.mainType];

        if (scene.currentNav.mainType != menuItem.mainType)
        {
            ShowArrow(toggle.GetComponent<RectTransform>());

            // Only a toggle turning on counts; deselect events are filtered out.
            yield return StartCoroutine(WaitForEvent(toggle.selected.Where(val => val).Select(_ => Unit.Default), toggle.GetComponent<RectTransform>()));

            HideArrow();
        }

        if (scene.currentNav.subIndex != menuItem.subIndex)
        {
            var view = scene.subTabBar.buttons[menuItem.subIndex].GetComponent<RectTransform>();

            ShowArrow(view);
            yield return StartCoroutine(WaitForEvent(scene.subTabBar.indexSelected.Where(i => i == menuItem.subIndex).Select(_ => Unit.Default), view));
            HideArrow();
        }

        blockRayCast = true;
    }

    IEnumerator WaitWindowClosing()
    {
        while (scene.currentWindow != null)
        {
            yield return null;
        }
    }

    IEnumerator WaitWindowOpening()
    {
        while (scene.currentWindow == null)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Points the arrow at the "Image" child of the free-gold item and lets taps through only on
    /// that item. Skip(1) drops the first emission, so the wait ends on the next emission after
    /// subscribing.
    /// </summary>
    IEnumerator WaitForMoneyChange()
    {
        viewToHit = MarketController.freeGoldItem;
        var icon = viewToHit.FindChild("Image");
        ShowArrow(icon.GetComponent<RectTransform>());
        yield return game.player.hardMoney.Skip(1).First().StartAsCoroutine();
        HideArrow();
        viewToHit = null;
    }

    /// <summary>
    /// Does nothing unless the restriction window is the current window. If the item costs 100 and
    /// the player holds 60, it first grants 40 free gold so the purchase can go through.
    /// </summary>
    IEnumerator WaitForRestrictionShop()
    {
        var restWindow = scene.RestrictionWindow();
        if (ReferenceEquals(restWindow.GetComponent<PopupWindow>(), scene.currentWindow))
        {
            var view = restWindow.shopView;
            ShowArrow(view.iconImage.GetComponent<RectTransform>());

            if (restWindow.currentBuyWithGoldItem.price > game.player.hardMoney.Value)
            {
                game.player.GainGold(restWindow.currentBuyWithGoldItem.price - game.player.hardMoney.Value, GoldGain.Free, 0, "tutorial");
            }

            yield return StartCoroutine(WaitForEvent(view.clickButton.OnClickAsObservable(), view.GetComponent<RectTransform>()));
            HideArrow();
        }

    }

    /// <summary>
    /// The window cannot be closed until row 0 of its available list is tapped. After that, this
    /// coroutine closes the window itself.
    /// </summary>
    IEnumerator WaitForRestriction()
    {
        var restWindow = scene.RestrictionWindow();
        restWindow.GetComponent<PopupWindow>().forbidClosing = true;
        var cell = restWindow.availbleList.table.GetCellAtRow(0);
        var view = cell.GetComponent<ShortInfoActionView>();
        ShowArrow(view.icon.GetComponent<RectTransform>());
        yield return StartCoroutine(WaitForEvent(view.click, cell.GetComponent<RectTransform>()));
        restWindow.GetComponent<PopupWindow>().forbidClosing = false;
        restWindow.GetComponent<PopupWindow>().Close();
        HideArrow();
    }

    /// <summary>
    /// Same pattern as WaitForRestriction, applied to the level-up window.
    /// </summary>
    IEnumerator WaitForLevelUp()
    {
        var levelUpWindow = scene.GetWindow<LevelUpWindow>("LevelUpWindow");
        levelUpWindow.GetComponent<PopupWindow>().forbidClosing = true;
        var cell = levelUpWindow.availbleList.table.GetCellAtRow(0);
        var view = cell.GetComponent<ShortInfoActionView>();
        ShowArrow(view.icon.GetComponent<RectTransform>());
        yield return StartCoroutine(WaitForEvent(view.click, cell.GetComponent<RectTransform>()));
        levelUpWindow.GetComponent<PopupWindow>().forbidClosing = false;
        levelUpWindow.GetComponent<PopupWindow>().Close();
        HideArrow();
    }

    /// <summary>
    /// Scrolls the table to the top and waits one frame so the cell at index is available. It then
    /// waits for times presses on that item's speed-up node. The tap area here is the node itself,
    /// not the whole cell.
    /// </summary>
    IEnumerator WaitForActionSkipButton(int index, int times)
    {
        blockRayCast = true;
        IObservable<Unit> e = null;
        RectTransform viewForArrow = null;

        // Taps stay blocked during the scroll frame so nothing is hit while the list moves.
        scene.actionsView.table.scrollY = 0;
        yield return null;

        blockRayCast = false;
        var cell = scene.actionsView.table.GetCellAtRow(index);
        var itemView = cell.GetComponent<ItemView>();

        e = itemView.speedUpClicked;
        viewForArrow = itemView.speedUpNode.GetComponent<RectTransform>();
        ShowArrow(viewForArrow);

        yield return StartCoroutine(WaitForEvent(e, viewForArrow, times));
        HideArrow();

        blockRayCast = true;
    }

    /// <summary>
    /// Uses the cell's ActionView if it has one, otherwise its ItemView. The arrow points at the
    /// icon, but taps anywhere in the cell pass through.
    /// </summary>
    IEnumerator WaitForAction(int index, int times)
    {
        blockRayCast = true;
        IObservable<Unit> e = null;
        RectTransform viewForArrow = null;

        scene.actionsView.table.scrollY = 0;
        yield return null;

        blockRayCast = false;
        var cell = scene.actionsView.table.GetCellAtRow(index);

        var actionView = cell.GetComponent<ActionView>();
		if (actionView != null)
		{
			e = actionView.clicked;
			viewForArrow = actionView.icon.GetComponent<RectTransform>();
		}
        else
        {
            var itemView = cell.GetComponent<ItemView>();
            if (itemView != null) {
                e = itemView.clicked;
                viewForArrow = itemView.icon.GetComponent<RectTransform>();
            }
        }

        ShowArrow(viewForArrow);
        yield return StartCoroutine(WaitForEvent(e, cell.GetComponent<RectTransform>(), times));
        HideArrow();

        blockRayCast = true;
    }

    /// <summary>
    /// Counts events down from times. With times = 4, as for tutor4, four clicks are needed. The
    /// wait also ends when currentTask is cleared. Afterwards it unsubscribes, removes the hit
    /// area, restores the full block and waits one frame.
    /// </summary>
    IEnumerator WaitForEvent(IObservable<UniRx.Unit> e, RectTransform view, int times = 1)
    {
        viewToHit = view;
        currentTimes = times;
        // Events after the count reaches zero take it negative, which still ends the loop.
        var subscribtion = e.Subscribe(_ => currentTimes--);
        while (currentTask != null && currentTimes > 0)
        {
            yield return null;
        }
        subscribtion.Dispose();
        viewToHit = null;
        blockRayCast = true;
        yield return null;
    }

    /// <summary>
    /// pressed is reset first so a tap made before this wait does not count.
    /// </summary>
    IEnumerator WaitForPress()
    {
        pressed = false;
        blockRayCast = true;

        while(currentTask != null)
        {
            if (pressed)
                break;

            yield return null;
        }
    }

    /// <summary>
    /// A task with no charId skips everything here, including the press wait and the hardGain
    /// grant. Otherwise the bubble slides in over 0.4 s with EaseIn, waits, grants gold, and slides
    /// out with EaseOut.
    /// </summary>
    IEnumerator ShowCharAndText(TutorialTask task)
    {
		blockRayCast = true;
         
        if (task.charId == null)
            yield break;

        var showInterval = 0.4f;
        // Anchored positions 1080 units apart on x. The show position brings the bubble on screen,
        // and the hide position parks it beside.
        var showPos = new Vector2(-539.5f, 959f);
        var hidePos = new Vector2(540.5f, 959f);
         
        charNode.sprite = IconsProvider.Instance.Get(task.charId);

        textNode.text = I18n.Get(task.text).Value;

        var currTime = 0f;
        while (currTime < showInterval)
        {
            yield return null;
            currTime += Time.deltaTime;
            // On the last frame currTime / showInterval can exceed 1. EaseIn clamps t, and the
            // SetPos after the loop snaps to the exact end point.
            tutorialNode.SetPos(Vector2.Lerp(hidePos, showPos, Utils.EaseIn(0, 1, currTime / showInterval)));
        }

        tutorialNode.SetPos(showPos);

        // waitForWindowToBeOpened replaces the tap: the bubble stays up until any window opens.
        if (task.waitForWindowToBeOpened)
        {
            yield return StartCoroutine(WaitWindowOpening());
        } else
        {
            yield return StartCoroutine(WaitForPress());
        }

        // Gold is granted after the bubble is dismissed. tutor12 grants 40 this way.
        if (task.hardGain > 0)
        {
            game.player.GainGold(task.hardGain, GoldGain.Free, 0, "tutorial");
        }

        currTime = 0f;
        while (currTime < showInterval)
        {
            yield return null;
            currTime += Time.deltaTime;
            tutorialNode.SetPos(Vector2.Lerp(showPos, hidePos, Utils.EaseOut(0, 1, currTime / showInterval)));
        }

        tutorialNode.SetPos(hidePos);
    }

    /// <summary>
    /// Sets pressed, which WaitForPress polls.
    /// </summary>
    public void Hit()
    {
        pressed = true;
    }

    /// <summary>
    /// Returning true makes the overlay take the tap. Example: with viewToHit set, a tap inside the
    /// rect returns false and reaches the game, while a tap outside returns true and is absorbed.
    /// </summary>
    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {

        if (viewToHit != null)
        {
            return !RectTransformUtility.RectangleContainsScreenPoint(viewToHit, sp, eventCamera);
        }

        return blockRayCast;
    }

    /// <summary>
    /// Converts the view's world position to screen pixels through cam, then to a screen fraction
    /// used as both anchors. For example, (540, 960) on a 1080×1920 screen gives anchors (0.5,
    /// 0.5).
    /// </summary>
    private void ShowArrow(RectTransform view)
    {
        animatedArrow.gameObject.SetActive(true);
        var pos = RectTransformUtility.WorldToScreenPoint(cam, view.position);

        var anchor = new Vector2(pos.x / Screen.width, pos.y / Screen.height);
        animatedArrow.anchorMin = anchor;
        animatedArrow.anchorMax = anchor;
    }

    private void HideArrow()
    {
        animatedArrow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the text key, or stepName when the text is empty, or "Tutorial" when no task is
    /// running.
    /// </summary>
    public string GetCurrentTutorialStepName() {
        return currentTask == null ? "Tutorial" : currentTask.StepName();


    }
}

/// <summary>
/// Each factory builds new task objects, so the stepNum values that Play writes do not carry over
/// between calls.
/// </summary>
public class TutorialScenario
{
    public List<TutorialTask> tasks;
    public string tutorialName;

    /// <summary>
    /// Character ids passed as charId, which ShowCharAndText looks up through IconsProvider.
    /// </summary>
    private static string student = "char1";
    private static string otousan = "char2";

    /// <summary>
    /// Each task's pressCount sets how many clicks its Action step needs. For example, tutor4 needs
    /// four taps on row 0 of the Money menu.
    /// </summary>
    public static TutorialScenario Get()
    {
        var scenario = new TutorialScenario();

        scenario.tutorialName = "Tutorial 1";
        scenario.tasks = new List<TutorialTask>();
        scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Press, charId = student, text = "tutor1", pressCount= 1 });
        scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Press, charId = student, text = "tutor2", pressCount = 1 });

		scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Action, charId = student, target = new NavInfo(ResourceType.Money), text = "tutor3", pressCount = 2 });
		scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Action, charId = student, target = new NavInfo(ResourceType.Money), text = "tutor4", pressCount = 4 });
		scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Action, charId = student, target = new NavInfo(ResourceType.Health), text = "tutor5", pressCount = 2 });
		scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Action, charId = student, target = new NavInfo(ResourceType.Joy), text = "tutor6", pressCount = 3 });
		scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.LevelUp, charId = student, target = new NavInfo(ResourceType.Money), text = "tutor7", actionIndex = 0, pressCount = 1 });

		// Has no charId, so no bubble is shown. The step goes straight to the Money menu and a
		// single tap on row 1. stepName names it for GetCurrentTutorialStepName.
		scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Action, target = new NavInfo(ResourceType.Money), actionIndex = 1, stepName = "go to work category", pressCount = 1 });

		scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Restriction, charId = otousan, text = "tutor8", actionIndex = 0, pressCount = 1 });
		scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Action, target = new NavInfo(ResourceType.Clothes), actionIndex = 0, stepName = "closes buy", pressCount = 1 });
        // The bubble stays until a window opens, and no tap is needed. Delivery then adds no
        // further wait.
        scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Delivery, charId = otousan, text = "tutor9", waitForWindowToBeOpened = true });
		// Waits first for that window to close, then shows the bubble and waits for a tap on row
		// 1.
		scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Action, charId = otousan, target = new NavInfo(ResourceType.Money), text = "tutor10", actionIndex = 1, pressCount = 1, waitForWindowToBeClosed = true });

		scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Action, charId = student, target = new NavInfo(ResourceType.Girls), text = "tutor11", actionIndex = 0, pressCount = 1 });
		// The bubble grants 40 gold when dismissed. WaitForRestrictionShop then tops up any
		// shortfall before asking for the buy tap.
		scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.RestrictionShop, charId = student, text = "tutor12", actionIndex = 0, pressCount = 1, hardGain = 40 });
		scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Menu, target = new NavInfo(ResourceType.Cars), charId = student, text = "tutor13", waitForWindowToBeClosed = true });
		scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Menu, target = new NavInfo(ResourceType.Money), charId = student, text = "tutor14", actionIndex = 1 });
        return scenario;
    }

    public static TutorialScenario GetLevel3Tutor()
    {
        var scenario = new TutorialScenario();

        scenario.tutorialName = "Tutorial 2";
        scenario.tasks = new List<TutorialTask>();
        // Waits for any open window to close before the bubble appears.
        scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Press, charId = student, text = "tutor15", pressCount = 1, waitForWindowToBeClosed = true });

        scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Action, charId = student, target = new NavInfo(ResourceType.Business), text = "tutor16", pressCount = 1 });

        scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Press, charId = student, text = "tutor17", pressCount = 1, waitForWindowToBeClosed = true });
        scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Menu, target = new NavInfo(ResourceType.Business), stepName = "buisness upgrade" });

        return scenario;
    }


    public static TutorialScenario GetRolikiPart1()
    {
        var scenario = new TutorialScenario();

        scenario.tutorialName = "Tutorial 3.1";
        scenario.tasks = new List<TutorialTask>();
        scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Menu, charId = student, target = new NavInfo(ResourceType.Shop), text = "tutor18", pressCount = 1 });
        // After the player closes the window and dismisses the bubble, the step waits for
        // hardMoney to change.
        scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.WaitForGoldChange, charId = student, target = new NavInfo(ResourceType.Shop), text = "tutor19", pressCount = 1, waitForWindowToBeClosed = true });

        return scenario;

    }

    public static TutorialScenario GetRolikiPart2()
    {
        var scenario = new TutorialScenario();

        scenario.tutorialName = "Tutorial 3.2";
        scenario.tasks = new List<TutorialTask>();

        // pressSkip sends this step to the speed-up button of row 1 instead of the row itself.
        scenario.tasks.Add(new TutorialTask { type = TutorialTask.Type.Action, charId = student, target = new NavInfo(ResourceType.Clothes), actionIndex = 1, text = "tutor20", pressCount = 1, pressSkip = true, waitForWindowToBeOpened = false });

        return scenario;

    }
}

/// <summary>
/// Settings for one step. StartPlay reads type first, then uses only the fields that type needs.
/// </summary>
public class TutorialTask
{
    public enum Type
    {
        Press,
        Menu,
        Action,
        Restriction,
        RestrictionShop,
        LevelUp,
        Delivery,
        WaitForGoldChange,
        OnlyAction,
    }

    /// <summary>
    /// These defaults make a bare task a single Press step.
    /// </summary>
    public Type type = Type.Press;
    public NavInfo target = new NavInfo();
    public int subcat;
    /// <summary>
    /// The table row targeted by Action, OnlyAction and speed-up steps.
    /// </summary>
    public int actionIndex;
    public int pressCount = 1;
    /// <summary>
    /// Null means the step shows no bubble.
    /// </summary>
    public string charId;
    public string text;
    public int hardGain;


    public bool waitForWindowToBeClosed;
    public bool waitForWindowToBeOpened;
    public bool pressSkip;
    public string stepName;

    /// <summary>
    /// Filled in by Play for non-Press tasks. Press tasks keep null.
    /// </summary>
    public string stepNum;
    public string tutorialName;

    /// <summary>
    /// Prefers the text key and falls back to stepName. It returns null if both are unset.
    /// </summary>
    public string StepName()
    {
        if (!string.IsNullOrEmpty(text))
        {
            return text;
        }
        else return stepName;
    }
}
