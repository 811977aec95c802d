/*
 * Holds the serializable game catalogue: operations grouped into subcategories and main
 * categories, market items, level thresholds, achievements and two string tables. Several types
 * pick Russian or English text through `I18n.useEn`. `GameData` is the root object. `PrepareRefs`
 * must run after loading, because it rebuilds the two lookups that are not serialized: operations
 * grouped by required level, and operations indexed by id. `GameDataUtils` also has helpers that
 * classify an operation by its effects. It keeps per-category and per-subcategory alert flags as
 * shared reactive properties.
 */
using UnityEngine;

using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;

using Random = UnityEngine.Random;

[Serializable]
public class SubCategory{
	public string name;
    public string name_en;

    /// <summary>
    /// Returns `name_en` when `I18n.useEn` is true, and `name` otherwise; no fallback is applied if
    /// the chosen field is empty.
    /// </summary>
    public string Name { get { return I18n.useEn ? name_en : name; } }

    public List<Operation> operations = new List<Operation> ();
}
[Serializable]
public class MainCategory{
	public List<SubCategory> subcategories = new List<SubCategory>();
}

[Serializable]
public class Operation{
	public string name;
    public string Name { get { return I18n.useEn ? name_en : name; } }
    public string name_en;
    public string description;
    public string Description { get { return I18n.useEn ? description_en : description; } }
    public string description_en;
    public long priceSoft;   
	public long priceHard;
	public float health;
	public float joy;
	public float knowledge;
	public int exp; 
	public int levelReq;
	public int levelReqMax;
	public float healthPercent;
	public float joyPercent;
	public float knowledgePercent;
	public string id;
    /// <summary>
    /// An operation with a non-empty id is registered in `GameData.reqInfos` by `PrepareRefs`, so
    /// it can be looked up by that id.
    /// </summary>
    public bool isStatic { get { return id != null && id.Length > 0; } }
    public string icon;
    public string largeImage;
    public long income;
    public float incomePercent;
    public long incomePassive;
    public int incomePassiveTimeInterval;
    public float deliveryTime;
	public List<string> itemReq = new List<string> ();
	public int subCatNumber;
	public int uid;
    /// <summary>
    /// `Invalid` stays the value until data sets a category, and `isItem` is false for it.
    /// </summary>
    public ResourceType catType = ResourceType.Invalid;

    public bool isItem { get {
            // True only for these eight resource types; every other type, including `Invalid`,
            // counts as a non-item.
            return catType == ResourceType.Clothes ||
            catType == ResourceType.Girls ||
            catType == ResourceType.Gadgets ||
            catType == ResourceType.Cars ||
            catType == ResourceType.Doge ||
            catType == ResourceType.Appartamens ||
            catType == ResourceType.PussyCat ||
            catType == ResourceType.Business;
        } }
	}

[Serializable]
public class LevelDescritor{
	public int level;
	public int exp;

	public float healthMax;
	public float joyMax;
	public float knowledgeMax;

	public float goldToMoney;
}

[Serializable]
public class ShortReqInfo {
	public string name;	
	public string icon;
}

[Serializable]
public class MarketItem {
    public string name;
    public string Name { get { return I18n.useEn ? name_en : name; } }
    public string name_en;
    public string desc;
    public string Desc { get { return I18n.useEn ? desc_en : desc; } }
    public string desc_en;
    public string icon;
    public long price;
    public float boost;
    public bool hidden;
    public MarketAction action;
    /// <summary>
    /// Not written by binary serialization, so it is null after loading until the runtime store
    /// setup attaches a `SkuItem`.
    /// </summary>
    [NonSerialized]
    public SkuItem skuItem = null;
    public long income;
    public string id;
    public string androidPurchaseId;
    public string iosPurchaseId;
    public Operation toBuy; //null by default

    /// <summary>
    /// `AdsMovie` and `AppBoardInstall` also count as neutral, so an item can be both gold-giving
    /// and neutral.
    /// </summary>
    public bool isGoldGiving { get {
            return action == MarketAction.BuyGold ||
            action == MarketAction.AdsMovie ||
            action == MarketAction.GiveGold ||
            action == MarketAction.AppBoardInstall;
        } }
    public bool isRubleByu { get {
            return action == MarketAction.BuyMoney;
        }
    }
    public bool isNeutral { get {
            return action == MarketAction.AppBoardInstall ||
            action == MarketAction.AdsMovie;
        }
    }
}

[Serializable]
public class MarketCategory {
    public string name;
    public string Name { get { return I18n.useEn ? name_en : name; } }
    public string name_en;
    public List<MarketItem> marketitems = new List<MarketItem>();
}

