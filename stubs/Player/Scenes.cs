// Stand-in for the Unity scenes: scene 0 (the loader) and scenes 1/2 (the main scene), their objects, components and inspector values built in code.
using System.Collections.Generic;
using System.Linq;
using Prinovio;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds in code the objects, components and inspector values of the game's scenes: Load sends
/// index 0 to BuildLoader, which makes a canvas with a GameInitializer and its loading bar, and
/// sends any other index to BuildMain. BuildLoader registers Load as Engine.sceneLoader, so later
/// scene loads come back through this class. BuildMain creates six inactive roots, attaches
/// components with Add (create the component, then set its fields through the delegate), wires the
/// controllers to one another, and only then activates the roots through Engine.ActivateScene, so
/// each field is set before those components start. Band, Top, Row and Stretch place rects by
/// setting anchors directly on the 1080x1920 canvas. Bar records its images in the shared bars set,
/// which Commands reads when it prints fills; BuildMain first drops entries that compare equal to
/// null.
/// </summary>
public static class Scenes
{
	/// <summary>Tab order of the bottom bar; buttons[4] (Money) is the default tab.</summary>
	static readonly ResourceType[] tabs = {
		ResourceType.Health, ResourceType.Joy, ResourceType.Knowledge, ResourceType.Business, ResourceType.Money,
		ResourceType.Clothes, ResourceType.Girls, ResourceType.Cars, ResourceType.Gadgets, ResourceType.PremiumShop, ResourceType.Shop,
	};

	/// <summary>Filled images (progress bars): `screen` always prints their fill.</summary>
	internal static readonly HashSet<Image> bars = new HashSet<Image>();

	/// <summary>Engine.sceneLoader: 0 is the loader, 1 and 2 the main scene.</summary>
	public static void Load(int index)
	{
		if (index == 0) BuildLoader();
		else BuildMain();
	}

	public static void BuildLoader()
	{
		Engine.sceneLoader = Load;
		var loader = Root("Canvas");
		loader.AddComponent<Canvas>();
		var bar = Bar(loader, "LoadingBar");
		Add<GameInitializer>(loader, g => g.loadingBar = bar);
		loader.SetActive(true);
	}

