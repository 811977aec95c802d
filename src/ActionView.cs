/*
 * Shows one action as a clickable cell with resource icons or an income label, pushing each button
 * click into the clicked subject. DisableTemporary plays a half-second dimming fill with the
 * button disabled; while it runs, SetLocked only records the lock and the coroutine applies it
 * when it finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ActionView : ActionViewBase
{
    public List<Image> resourceIcons;
    public Button clickButton;
    public Image iconDimming;

    public GameObject incomeNode;
    public Text incomeText;

    public Sprite healthIcon;
    public Sprite joyIcon;
    public Sprite knowledgeIcon;
    public Sprite moneyIcon;

    public static Sprite defaultIcon;

    public Subject<Unit> clicked;


    enum State
    {
        Available,
        Locked,
        ActivateDimming
    }

    private bool wasDisabled = false;
    private State currentState;
    private bool _locked = false;

    public ResourceType currentResource;

    void Awake()
    {
        clickButton.onClick.AddListener(Click);
        clicked = new Subject<Unit>();
    }

    public void Click()
    {
        clicked.OnNext(Unit.Default);
    }

    public void DisableTemporary()
    {
        StartCoroutine(DisableCoroutine());
    }

    private IEnumerator DisableCoroutine()
    {
        wasDisabled = true;

        currentState = State.ActivateDimming;

        iconDimming.gameObject.SetActive(true);
        clickButton.interactable = false;
        float secs = 0.5f;
        float secCurr = 0.0f;
        while (secCurr < secs)
        {
            secCurr += Time.deltaTime;
            iconDimming.fillAmount = secCurr / secs;
            yield return null;
        }
        // currentState is ActivateDimming here, so the state UpdateState computes always differs
        // and SetState runs, re-enabling the button and hiding the dimming.
        UpdateState();
        wasDisabled = false;
        yield return null;
    }

    private void SetState(State s)
    {
        currentState = s;
        clickButton.interactable = true;
        // The lock overlay shows only in the Locked state; the dimming fill is hidden in every
        // state.
        disableDim.gameObject.SetActive(s == State.Locked);
        iconDimming.gameObject.SetActive(false);
    }

    private void UpdateState()
    {
        State newState = State.Available;
        if (_locked) newState = State.Locked;

        if (newState != currentState)
        {
            SetState(newState);
        }
    }

    /// <summary>
    /// Shows the first count icons and hides the rest; zero or less hides all of them.
    /// </summary>
    public void SetResourceIconCount(int count) {
        for(int i = 0; i < resourceIcons.Count; ++i) {
            if(i < count) {
                resourceIcons[i].gameObject.SetActive(true);
            }
            else {
                resourceIcons[i].gameObject.SetActive(false);
            }
        }
    }

    public override void SetLocked(bool locked)
    {
        if (_locked != locked)
        {
            _locked = locked;
            // While dimming, DisableCoroutine applies the new state when it ends.
            if (!wasDisabled) UpdateState();
        }
    }

    public override void AdjustTo(Operation op)
    {
        base.AdjustTo(op);

        // If the view is filled again mid-dimming, the dimming is cut short by reapplying the
        // current state, which restores the button and hides the fill.
        if (wasDisabled)
        {
            wasDisabled = false;
            SetState(currentState);
        }

        // The sprite stays null for income operations and for any main resource other than health,
        // joy or knowledge, and is then set on all resource icons.
        var sprite = (Sprite)null;

        currentResource = GameDataUtils.MainResource(op);

        if (op.income > 0)
        {
            SetResourceIconCount(0);
            incomeNode.SetActive(true);
            incomeText.text = Utils.GetNumberRepresentation(op.income) + " P";
        }
        else
        {
            incomeNode.SetActive(false);

            switch (currentResource)
            {
                case ResourceType.Health:
                    sprite = healthIcon;
                    break;
                case ResourceType.Joy:
                    sprite = joyIcon;
                    break;
                case ResourceType.Knowledge:
                    sprite = knowledgeIcon;
                    break;
            }
        }

        foreach (var image in resourceIcons)
        {
            image.sprite = sprite;
        }
    }
}
