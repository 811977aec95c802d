/*
 * Runs the popup windows and tab navigation of a Unity UI scene. Window prefabs are loaded from
 * Resources once and cached by name. ShowWindow and CloseWindow append to pending lists that a
 * single show coroutine and a single close coroutine drain, and each coroutine first waits for the
 * other to finish. windowStack holds the open windows, and its last entry becomes currentWindow. A
 * dimming popupLayer is moved behind that window, and a click on the layer closes the window if it
 * is fragile. Windows passed to ShowWindowInQueue wait until no window is current. The navigation
 * methods keep the scroll offset for each tab and the last sub tab chosen for each category, and
 * pass alert streams to the tab bar badges.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UniRx;

using UnityEngine.UI;

public class SceneController : MonoBehaviour, ICanvasRaycastFilter {
	public GameController gc;
	
	public Canvas mainCanvas;
	
	public RectTransform popupLayer;
	
	public TopPanelControl statusBar;
	public BottomTabBar tabBar;
	public ActionListView actionsView;
	public ReactiveToggleGroup subTabBar;
	public StudentView studentView;
	
	public GameObject contentNode;
	public RectTransform windowsNode;
	
	public TutorialPlayer tutorial;
	
	/// <summary>
	/// Keyed by prefab name. Under Unity's equality, a cached object that has been destroyed
	/// compares equal to null, so GetWindow loads it again.
	/// </summary>
	private Dictionary<string, GameObject> windowsCached = new Dictionary<string, GameObject>();
	private List<PopupWindow> windowStack = new List<PopupWindow>();
	
	/// <summary>
	/// Windows waiting for the stack to empty. CloseCoroutine starts at most one of them after each
	/// close pass.
	/// </summary>
	private List<PopupWindow> windowsToShowInQueue = new List<PopupWindow>();
	
	private List<PopupWindow> windowsToShow = new List<PopupWindow>();
	private List<PopupWindow> windowsToRemove = new List<PopupWindow>();
	
	/// <summary>
	/// True while a show or hide animation runs. IsRaycastLocationValid then returns false, so this
	/// component ignores pointer input.
	/// </summary>
	private bool blockRayCasts = false;
	public PopupWindow currentWindow = null;
	
	public NavInfo currentNav = new NavInfo(ResourceType.Shop, 0);
	private Dictionary<NavInfo, float> scrollValues = new Dictionary<NavInfo, float>();
	private Dictionary<ResourceType, int> lastSelected = new Dictionary<ResourceType, int>();
	
	/// <summary>
	/// Non-null while the matching coroutine runs. This stops a second one from starting and lets
	/// the other coroutine yield on it.
	/// </summary>
	private Coroutine showCoroutine = null;
	private Coroutine closeCoroutine = null;
	
	/// <summary>
	/// Only one click subscription on the popup layer exists at a time, for the window it was last
	/// adjusted to.
	/// </summary>
	private System.IDisposable lastPopupLayerClickConnection = null;
	
	private ConnectionCollector subAlertConnections = new ConnectionCollector();
	public int currentSubTabCount = 1;
	
	
	
	public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        return !blockRayCasts;
    } 
    
	/// <summary>
	/// Static, so it is shared by all instances. While it is true, the alert callbacks pass only
	/// true values to the tab bar. It is reset at the end of RestartScene, after which false values
	/// also clear badges.
	/// </summary>
	private static bool restarting = false;
	private IEnumerator Start() {
		
		yield return new WaitForSeconds(1);
	}
	
	/// <summary>
	/// Clears the raycast block so input is not left blocked if the app pauses during an animation.
	/// </summary>
	void OnApplicationPause() {
		blockRayCasts = false;
	}
	
	public void RestartScene() {
		tabBar.SetDefaultCategory();
		if (actionsView.table.dataSource != null) {
			actionsView.table.ReloadData();
		}
		
		var alerts = gc.player.alerts;
		
		restarting = gc.player.level.Value > 2;
		
		GameDataUtils.ForEachCat(cat => {
			GameDataUtils.categoryAlert( alerts, cat).Subscribe( alert => {
				if (!restarting || alert) {
					tabBar.SetAlertCategory( cat, alert);
				}
			});
		});
		
		// Replaces the money alert data, so the subscriptions below attach to the new instance's
		// properties.
		gc.player.moneyAlerts = new MoneyAlertData();
		var moneyAlertData = gc.player.moneyAlerts;
		foreach (var kv in moneyAlertData.catData) {
			// A per-iteration copy of the loop variable, captured by the lambda.
			var kvC = kv;
			kv.Value.Subscribe( val => {
				if (!restarting || val) {
					tabBar.MoneyAlert(kvC.Key, val);
				}
			});
		}
		
		restarting = false;
		
		// Drops only the pending show requests. Windows already on the stack stay open.
		windowsToShow.Clear();
		windowsToShowInQueue.Clear();
	}
	
	
	/// <summary>
	/// Looks under "Prefabs/" first and then under "Prefabs/OLD/". The initializer runs only when
	/// the object is created, never on a cache hit.
	/// </summary>
	public T GetWindow<T>(string name, System.Action<T> initializer = null) where T:Component {
		GameObject obj = null;
		if (!windowsCached.TryGetValue(name, out obj) || obj == null) {

			var window = Resources.Load("Prefabs/" + name) ?? Resources.Load("Prefabs/OLD/" + name);
			obj = Object.Instantiate( window) as GameObject;
			
			windowsCached[name] = obj;
			if (initializer != null && obj != null) {
				initializer(obj.GetComponent<T>());
			}
		}
		return obj.GetComponent<T>();
	}
	
	public DeathWindow DeathWindow( System.Action<DeathWindow> creator) {
		return GetWindow<DeathWindow>("DeathWindow", creator);
	}
	
	public EventWindow EventWindow() {
		return GetWindow<EventWindow>("EventWindow");
	}
	
	public void ShowLevelUp (int level, List<Operation> newOpsAvailable) {
		var window = GetWindow<LevelUpWindow>("LevelUpWindow");
		window.Setup( level, newOpsAvailable);
		ShowWindowInQueue( window.GetComponent<PopupWindow>() );
	}
	
	public RestrictionWindow RestrictionWindow() {
		return GetWindow<RestrictionWindow>("RestrictionWindow");
	}
	
	public WindowDelivery WindowDelivery() {
		return GetWindow<WindowDelivery>("WindowDelivery");
	}
	
	public MovieWindow MovieWindow() {
		return GetWindow<MovieWindow>("MovieWindow");
	}
	
	public WindowNotice WindowNotice() {
		return GetWindow<WindowNotice>("WindowNotice");
	}
	
	public FriendsListView FriendsWindow() {
		return GetWindow<FriendsListView>("FriendsWindow");
	}
	
	public WindowReward WindowReward() {
		return GetWindow<WindowReward>("WindowReward");
	}
	
	
	
	/// <summary>
	/// The content flag takes effect only when this call starts the coroutine. Windows added while
	/// it runs are placed with the flag of the call that started it.
	/// </summary>
	public void ShowWindow (PopupWindow window, bool content = false) {
		windowsToShow.Add( window);
		if (showCoroutine != null) {
			return;
		}
		showCoroutine = StartCoroutine( ShowCoroutine(content));
	}
	
	public void ShowWindowInQueue(PopupWindow window) {
		if (currentWindow == null) {
			ShowWindow( window);
		} else {
			windowsToShowInQueue.Add( window);
		}
	}
	
	private IEnumerator ShowCoroutine (bool content) {
		
		if (closeCoroutine != null) {
			yield return closeCoroutine;
		}
		
		// Polls once per second while a tutorial is active at a step other than 0.
		while ((tutorial.IsTutorialActive) && (gc.player.persistent.tutorialStep.Value != 0)) {
			yield return new WaitForSeconds(1);
		}
		//windows to show
		while (windowsToShow.Count != 0) {
			var window = windowsToShow[0];
			
			//add to layer
			window.gameObject.SetActive( true);
			popupLayer.gameObject.SetActive(true);
			if (!content) {
				window.transform.SetParent( popupLayer.parent, false);
				window.GetComponent<RectTransform>().SetLocalPosToZero();
				//put it ontop or directly after the current window if any
				if (currentWindow != null) {
					// Puts the new window right after the current window. For example, if the
					// current window is at index 5, the new one goes to 6.
					window.GetComponent<RectTransform>().SetSiblingIndex( currentWindow.GetComponent<RectTransform>().GetSiblingIndex() + 1);
				} else {
					window.GetComponent<RectTransform>().SetAsLastSibling();
				}
				
			} else {
				window.transform.SetParent( contentNode.transform, false);
				window.GetComponent<RectTransform>().FillTransform();
			}
			
			// Dimmed windows get a 0.3 alpha layer. Other windows still get the layer, but at 0
			// alpha.
			popupLayer.GetComponent<CanvasGroup>().alpha = window.dimmed ? 0.3f : 0;
			//place dim behind the window (but after the previous window)
			popupLayer.SetSiblingIndex( window.GetComponent<RectTransform>().GetSiblingIndex() - 1);
			
			window.scene = this;
			windowStack.Add( window);
			
			// Drops the previous window's click handler. The new window's handler is attached only
			// after the 0.4 s animation, in AdjustPopupLayerToWindow.
			if (lastPopupLayerClickConnection != null) {
				lastPopupLayerClickConnection.Dispose();
				lastPopupLayerClickConnection = null;
			}
			currentWindow = window;
			
			blockRayCasts = true;
			
			window.RunShowAnimation();
			
			//animate new window to appear
			yield return new WaitForSeconds(0.4f);
			
			// The window leaves the pending list only after its animation. ShowWindow calls made
			// during the wait append behind it and are drained by this same loop.
			windowsToShow.Remove( window);
			AdjustPopupLayerToWindow( window);
			blockRayCasts = false;
			
			window.shown = true;
			window.shownEvent.OnNext(Unit.Default);
		}
		showCoroutine = null;
		
		yield break;
	}
	
	
	public void CloseWindow (PopupWindow window) {
		
		// Covers CloseCurrentWindow when currentWindow is null: it logs and does nothing.
		if (!windowStack.Contains( window)) {
			Debug.Log("window is not shown");
			return;
		}
		
		windowsToRemove.Add( window);

		if (closeCoroutine == null) {
			closeCoroutine = StartCoroutine( CloseCoroutine());
		}
	}
	
	private IEnumerator CloseCoroutine () {
		if (showCoroutine != null) {
			yield return showCoroutine;
		}
		while (windowsToRemove.Count > 0) {
			var window = windowsToRemove[0];
			windowsToRemove.Remove( window);
			
			blockRayCasts = true;
			
			window.RunHideAnimation();
			// closeEvent fires as the hide animation starts. hideEvent fires 0.25 s later, after
			// the window is deactivated and detached.
			window.closeEvent.OnNext(Unit.Default);
			yield return new WaitForSeconds(0.25f);
			window.gameObject.SetActive(false);
			window.transform.SetParent( null);
			window.scene = null;
			window.shown = false;
			windowStack.Remove( window);

			blockRayCasts = false;
			
			window.hideEvent.OnNext(Unit.Default);
			
			// The new current window is the last one on the stack.
			currentWindow = windowStack.Count > 0 ? windowStack[windowStack.Count - 1] : null;
			
			// close=true keeps the window's own index. Here the layer sits above that window, so
			// taking the window's index inserts the layer directly behind it. When showing, the
			// layer sits below the window, hence the -1.
			AdjustPopupLayerToWindow( currentWindow, true);
		}
		closeCoroutine = null;
		
		// Only the first queued window is started, after 0.2 s. Later ones wait for further close
		// passes.
		if (windowsToShowInQueue.Count > 0 && currentWindow == null) {
			yield return new WaitForSeconds(0.2f);
			var w = windowsToShowInQueue[0];
			windowsToShowInQueue.Remove( w);
			ShowWindow( w);
		}
		
		yield break;
	}
	
	
	/// <summary>
	/// A null window hides the layer. Otherwise the layer blocks clicks to content behind a modal
	/// window and dims it when the window is dimmed.
	/// </summary>
	private void AdjustPopupLayerToWindow (PopupWindow window, bool close = false) {
		if (lastPopupLayerClickConnection != null) {
			lastPopupLayerClickConnection.Dispose();
			lastPopupLayerClickConnection = null;
		}
		if (window == null) {
			popupLayer.gameObject.SetActive(false);
			return;
		}
		popupLayer.GetComponent<CanvasGroup>().blocksRaycasts = window.modal;
		popupLayer.GetComponent<CanvasGroup>().alpha = window.dimmed ? 0.3f : 0;
		popupLayer.SetSiblingIndex( window.GetComponent<RectTransform>().GetSiblingIndex() - (close ? 0 : 1));
		
		lastPopupLayerClickConnection = popupLayer.GetComponent<PopupLayer>().click.Subscribe( _ => {
			if (window.fragile) {
				CloseWindow( window);
			}
		});
	}
	
	public void CloseCurrentWindow () {
		CloseWindow( currentWindow);
	}
	
	/// <summary>
	/// Walks from the top of the stack down. Each call only appends to windowsToRemove, so windows
	/// are hidden one at a time, 0.25 s each, top first.
	/// </summary>
	public void CloseAllWindows() {
		for (int i = windowStack.Count - 1; i >= 0; i--) {
			CloseWindow(windowStack[i]);
		}
	}
	
	
	
	public void GoNav(NavInfo nav) {
		tabBar.SetCategory( nav.mainType);
		
		GoSubTabBar( nav.subIndex);
	}
	
	/// <summary>
	/// Saves the scroll offset of the tab being left, then restores the saved offset of the new
	/// tab, which is 0 on its first visit. The tab's alert and its category's money alert are also
	/// cleared.
	/// </summary>
	public void ShowSubcategory ( NavInfo nav, SubCategory sub) {
		lastSelected[nav.mainType] = nav.subIndex;
		
		scrollValues[currentNav] = actionsView.table.scrollY;
		float scroll = 0;
		if(!scrollValues.TryGetValue( nav, out scroll)) {
			scrollValues[nav] = 0;
		}
		
		actionsView.ShowSubcategory( sub, gc);

		// Deferred by one frame, so the offset is set after the table has been refilled rather
		// than in the same frame.
		Observable.TimerFrame(1).Subscribe(_ => {
			actionsView.table.scrollY = scroll;
		});
		
		
		currentNav = nav;
		
		GameDataUtils.RemoveAlert(gc.player.alerts, nav);
		ReactiveProperty<bool> moneyAlert;

		if( gc.player.moneyAlerts.catData.TryGetValue( nav.mainType, out moneyAlert)) {
			moneyAlert.Value = false;
		}
	}
	
	/// <summary>
	/// Indices above 3 are ignored.
	/// </summary>
	private void GoSubTabBar(int index) {
		if(index > 3)
			return;
		subTabBar.currentSelected.Value = subTabBar.buttons[index];
	}
		
	/// <summary>
	/// Shows the first n buttons, labelled with the subcategory names, and reselects the last index
	/// used for this category (0 by default). Alert subscriptions are rebuilt after the old ones
	/// are disconnected, and hidden buttons have their alert cleared.
	/// </summary>
	public void AdjustSubTabBar(ResourceType main, MainCategory maincat){
		var n = maincat.subcategories.Count;
		currentSubTabCount = n;
		
		if (!lastSelected.ContainsKey(main)) {
			lastSelected.Add( main, 0);
		}
		subTabBar.currentSelected.Value = subTabBar.buttons[lastSelected[main]];
		subAlertConnections.DisconnectAll();
		
		for(int i = 0; i < subTabBar.buttons.Count; i++){
			var button = subTabBar.buttons[i];
			var active = i < n;
			var alert = button.GetComponent<SubTabAlert>();
			if(active){
				button.gameObject.SetActive(true);
				var label = button.GetComponentInChildren<Text>();
				if(label){
					label.text = maincat.subcategories[i].Name;
				}
				
				var nav = new NavInfo(main, i);
				
				subAlertConnections.add = GameDataUtils.subcategoryAlert( gc.player.alerts, nav).Subscribe( x => {
					alert.alert = x;
				});
				
				
			} else
			{
				alert.alert = false;
				
				button.gameObject.SetActive(false);
			}
		}
	}

	
	/// <summary>
	/// Raises the alert only when nav is not the tab currently shown.
	/// </summary>
	public void AlertNewItem(NavInfo nav){
		if (!currentNav.Equals( nav)) {
			GameDataUtils.SetAlert(gc.player.alerts, nav);
		}
	}
}
