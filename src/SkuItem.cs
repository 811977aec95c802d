/*
 * Runtime store state for one `MarketItem`: availability, price, currency and name as reactive
 * values for UI binding, plus the last purchased product and a count of successful verifications.
 */
using UnityEngine;

using UnityEngine.Purchasing;
using UniRx;

//Purchasing Items class, let the mItem incapsulate all of them
public class SkuItem {
    public MarketItem mItem;
    public ReactiveProperty<bool> available = new ReactiveProperty<bool>(false);
    public ReactiveProperty<string> priceText = new ReactiveProperty<string>(string.Empty);
    public ReactiveProperty<string> currencyId = new ReactiveProperty<string>(string.Empty);
    public ReactiveProperty<string> nameText = new ReactiveProperty<string>(string.Empty);
    public Product lastPurchase = null;
    public int succededVerifications = 0;
}
