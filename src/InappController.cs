using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections.Generic;

using UniRx;

/// <summary>
/// Sells the BuyGold market items through the store. A purchase is applied through MarketController
/// only after the store's receipt is verified; every failure goes to error.
/// </summary>
public class InappController : MonoBehaviour {

	public Subject<string> error = new Subject<string>();

	Dictionary<string, SkuItem> skus = new Dictionary<string, SkuItem>();

	public void InitializeWithMarketItes(List<MarketItem> items) {
		var products = new List<Product>();
		foreach (var item in items) {
			var sku = InfoItem(item.id);
			sku.mItem = item;
			item.skuItem = sku;
			if (item.action == MarketAction.BuyGold) {
				products.Add(new Product(StoreId(item), item.price, item.Name));
			}
		}

		Store.Initialize(products, delegate(List<Product> listed) {
			foreach (var product in listed) {
				var item = items.Find(i => i.action == MarketAction.BuyGold && StoreId(i) == product.definition.id);
				// Prices stay plain numbers: callers parse priceText with float.Parse.
				item.skuItem.priceText.Value = product.price.ToString();
				item.skuItem.currencyId.Value = product.currency;
				item.skuItem.nameText.Value = product.title;
				item.skuItem.available.Value = true;
			}
		});
	}

	/// <summary>
	/// Never null: an unknown id gets an empty, unavailable SkuItem.
	/// </summary>
	public SkuItem InfoItem(string id) {
		SkuItem sku;
		if (!skus.TryGetValue(id, out sku)) {
			sku = new SkuItem();
			skus[id] = sku;
		}
		return sku;
	}

	public void TryPurchase(string id) {
		var sku = InfoItem(id);
		if (!sku.available.Value) {
			error.OnNext("store item not available: " + id);
			return;
		}
		Store.Purchase(StoreId(sku.mItem), delegate(Product product) {
			OnPaid(sku, product);
		}, delegate(string reason) {
			error.OnNext("purchase failed: " + id + " " + reason);
		});
	}

	/// <summary>
	/// Each verified receipt allows MarketController.ApplyMarketItem exactly one application.
	/// </summary>
	void OnPaid(SkuItem sku, Product product) {
		if (!Store.Verify(product)) {
			error.OnNext("receipt not verified: " + product.definition.id);
			return;
		}
		sku.lastPurchase = product;
		sku.succededVerifications++;
		GameController.instance.GetComponent<MarketController>().ApplyMarketItem(sku.mItem);
	}

	static string StoreId(MarketItem item) {
		return Application.platform == RuntimePlatform.IPhonePlayer ? item.iosPurchaseId : item.androidPurchaseId;
	}
}
