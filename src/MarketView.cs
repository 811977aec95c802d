using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One market offer: name, description, icon, price and what it gives.
/// </summary>
public class MarketView : MonoBehaviour
{
	public Text priceText;
	public Text itemName;
	public Text description;
	public Text incomeText;
	public Text timer;
	public Image iconImage;
	public Button clickButton;

	/// <summary>
	/// deliveryPrice is added to the gold price (fast buy of an item still being delivered).
	/// </summary>
	public void Init(MarketItem item, int deliveryPrice)
	{
		itemName.text = string.IsNullOrEmpty(item.Name) ? item.name : item.Name;
		description.text = item.Desc;
		if (!string.IsNullOrEmpty(item.icon)) {
			iconImage.sprite = ActionViewBase.FindIcon(item.icon);
		}
		priceText.text = Utils.GetNumberRepresentation(item.price + deliveryPrice);
		if (item.isGoldGiving) {
			SetIncome(item.income);
		}
	}

	public void SetIncome(long income)
	{
		incomeText.text = Utils.GetNumberRepresentation(income);
	}

	public void SetAvailable(bool available)
	{
		clickButton.interactable = available;
	}

	/// <summary>
	/// An empty store title keeps the catalogue name.
	/// </summary>
	public void SetMarketName(string name)
	{
		if (!string.IsNullOrEmpty(name)) {
			itemName.text = name;
		}
	}

	public void SetPriceString(string price)
	{
		priceText.text = price;
	}
}
