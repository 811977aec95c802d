/*
 * Fills a requirements popup from a RequirementsInfo. It shows a level section when level is above
 * zero, a money section with a shop offer when soft or hard money is needed, and the item list.
 * For money, it watches the player's balance and closes the popup once the balance has grown by
 * the required amount. For soft money it then also runs the pending targetItem operation or
 * targetMarketItem purchase. These subscriptions are held in shopConnections and dropped on every
 * Setup and when the popup closes.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class RequirementsInfo
{
	public int level;
	public long softMoney;
	public long hardMoney;
	public List<Operation> items;
	public RectTransform view;
}

public class RestrictionWindow : MonoBehaviour 
{
	public Text levelText;
	public Text moneyText;
	public ShortActionListView availbleList;

	public Button needMoneyButton;

	public GameObject levelNode;
	public GameObject levelStripe;
	public GameObject moneyNode;
	public GameObject moneyStripe;

	public GameObject imageSoft;
	public GameObject imageHard;

	public MarketController marketController;
	public GameController gc;
	public MarketView shopView;
	public RectTransform shopNode;

	public IObservable<Unit> needMoney;
	[HideInInspector]
	public bool needMoneyConnected = false;

	public RectTransform opView;
	
	public Operation targetItem;
	public MarketItem targetMarketItem;
	
	private ConnectionCollector shopConnections = new ConnectionCollector();

	public MarketItem currentBuyWithGoldItem;

	public void Awake()
	{
		// Closing the popup stops the balance watchers, so a later top-up can't close or apply
		// anything.
		GetComponent<PopupWindow>().closeEvent.Subscribe(_ => {
			shopConnections.DisconnectAll();
			currentBuyWithGoldItem = null;
		});
	}
	
	public void Setup(RequirementsInfo info)
	{
		// Remembers the last visible section's stripe so it can be hidden when nothing follows it.
		GameObject lastStripe = null;
		if (info.level > 0) {
			levelNode.SetActive(true);
			levelStripe.SetActive(true);
			lastStripe = levelStripe;
			levelText.text = info.level.ToString();
		} else {
			levelNode.SetActive ( false );
			levelStripe.SetActive ( false );
		}
		

		bool needSoft = info.softMoney > 0;
		bool needHard = info.hardMoney > 0;
		// Drops watchers from an earlier Setup before new ones are added.
		shopConnections.DisconnectAll();
		if (needHard || needSoft) {
			moneyNode.SetActive(true);
			moneyStripe.SetActive(true);
			lastStripe = moneyStripe;
			// Soft money is shown if any is needed, otherwise hard money. For example, soft 0 and
			// hard 50 shows 50.
			moneyText.text = Utils.GetNumberRepresentation(info.softMoney > 0 ? info.softMoney : info.hardMoney, 3, 3);

			imageSoft.SetActive(needSoft);
			imageHard.SetActive(needHard);

			shopNode.gameObject.SetActive(true);

			// The previous offer view is destroyed so views don't pile up in shopNode.
			if (shopView != null) {
				Destroy(shopView.gameObject);
				shopView = null;
			}
			if (needSoft) {
				// The target is the current balance plus the required amount. For example, a
				// balance of 200 and softMoney of 300 closes the popup once the balance reaches
				// 500.
				var needTotal = gc.player.money.Value + info.softMoney;
				shopConnections.add = gc.player.money.Subscribe(val => {
					if (val >= needTotal) {
						GetComponent<PopupWindow>().Close();

						if (targetItem != null) {
							gc.ApplyOperation(targetItem, opView, false);
							gc.ApplySpeedUpOperation(targetItem, opView);
						}
						if (targetMarketItem != null) {
							marketController.ApplyMarketItem(targetMarketItem);
						}
					}
				});

				currentBuyWithGoldItem = marketController.ItemForNeedSoft(info.softMoney, targetItem);
				shopView = marketController.MakeItem(currentBuyWithGoldItem, true, targetItem != null && targetItem.isItem ? gc.ItemState(targetItem.id).currentSpeedUpProp : 0, false);
			} else {
				var needTotal = gc.player.hardMoney.Value + info.hardMoney;
				shopConnections.add = gc.player.hardMoney.Subscribe(val => {
					if (val >= needTotal) {
						GetComponent<PopupWindow>().Close();
					}
				});
				shopView = marketController.MakeItem(marketController.ItemForNeedHard(info.hardMoney), true, 0, false);
				// The hard-money offer is shown without its description.
				shopView.description.gameObject.SetActive(false);
			}

			shopView.transform.SetParent(shopNode, false);
			shopView.GetComponent<RectTransform>().FillTransform();
			// Stretches the offer across shopNode with a 10-unit inset on the left and right.
			shopView.GetComponent<RectTransform>().offsetMax = new Vector2(-10,0);
			shopView.GetComponent<RectTransform>().offsetMin = new Vector2(10,0);

			shopView.gameObject.SetActive(true);
			// Replaced on every Setup that shows money, so listeners must take it after Setup.
			needMoney = shopView.clickButton.OnClickAsObservable();
		} else {
			shopNode.gameObject.SetActive(false);
			moneyNode.SetActive(false);
			moneyStripe.SetActive(false);
		}

		availbleList.ShowActions(info.items);
		availbleList.AdjustLayoutSizeToContent (0f);

		// The last stripe stays visible only when an item list follows it.
		if (info.items != null && info.items.Count > 0) lastStripe = null;
		if (lastStripe != null) {
			lastStripe.SetActive(false);
		}
	}
}
