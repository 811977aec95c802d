/*
 * Shared cell behaviour for operation views: AdjustTo fills name, icon and price from an
 * Operation, and users bind the setters to lock and money state. SetLocked does nothing here and
 * is overridden by subclasses.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ActionViewBase : MonoBehaviour {

    public GameObject priceNode;
    public Text priceText;
    public Image priceIcon;

    public Text nameField; 
    public GameObject itemLockedImage;

    public Image icon;
    public Image disableDim;

    public Sprite hardPriceIcon;
    public Sprite softPriceIcon;
    private static Color textBlueColor = new Color(0.192f, 0.314f, 0.455f);

    public ConnectionCollector connections = new ConnectionCollector();

    void Awake () {
	
	}
	
	/// <summary>
	/// A nonzero hard price wins over the soft one, e.g. soft 500 and hard 0 shows 500 with the
	/// soft icon; both zero hides the price.
	/// </summary>
	public void SetPrice(long price, long priceHard = 0) {
        if (price == 0 && priceHard == 0)
        {
            priceNode.SetActive(false);
            return;
        }
        priceNode.SetActive(true);
		priceText.text = Utils.GetNumberRepresentation(priceHard != 0 ? priceHard : price);
		priceIcon.sprite = priceHard != 0 ? hardPriceIcon : softPriceIcon;
	}

	public void SetEnoughMoney(bool enough) {
		priceText.color = enough ? textBlueColor : Color.red;
	}

	public void SetItemUnlocked(bool unlocked) {
		itemLockedImage.gameObject.SetActive (!unlocked);
	}
		
	public virtual void SetLocked(bool locked) {}

    /// <summary>
    /// Static cache shared by all views; an id the provider lacks is stored with the default
    /// sprite, so later lookups skip the provider. Null or empty ids get the default uncached.
    /// </summary>
    static Dictionary<string, Sprite> cache = new Dictionary<string, Sprite> ();
    public static Sprite FindIcon(string id) {
        if (id != null && id.Length > 0) {
            var sprite = (Sprite)null;
            if (!cache.TryGetValue (id, out sprite))
            {
                sprite = IconsProvider.Instance.Get(id) ?? ActionView.defaultIcon;
                cache [id] = sprite;
            }
            return sprite;
        }
        return ActionView.defaultIcon;
    }

    public void SetName(string name) {
		nameField.text = name;
	}

	public void SetIcon(string id) {
		icon.sprite = FindIcon (id);
		// Only screens narrower than 3:4 resize the icon to the sprite's native size.
		float ar = (float)Screen.width / (float)Screen.height;
		if (ar < 0.749f) {
			icon.SetNativeSize();
		}
	}

	public virtual void AdjustTo(Operation op)
	{
		SetName(op.Name);
		SetIcon(op.icon);
		SetPrice(op.priceSoft, op.priceHard);
	}
}