	/// <summary>
	/// Everything is built under inactive roots, fields set, then the roots are activated in the order the Awakes
	/// rely on: IconsProvider, GameController (data, player), services, the VK wrapper (reads the player), the canvas.
	/// </summary>
	public static void BuildMain()
	{
		var iconsGo = Root("IconsProvider");
		var gcGo = Root("GameController");
		var servicesGo = Root("Services");
		var vkGo = Root("SuspiciousVKWrapper");
		var camGo = Root("Main Camera");
		var canvas = Root("Canvas");

		bars.RemoveWhere(b => b == null);
		var sprites = IconNames().Select(Spr).ToArray();
		Add<IconsProvider>(iconsGo, p => { p.Sprites = sprites; p.Ico = sprites; });

		var gc = Add<GameController>(gcGo, g => g.enableTutor = true);
		var market = gcGo.AddComponent<MarketController>();
		var achievements = gcGo.AddComponent(typeof(GameController).Assembly.GetType("AchievementController"));
		achievements.GetType().GetField("gc").SetValue(achievements, gc);
		gcGo.AddComponent<NotificationManager>();
		var statistics = gcGo.AddComponent<StatisticManager>();
		gcGo.AddComponent<AudioSource>();

		var ads = servicesGo.AddComponent<AdsManager>();
		var localytics = servicesGo.AddComponent<LocaliticsManager>();
		var inapp = servicesGo.AddComponent<InappController>();
		Add<SuspiciousVKWrapper>(vkGo, w => w.gameController = gc);
		var cam = camGo.AddComponent<Camera>();

		// The canvas at the reference resolution the code's positions assume (1080x1920).
		Rect(canvas).sizeDelta = new Vector2(1080, 1920);
		var scene = canvas.AddComponent<SceneController>();
		scene.gc = gc;
		scene.mainCanvas = canvas.AddComponent<Canvas>();
		scene.studentView = Student(canvas);

		// Bands of the canvas from the bottom: ads 0-100, tab bar 100-250, the list 250-1300, sub-tabs 1300-1400,
		// the student 1400-1720, the status bar 1720-1920; windows and the tutorial cover it all.
		Band(scene.studentView.gameObject, 1400, 1720);
		var content = Band(Node(canvas, "Content"), 250, 1300);
		scene.contentNode = content;
		var actions = Stretch(Node(content, "Actions"));
		var tableGo = Node(actions, "Table");
		// No height: the table lays out all its rows from the top of the list (the text player has no scrolling).
		Top(tableGo, 0);
		Add<ScrollRect>(tableGo, s => s.content = Top(Node(tableGo, "Cells"), 0));
		var table = tableGo.AddComponent<TableView>();
		scene.actionsView = Add<ActionListView>(actions, a => { a.table = table; a.particles = Particles(actions, "Particles"); });
		Add<ActionListLayoutProxy>(content, p => p.view = Rect(actions));
		var marketGo = Stretch(Node(content, "Market", false));
		var items = Node(marketGo, "Items");
		items.AddComponent<VerticalLayoutGroup>();
		var marketScroll = Add<ScrollRect>(marketGo, s => s.content = Top(items, 0));
		var panel = Add<MarketContentView>(marketGo, m => { m.scroll = marketScroll; m.content = marketScroll.content; });

		scene.statusBar = StatusBar(canvas);

		var subTabs = Band(Node(canvas, "SubTabs"), 1300, 1400);
		scene.subTabBar = Add<ReactiveToggleGroup>(subTabs, g => g.buttons = Enumerable.Range(1, 4).Select(i => SubTab(subTabs, "Sub" + i)).ToList());
		Sound(subTabs);
		Row(subTabs);

		var tabBar = Band(Node(canvas, "TabBar"), 100, 250);
		Add<ReactiveToggleGroup>(tabBar, g => g.buttons = tabs.Select(t => Tab(tabBar, t)).ToList());
		scene.tabBar = tabBar.AddComponent<BottomTabBar>();
		Sound(tabBar);
		Row(tabBar);

		var bottomAds = Band(Node(canvas, "BottomAds"), 0, 100);
		bottomAds.AddComponent<LayoutElement>();
		bottomAds.AddComponent<DynamicHeightNode>();
		bottomAds.AddComponent<AdsView>();

		var windows = Node(canvas, "Windows");
		Stretch(windows);
		scene.windowsNode = Rect(windows);
		var layer = Node(windows, "PopupLayer", false);
		Stretch(layer);
		Add<Image>(layer, i => i.color = new Color(0, 0, 0, 0.5f));
		layer.AddComponent<CanvasGroup>();
		var popupLayer = layer.AddComponent<PopupLayer>();
		layer.AddComponent<Button>().onClick.AddListener(popupLayer.Click);
		scene.popupLayer = Rect(layer);

		var tutorialGo = Node(canvas, "Tutorial", false);
		Stretch(tutorialGo);
		// The overlay that takes the taps the tutorial does not let through; clear.
		Add<Image>(tutorialGo, i => i.color = new Color(0, 0, 0, 0));
		// Slides between x -539.5 (shown) and 540.5 (hidden, past the canvas' right edge) from the middle of the right
		// edge; its top at y 959 above it is the canvas' top, so it hangs over the status bar and the student.
		var hint = Node(tutorialGo, "Hint");
		Rect(hint).anchorMin = Rect(hint).anchorMax = new Vector2(1, 0.5f);
		Rect(hint).pivot = new Vector2(0.5f, 1);
		Rect(hint).sizeDelta = new Vector2(1000, 400);
		Rect(hint).anchoredPosition = new Vector2(540.5f, 959);
		scene.tutorial = Add<TutorialPlayer>(tutorialGo, t => {
			t.game = gc;
			t.scene = scene;
			t.group = tutorialGo.AddComponent<CanvasGroup>();
			t.tutorialNode = Rect(hint);
			t.charNode = Img(hint, "Char");
			t.textNode = Txt(hint, "Text");
			Stretch(t.charNode.gameObject);
			Stretch(t.textNode.gameObject);
			t.animatedArrow = Rect(Img(tutorialGo, "Arrow", "Textures/ui/arrow", false).gameObject);
			t.cam = cam;
			t.blockRayCast = true;
		});
		hint.AddComponent<Button>().onClick.AddListener(scene.tutorial.Hit);

		gc.inappController = inapp;
		gc.localytics = localytics;
		gc.scene = scene;
		gc.ads = ads;
		market.gc = gc;
		market.inapp = inapp;
		market.scene = scene;
		market.panel = panel;
		market.VKIcon = Spr("Textures/vk/vk");
		market.inviteFriendIcon = Spr("Textures/vk/invite");
		market.joinGroupIcon = Spr("Textures/vk/group");
		market.defaultMale = Spr("Textures/vk/male");
		market.defaultFemale = Spr("Textures/vk/female");
		statistics.gc = gc;
		statistics.localytics = localytics;
		ads.gc = gc;
		ads.bottomAdsNode = bottomAds;
		localytics.ads = ads;
		localytics.inApps = inapp;
		localytics.market = market;

		Engine.ActivateScene(iconsGo, gcGo, servicesGo, vkGo, camGo, canvas);
	}

