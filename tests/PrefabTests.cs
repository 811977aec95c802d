using System;
using System.IO;
using Prinovio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PrefabTests
{
	/// <summary>
	/// Each prefab the code loads (its Resources.Load paths and SceneController's windows) with the components its
	/// caller asks for; windows come through SceneController.GetWindow, which also reads PopupWindow and RectTransform.
	/// Text stands for the caption child that MarketController reads with GetComponentInChildren. Only Awake runs
	/// (at Instantiate): Start and the rest follow each caller's own setup.
	/// </summary>
	[Theory]
	[InlineData("Prefabs/DeathWindow", typeof(DeathWindow), typeof(AudioSource), typeof(PopupWindow), typeof(RectTransform))]
	[InlineData("Prefabs/EventWindow", typeof(EventWindow), typeof(AudioSource), typeof(PopupWindow), typeof(RectTransform))]
	[InlineData("Prefabs/LevelUpWindow", typeof(LevelUpWindow), typeof(AudioSource), typeof(PopupWindow), typeof(RectTransform))]
	[InlineData("Prefabs/RestrictionWindow", typeof(RestrictionWindow), typeof(PopupWindow), typeof(RectTransform))]
	[InlineData("Prefabs/WindowDelivery", typeof(WindowDelivery), typeof(PopupWindow), typeof(RectTransform))]
	[InlineData("Prefabs/MovieWindow", typeof(MovieWindow), typeof(PopupWindow), typeof(RectTransform))]
	[InlineData("Prefabs/WindowNotice", typeof(WindowNotice), typeof(PopupWindow), typeof(RectTransform))]
	[InlineData("Prefabs/FriendsWindow", typeof(FriendsListView), typeof(PopupWindow), typeof(RectTransform))]
	[InlineData("Prefabs/WindowReward", typeof(WindowReward), typeof(PopupWindow), typeof(RectTransform))]
	[InlineData("Prefabs/SettingsWindow", typeof(SettingsWindow), typeof(PopupWindow), typeof(RectTransform))]
	[InlineData("Prefabs/WindowRateUs", typeof(WindowRateUs), typeof(PopupWindow), typeof(RectTransform))]
	[InlineData("Prefabs/WindowTiredOfAids", typeof(WindowAids), typeof(PopupWindow), typeof(RectTransform))]
	[InlineData("Prefabs/MmmWindow", typeof(MmmWindow), typeof(PopupWindow), typeof(RectTransform))]
	[InlineData("Prefabs/NearDeath", typeof(NearDeathWindow), typeof(PopupWindow), typeof(RectTransform))]
	[InlineData("Prefabs/Market/MarketWindow", typeof(MarketWindow), typeof(PopupWindow), typeof(RectTransform))]
	[InlineData("Prefabs/ActionView", typeof(ActionView), typeof(TableViewCell), typeof(RectTransform))]
	[InlineData("Prefabs/ActionView_4_3", typeof(ActionView), typeof(TableViewCell), typeof(RectTransform))]
	[InlineData("Prefabs/ItemView", typeof(ItemView), typeof(TableViewCell), typeof(RectTransform))]
	[InlineData("Prefabs/ItemView_4_3", typeof(ItemView), typeof(TableViewCell), typeof(RectTransform))]
	[InlineData("Prefabs/ShortActionView", typeof(ShortInfoActionView), typeof(TableViewCell), typeof(RectTransform))]
	[InlineData("Prefabs/FriendView", typeof(VKView), typeof(TableViewCell), typeof(RectTransform))]
	[InlineData("Prefabs/MoneyNotify", typeof(Animator), typeof(RectTransform))]
	[InlineData("Prefabs/MoneySign", typeof(Animator), typeof(RectTransform))]
	[InlineData("Prefabs/Market/VKCat", typeof(Text))]
	[InlineData("Prefabs/Market/VKView", typeof(VKView))]
	[InlineData("Prefabs/Market/MarketCat", typeof(Text))]
	[InlineData("Prefabs/Market/FastBuyHardWithReal", typeof(MarketView), typeof(Button))]
	[InlineData("Prefabs/Market/MarketBuyHardWithReal", typeof(MarketView), typeof(Button))]
	[InlineData("Prefabs/Market/FastBuySoft", typeof(MarketView), typeof(Button))]
	[InlineData("Prefabs/Market/MarketBuySoft", typeof(MarketView), typeof(Button))]
	[InlineData("Prefabs/Market/FastBuyNow", typeof(MarketView), typeof(Button))]
	[InlineData("Prefabs/Market/MarketSpendHard", typeof(MarketView), typeof(Button))]
	public void PrefabInstantiatesWithTheComponentsItsCallerAsksFor(string path, params Type[] components)
	{
		// The scene singletons the windows' Awake reads (GameController.instance, IconsProvider, the VK wrapper).
		Game.Start();
		var root = Engine.resourcesRoot;
		try {
			// Another spelling of the same folder: Resources caches templates by file, so the reader runs (and
			// reports) again even when the game already loaded this prefab.
			Engine.resourcesRoot = Path.Combine(root, "..", "Resources");
			var template = Resources.Load(path) as GameObject;
			Assert.NotNull(template);
			var go = UnityEngine.Object.Instantiate(template);
			foreach (var type in components) {
				var c = type == typeof(Text) ? go.GetComponentInChildren<Text>() : go.GetComponent(type);
				Assert.True(c != null, path + " has no " + type.Name);
			}
			if (go.GetComponent<TableViewCell>() != null)
				Assert.True(go.GetComponent<RectTransform>().rect.height > 0, path + ": the table reads a row height of 0");
		} finally {
			Engine.resourcesRoot = root;
		}
		Assert.True(Debug.errors.Count == 0, string.Join("\n", Debug.errors));
	}
}