[Serializable]
[XmlRoot("dictionary")]
public class SerializableDictionary<TKey, TValue>
    : Dictionary<TKey, TValue>, IXmlSerializable
{
    /// <summary>
    /// A parameterless constructor is needed by `XmlSerializer`.
    /// </summary>
    public SerializableDictionary()
    {
    }

    /// <summary>
    /// Used by `BinaryFormatter`, because the base `Dictionary` deserializes through
    /// `ISerializable` and needs this constructor on the derived type.
    /// </summary>
    public SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
    {

    }

    #region IXmlSerializable Members
    public System.Xml.Schema.XmlSchema GetSchema()
    {
        return null;
    }

    public void ReadXml(XmlReader reader)
    {
        XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        // Record this before `Read()`, because after moving past `<dictionary/>` the reader can no
        // longer tell the element was empty; returning then skips the item loop.
        bool wasEmpty = reader.IsEmptyElement;
        reader.Read();

        if (wasEmpty)
            return;

        // Expects each entry as `<item><key>…</key><value>…</value></item>`, in that order, until
        // the wrapper's closing tag.
        while (reader.NodeType != XmlNodeType.EndElement)
        {
            reader.ReadStartElement("item");

            reader.ReadStartElement("key");
            TKey key = (TKey)keySerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("value");
            TValue value = (TValue)valueSerializer.Deserialize(reader);
            reader.ReadEndElement();

            // `Add` throws on a repeated key, so XML with duplicate keys fails to load instead of
            // keeping the last one.
            this.Add(key, value);

            reader.ReadEndElement();
            // Skips whitespace between items so the `NodeType` check sees the next element or the
            // end tag.
            reader.MoveToContent();
        }
        // Consumes the closing wrapper tag that matches the opening tag read above.
        reader.ReadEndElement();
    }

    /// <summary>
    /// Writes only the item elements; the enclosing element is written by the caller, as
    /// `IXmlSerializable` requires, and it is read back by `ReadXml`.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
        XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        foreach (TKey key in this.Keys)
        {
            writer.WriteStartElement("item");

            writer.WriteStartElement("key");
            keySerializer.Serialize(writer, key);
            writer.WriteEndElement();

            writer.WriteStartElement("value");
            TValue value = this[key];
            valueSerializer.Serialize(writer, value);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }

    #endregion
}

[Serializable]
public class AchievementDescription {
    public string catType;
    public string name;
    public string Name { get { return I18n.useEn ? name_en : name; } }
    public string description;
    public string Description { get { return I18n.useEn ? description_en : description; } }
    public int points;
    public string id;

    public int value;
    public AchievementType type;
    public ResourceType valueCat;
    public string name_en;
    public string description_en;
}

[Serializable]
public class GameData {
    public MainCategory healthCat = new MainCategory ();
	public MainCategory joyCat = new MainCategory ();
	public MainCategory knowledgeCat = new MainCategory ();
	public MainCategory businessCat = new MainCategory ();
    public MainCategory moneyCat = new MainCategory();
    public List<Operation> events = new List<Operation> ();

	public MainCategory clothes = new MainCategory ();
	public MainCategory vehicles = new MainCategory ();
	public MainCategory girls = new MainCategory ();
    public MainCategory gadgets = new MainCategory();
    public MainCategory premiumShop = new MainCategory();

    public List<Operation> backgroundsProgressDescription = new List<Operation> ();
    public List<MarketCategory> market = new List<MarketCategory>();
    
    [NonSerialized]
    public SerializableDictionary<string, Operation> reqInfos;
    [NonSerialized]
    public SerializableDictionary<int, List<Operation>> levelRestricted;

    /// <summary>
    /// Keyed by level number.
    /// </summary>
    public SerializableDictionary<int, LevelDescritor> levels = new SerializableDictionary<int, LevelDescritor>();
	
	public List<AchievementDescription> achievements = new List<AchievementDescription> ();

    public Dictionary<string, string> ruI18n;
    public Dictionary<string, string> enI18n;
}

