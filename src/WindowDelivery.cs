/*
 * Fills a delivery popup for one operation: its name plus a localized suffix chosen by category,
 * and its icon drawn at one and a half times the sprite's size.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class WindowDelivery : MonoBehaviour
{
    public Image icon;
    public Text nameField;

    public void Setup(Operation op)
    {
        string suffixKey = op.catType == ResourceType.Girls ? "delivery_girl" : "delivery_item";
        string suffix = I18n.Get(suffixKey).Value;
        nameField.text = op.Name + suffix;
        icon.sprite = ActionViewBase.FindIcon(op.icon);
        icon.rectTransform.sizeDelta = icon.sprite.rect.size * 1.5f;

        // Selection happens on every show of the popup, not at setup time.
        this.GetComponent<PopupWindow>().shownEvent.Subscribe(_ => 
        	GameController.instance.player.selectedItems[op.catType].Value = op.id);
    }

    public void OnClickOk()
    {
        GetComponent<PopupWindow>().Close();
    }
}