	static StudentView Student(GameObject parent)
	{
		var go = Node(parent, "Student");
		var v = go.AddComponent<StudentView>();
		v.bgView = Switch(go, "Background");
		v.carsNode = Switch(go, "Car");
		v.girlsNode = Switch(go, "Girl");
		// Toggled by GirlsEyes while inactive most of the time, so it switches without a fade (no coroutine).
		v.girlsEyesNode = Switch(v.girlsNode.gameObject, "Eyes", false, 0);
		Add<GirlsEyes>(v.girlsNode.gameObject, e => e.Eyes = v.girlsEyesNode.gameObject);
		v.clothesNode = Switch(go, "Clothes");
		v.Eyes = Img(go, "Eyes", "Textures/student/eyes_closed", false).gameObject;
		v.BadEmotion = Img(go, "BadEmotion", "Textures/student/bad", false).gameObject;
		v.GoodEmotion = Img(go, "GoodEmotion", "Textures/student/good", false).gameObject;
		v.gadgetsNode = Switch(go, "Gadgets");
		v.dogeNode = Switch(go, "Dog");
		v.cattyNode = Switch(go, "Cat");
		v.carsParticles = Particles(go, "CarParticles");
		v.girlsParticles = Particles(go, "GirlParticles");
		v.gadgetsParticles = Particles(go, "GadgetParticles");
		v.clothesParticles = Particles(go, "ClothesParticles");
		v.actionParticles = Particles(go, "ActionParticles");

		var studies = Node(go, "Studies");
		v.studies = Add<StudiesProgress>(studies, s => { s.text = Txt(studies, "Label"); s.valueText = Txt(studies, "Value"); });
		var salary = Node(go, "Salary");
		v.salaryControl = Add<SalaryControl>(salary, s => s.counter = Count(salary, "Value"));

		var offer = Node(go, "Offer");
		Rect(offer).anchoredPosition = new Vector2(440, 0);
		Add<Image>(offer, i => i.sprite = Spr("Textures/ui/offer"));
		v.mmmIcon = Add<MmmIcon>(offer, m => { m.button = offer.AddComponent<Button>(); m.Text = Txt(offer, "Time"); });

		var dssdk = Node(go, "DssdkWindow", false);
		Rect(dssdk).sizeDelta = new Vector2(800, 300);
		v.DssdkWindow = Add<DSSDKQuation>(dssdk, q => {
			q.text = Txt(dssdk, "Text");
			q.yes = Btn(dssdk, "Yes", out q.yesText);
			q.later = Btn(dssdk, "Later", out q.laterText);
		});
		Rect(v.DssdkWindow.text.gameObject).anchoredPosition = new Vector2(0, 60);
		Rect(v.DssdkWindow.yes.gameObject).anchoredPosition = new Vector2(-200, -90);
		Rect(v.DssdkWindow.later.gameObject).anchoredPosition = new Vector2(200, -90);
		return v;
	}

