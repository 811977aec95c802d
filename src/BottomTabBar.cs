/*
 * Wraps a ReactiveToggleGroup of category tabs. Awake maps each toggle's NavigationTag to the
 * toggle and its AlertView and exposes the selection as an observable of ResourceType.
 * currentCategory is only set inside that Select, so it follows the selection only while something
 * subscribes to category. Alerts are not shown on the tab that is already selected.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class BottomTabBar : MonoBehaviour {

    private IObservable<ResourceType> _category;
    private ResourceType currentCategory;
    public Dictionary<ResourceType, ReactiveToggle> categoryToggleMap;
    private Dictionary<ResourceType, AlertView> alertMap;
    private Dictionary<ResourceType, AlertView> moneyAlertMap;
    
    public IObservable<ResourceType> category {
        get { return this._category; }
    }

    public void SetDefaultCategory() {
        var reactiveGroup = GetComponent<ReactiveToggleGroup>();
        // Selects the fifth button of the group.
        reactiveGroup.currentSelected.Value = reactiveGroup.buttons[4];
    }
    
    public void SetCategory(ResourceType cat) {
        // Appartamens is redirected to the Gadgets tab. Any other category without a mapped toggle
        // throws a KeyNotFoundException.
        if (cat == ResourceType.Appartamens)
            cat = ResourceType.Gadgets;
        categoryToggleMap[cat].selected.Value = true;
    }
        
    /// <summary>
    /// Tabs without an AlertView are ignored. Showing is skipped for the current tab, but hiding
    /// works on any tab.
    /// </summary>
    public void SetAlertCategory(ResourceType cat, bool alert) {
        if (alertMap.ContainsKey(cat)) {
            if (alert && currentCategory != cat) {
                alertMap[cat].ShowAlert();
            } else if (!alert) {
                alertMap[cat].Hide();
            }
        }
    }
    
    /// <summary>
    /// Same rules as SetAlertCategory, except it shows the money sign, which also replaces a plain
    /// alert on that tab.
    /// </summary>
    public void MoneyAlert(ResourceType cat, bool alert) {
        if (alertMap.ContainsKey(cat)) {
            if (alert && currentCategory != cat) {
                alertMap[cat].ShowMoney();
            } else if (!alert) {
                alertMap[cat].Hide();
            }
        }
    }
    
    void Awake() {
        var reactiveGroup = GetComponent<ReactiveToggleGroup>();
        _category = reactiveGroup.currentSelected.Select(toggle => {
            // A null selection maps to Health.
            currentCategory = toggle != null ? toggle.GetComponent<NavigationTag>().navTag : ResourceType.Health;
            return currentCategory;
        });
        moneyAlertMap = new Dictionary<ResourceType, AlertView>();
        alertMap = new Dictionary<ResourceType, AlertView>();
        categoryToggleMap = new Dictionary<ResourceType, ReactiveToggle>();
        foreach (ReactiveToggle toggle in reactiveGroup.buttons) {
            var alert = toggle.GetComponent<AlertView>();
            var money = toggle.GetComponent<EnoughMoneyNotificator>();
            // Each toggle must carry a NavigationTag; a later toggle with the same tag overwrites
            // the earlier entry.
            categoryToggleMap[toggle.GetComponent<NavigationTag>().navTag] = toggle;
            var tag = toggle.GetComponent<NavigationTag>();
            if (alert != null && tag != null) {
                alertMap[tag.navTag] = alert;
            }
            if (money != null && tag != null) {
            }
        }
    }

}