public static class GameDataUtils {
	/// <summary>
	/// Shows only the hours, minutes and seconds parts, so days are dropped: 1 day 2 h 3 min 4 s
	/// displays as "02:03:04".
	/// </summary>
	public static void SetTime(this UnityEngine.UI.Text text, TimeSpan timeSpan) {
		if (text != null) {
			text.text = string.Format ("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
		}
	}

	/// <summary>
	/// Any positive income or income percent wins first. Otherwise health must be strictly above
	/// both others. Ties fall through: health 5, joy 5, knowledge 2 gives Joy, and all zeros gives
	/// `Invalid`.
	/// </summary>
	public static ResourceType MainResource(this Operation op) {
        if (op.income > 0 || op.incomePercent > 0)
            return ResourceType.Money;
		if (op.health > op.joy && op.health > op.knowledge)
			return ResourceType.Health;
		if (op.joy > op.knowledge)
			return ResourceType.Joy;
		if (op.knowledge > 0)
			return ResourceType.Knowledge;
		return ResourceType.Invalid;
	}

    /// <summary>
    /// Replaces both lookups with fresh dictionaries on each call, so running it twice does not
    /// duplicate entries. The `events` and `backgroundsProgressDescription` lists are not scanned.
    /// </summary>
    public static void PrepareRefs(this GameData data) {
        data.levelRestricted = new SerializableDictionary<int, List<Operation>>();
        data.reqInfos = new SerializableDictionary<string, Operation>();

        var levelDict = data.levelRestricted;
        var reqDict = data.reqInfos;
        // Operations are added in this category order, so each level's list keeps that order.
        var subcategories = new List<SubCategory>();
        subcategories.AddRange(data.healthCat.subcategories);
        subcategories.AddRange(data.joyCat.subcategories);
        subcategories.AddRange(data.knowledgeCat.subcategories);
        subcategories.AddRange(data.businessCat.subcategories);
        subcategories.AddRange(data.moneyCat.subcategories);
        subcategories.AddRange(data.gadgets.subcategories);
        subcategories.AddRange(data.clothes.subcategories);
        subcategories.AddRange(data.girls.subcategories);
        subcategories.AddRange(data.vehicles.subcategories);
        subcategories.AddRange(data.premiumShop.subcategories);
        foreach (var subcategory in subcategories) {
            foreach (var op in subcategory.operations) {
                // A `levelReq` of 0 or less means no level restriction, and such operations are
                // left out of `levelRestricted`.
                if (op.levelReq > 0) {
                    List<Operation> list = null;
                    if (levelDict.ContainsKey(op.levelReq))
                        list = levelDict[op.levelReq];
                    else {
                        list = new List<Operation>();
                        levelDict.Add(op.levelReq, list);
                    }
                    list.Add(op);
                }
                if (op.isStatic) {
                    // Assigns through the indexer, so with a repeated id the operation met last in
                    // the scan order wins.
                    reqDict[op.id] = op;
                }
            }
        }
    }

    /// <summary>
    /// Zero counts as non-negative, so an operation with no effects is positive. Long income is
    /// widened to float for the comparison. `priceSoft`, `priceHard` and `incomePassive` are not
    /// checked.
    /// </summary>
    public static bool IsPositive(this Operation op) {
        var arr = new float[] {
            op.health, op.healthPercent,
            op.joy, op.joyPercent,
            op.knowledge, op.knowledgePercent,
            op.income, op.incomePercent
            };
        return arr.All(val => val >= 0);
    }

    /// <summary>
    /// Creates the property on first request and stores it, so code that subscribes and code that
    /// sets the flag always share one instance per category.
    /// </summary>
    public static UniRx.ReactiveProperty<bool> categoryAlert(this AlertData data, ResourceType cat) {
        UniRx.ReactiveProperty<bool> prop = null;
        if (!data.catData.TryGetValue(cat, out prop)) {
            prop = new UniRx.ReactiveProperty<bool>();
            data.catData[cat]= prop;
        }
        return prop;
    }
    public static UniRx.ReactiveProperty<bool> subcategoryAlert(this AlertData data, NavInfo nav) {
        UniRx.ReactiveProperty<bool> prop = null;
        if (!data.subData.TryGetValue(nav, out prop)) {
            prop = new UniRx.ReactiveProperty<bool>();
            data.subData[nav] = prop;
        }
        return prop;
    }

    /// <summary>
    /// Raises both the subcategory flag and its main category's flag.
    /// </summary>
    public static void SetAlert(this AlertData data, NavInfo nav) {
        data.categoryAlert(nav.mainType).Value = true;
        data.subcategoryAlert(nav).Value = true;
    }

    /// <summary>
    /// Clears this subcategory, then keeps the category flag set if any sibling flag is still true.
    /// </summary>
    public static void RemoveAlert(this AlertData data, NavInfo nav) {
        data.subcategoryAlert(nav).Value = false;
        UniRx.ReactiveProperty<bool> prop = null;
        // Checks subcategories 0, 1, 2 … for the same main type and stops at the first index with
        // no stored property; siblings past a gap are not checked.
        for (int i = 0; data.subData.TryGetValue(new NavInfo(nav.mainType, i), out prop); i++) {
            if (prop.Value)
                return;
        }
        data.categoryAlert(nav.mainType).Value = false;
    }

    /// <summary>
    /// Runs the action once for every `ResourceType` value, including `Invalid`, in the order
    /// `Enum.GetValues` returns.
    /// </summary>
    public static void ForEachCat(Action<ResourceType> action) {
        foreach (var val in Enum.GetValues(typeof(ResourceType)).Cast<ResourceType>()) {
            action(val);
        }
    }
}
