/*
 * Debug panel that adds amounts of a chosen currency to the world. Build fills a dropdown from the
 * world's currency dictionary and adds +5, +10 and +25 buttons in one row, each holding its amount
 * as text in CustomData. One shared click handler parses that amount and adds it to whichever
 * currency is selected at the time of the click.
 */
using System.Collections.Generic;

/// <summary>
/// debug currencies options container
/// </summary>
[UITabID("tab_debug_spawners")]
public class UISectionDbg_Currencies : UISectionContainer
{
    private UISectionItemDropdown _currenciesDropdown;

    // -- Functions ---
    public UISectionDbg_Currencies() : base()
    {
    }

    public override void Build()
    {
        base.Build();

        // build the ui

        SetHeader(ExtString.Translate("uisecheader.dgb_currencies"));

        _currenciesDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;

        _currenciesDropdown.SetDescriptor("Currency");
        // Only currencies already present as keys in the world's currency table are offered. Each
        // option shows the currency's display name and icon and stores its Name as data.
        Dictionary<GDCurrency, int> currencies = MF.Core.GM.WorldMgr.Currencies.Currencies;
        foreach (KeyValuePair<GDCurrency, int> currency in currencies)
        {
            _currenciesDropdown.AddOption(currency.Key.DisplayName, currency.Key.SpriteIcon, currency.Key.Name);
        }

        var btnGroup = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;

        UISectionItemButton addCurrency5Btn = _parentWin.AddItem(UISectionItemType.Button) as UISectionItemButton;
        addCurrency5Btn.SetDescriptor("+ 5");
        addCurrency5Btn.CustomData = "5";
        addCurrency5Btn.OnButtonClick += OnAddCurrencyBtnClicked;
        btnGroup.AddItem(addCurrency5Btn);

        UISectionItemButton addCurrency10Btn = _parentWin.AddItem(UISectionItemType.Button) as UISectionItemButton;
        addCurrency10Btn.SetDescriptor("+ 10");
        addCurrency10Btn.CustomData = "10";
        addCurrency10Btn.OnButtonClick += OnAddCurrencyBtnClicked;
        btnGroup.AddItem(addCurrency10Btn);

        UISectionItemButton addCurrency25Btn = _parentWin.AddItem(UISectionItemType.Button) as UISectionItemButton;
        addCurrency25Btn.SetDescriptor("+ 25");
        addCurrency25Btn.CustomData = "25";
        addCurrency25Btn.OnButtonClick += OnAddCurrencyBtnClicked;
        btnGroup.AddItem(addCurrency25Btn);
    }

    private void OnAddCurrencyBtnClicked(UISectionItemButton btn)
    {
        int count = 0;
        // For example, the +25 button's CustomData "25" parses to 25, so AddCurrencyAmount
        // receives the selected id and 25. Text that fails to parse logs an error and adds
        // nothing.
        bool success = int.TryParse(btn.CustomData, out count);

        if (!success)
        {
            UnityEngine.Debug.LogError($"{this} :: Error Parsing Currency Amount.");
            return;
        }

        string currencyId = _currenciesDropdown.GetSelectedOption().data;
        MF.Core.GM.WorldMgr.Currencies.AddCurrencyAmount(currencyId, count);
    }
}