	static TopPanelControl StatusBar(GameObject parent)
	{
		var go = Band(Node(parent, "StatusBar"), 1720, 1920);
		var top = go.AddComponent<TopPanelControl>();
		top.healthBar = Stat(go, "Health", out top.healthIcon);
		top.joyBar = Stat(go, "Joy", out top.joyIcon);
		top.knowledgeBar = Stat(go, "Knowledge", out top.knowledgeIcon);
		var level = Node(go, "Level");
		top.levelCoutner = Count(level, "Value");
		top.expBar = Bar(level, "Exp").gameObject.AddComponent<ProgressBar>();
		var rubles = Node(go, "Rubles");
		top.rubleIcon = Blink(rubles, "Textures/ui/ruble");
		top.softMoneyCoutner = Count(rubles, "Value");
		var gold = Node(go, "Gold");
		top.goldIcon = Blink(gold, "Textures/ui/gold");
		top.hardMoneyCoutner = Count(gold, "Value");
		top.plusHard = Btn(gold, "Plus", out _);
		top.settings = Btn(go, "Settings", out _);
		Row(go);
		return top;
	}

	static StatProgressBar Stat(GameObject parent, string name, out Blinker icon)
	{
		var go = Node(parent, name);
		icon = Blink(go, "Textures/ui/" + name.ToLowerInvariant());
		var bar = Node(go, "Bar");
		return Add<StatProgressBar>(bar, s => {
			s.barImg = Bar(bar, "Fill");
			s.lightImg = Img(bar, "Light", null, false);
			s.darkImg = Img(bar, "Dark", null, false);
		});
	}

	static ReactiveToggle Tab(GameObject parent, ResourceType type)
	{
		var go = Node(parent, type.ToString());
		go.AddComponent<Image>();
		go.AddComponent<Toggle>();
		Add<NavigationTag>(go, n => n.navTag = type);
		var sign = Img(go, "Alert", "Textures/ui/alert", false);
		sign.gameObject.AddComponent<Animation>();
		Add<AlertView>(go, a => a.signImage = sign);
		return go.AddComponent<UIReactiveToggle>();
	}

	/// <summary>A sub-tab: the Toggle's click is wired to ReactiveToggle.Switch, the image follows the selection.</summary>
	static ReactiveToggle SubTab(GameObject parent, string name)
	{
		var go = Node(parent, name);
		var background = go.AddComponent<Image>();
		var toggle = go.AddComponent<Toggle>();
		var blink = Img(go, "Alert");
		Add<SubTabAlert>(go, a => a.blinkImage = blink);
		Txt(go, "Label");
		var reactive = Add<ReactiveImageToggle>(go, r => {
			r.target = background;
			r.on = Spr("Textures/ui/subtab_on");
			r.off = Spr("Textures/ui/subtab_off");
		});
		toggle.onValueChanged.AddListener(_ => reactive.Switch());
		return reactive;
	}

	static void Sound(GameObject group)
	{
		Add<ToggleGroupSoundPlayer>(group, s => s.clip = Resources.Load<AudioClip>("Sounds/tab"));
	}

	static ImageSwitchNode Switch(GameObject parent, string name, bool active = true, float secsToSwitch = 1f)
	{
		var go = Node(parent, name, active);
		return Add<ImageSwitchNode>(go, s => {
			s.imagePrev = Img(go, "Prev");
			s.imageNode = Img(go, "Image");
			s.secsToSwitch = secsToSwitch;
		});
	}

	static ParticleNode Particles(GameObject parent, string name)
	{
		var go = Node(parent, name);
		var system = Node(go, "System");
		system.AddComponent<ParticleSystem>();
		system.AddComponent<ParticleSystemRenderer>();
		return go.AddComponent<ParticleNode>();
	}

	static Blinker Blink(GameObject parent, string sprite)
	{
		var icon = Img(parent, "Icon", sprite);
		return Add<Blinker>(icon.gameObject, b => b.image = icon);
	}

	static Counter Count(GameObject parent, string name)
	{
		var text = Txt(parent, name);
		return Add<Counter>(text.gameObject, c => c.text = text);
	}

	/// <summary>The icon names the catalogue refers to, plus the tutorial characters, the free-gold icon and "transparent".</summary>
	static IEnumerable<string> IconNames()
	{
		var names = new List<string> { "transparent", "char1", "char2", "1_5_1" };
		var d = GameDataLoader.getGameData();
		if (d != null) {
			var ops = Program.CategoryOperations(d).Concat(d.events).Concat(d.backgroundsProgressDescription);
			names.AddRange(ops.SelectMany(o => new[] { o.icon, o.largeImage }));
			names.AddRange(d.market.SelectMany(c => c.marketitems).Select(m => m.icon));
		}
		return names.Where(n => !string.IsNullOrEmpty(n)).Distinct();
	}

	static GameObject Root(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		go.AddComponent<RectTransform>();
		return go;
	}

	static GameObject Node(GameObject parent, string name, bool active = true)
	{
		var go = new GameObject(name);
		go.AddComponent<RectTransform>();
		go.transform.SetParent(parent.transform, false);
		go.SetActive(active);
		return go;
	}

	static T Add<T>(GameObject go, System.Action<T> init) where T : Component
	{
		var c = go.AddComponent<T>();
		init(c);
		return c;
	}

	/// <summary>Spans the parent's width between bottom and top, in canvas pixels (the canvas is 1920 high).</summary>
	static GameObject Band(GameObject go, float bottom, float top)
	{
		Rect(go).anchorMin = new Vector2(0, bottom / 1920);
		Rect(go).anchorMax = new Vector2(1, top / 1920);
		Rect(go).sizeDelta = Vector2.zero;
		return go;
	}

	/// <summary>Spans the parent's width from its top down, height high, as a scroll view's content is pinned.</summary>
	static RectTransform Top(GameObject go, float height)
	{
		var rect = Rect(go);
		rect.anchorMin = new Vector2(0, 1);
		rect.anchorMax = Vector2.one;
		rect.pivot = new Vector2(0.5f, 1);
		rect.sizeDelta = new Vector2(0, height);
		return rect;
	}

	/// <summary>Puts the children side by side across the parent, in equal parts, as a horizontal layout does.</summary>
	static void Row(GameObject parent)
	{
		var children = parent.transform.Cast<Transform>().Select(t => Rect(t.gameObject)).ToList();
		for (int i = 0; i < children.Count; i++) {
			children[i].anchorMin = new Vector2((float)i / children.Count, 0);
			children[i].anchorMax = new Vector2((float)(i + 1) / children.Count, 1);
			children[i].sizeDelta = Vector2.zero;
		}
	}

	static GameObject Stretch(GameObject go)
	{
		Rect(go).anchorMin = Vector2.zero;
		Rect(go).anchorMax = Vector2.one;
		Rect(go).sizeDelta = Vector2.zero;
		return go;
	}

	static RectTransform Rect(GameObject go)
	{
		return go.GetComponent<RectTransform>();
	}

	static Sprite Spr(string path)
	{
		return path == null ? null : Resources.Load<Sprite>(path);
	}

	static Text Txt(GameObject parent, string name)
	{
		return Node(parent, name).AddComponent<Text>();
	}

	static Image Img(GameObject parent, string name, string sprite = null, bool active = true)
	{
		return Add<Image>(Node(parent, name, active), i => i.sprite = Spr(sprite));
	}

	static Image Bar(GameObject parent, string name)
	{
		var image = Img(parent, name);
		image.fillAmount = 0;
		bars.Add(image);
		return image;
	}

	static Button Btn(GameObject parent, string name, out Text label)
	{
		var go = Node(parent, name);
		label = Txt(go, "Label");
		return go.AddComponent<Button>();
	}
}
