/*
 * Shows the player's amount of one currency with its icon and tooltip. SetCurrency fills both and
 * subscribes to the currency controller's amount-changed and caps-updated events, so the display
 * stays current; Destroy removes both handlers.
 */
using MF;
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UISectionItemCurrency : UISectionItem
{
    public Image IconImage;
    public TextMeshProUGUI CountText;

    private GDCurrency _currency;

    public void SetCurrency(GDCurrency currency)
    {
        _currency = currency;

        // Amounts are shown in ExtNumber's shortened form rather than as raw numbers.
        SetDescriptor(ExtNumber.ToShortenedString(MF.Core.GM.WorldMgr.Currencies.CurrencyAmount(_currency)));
        SetIcon(_currency.SpriteIcon);

        MF.Core.GM.WorldMgr.Currencies.CBCurrencyAmountChanged += OnCurrencyAmountChanged;
        MF.Core.GM.WorldMgr.Currencies.CBCurrencyCapsUpdated += OnCurrencyCapsUpdated;

        TooltipData.Type = ToolTipType.WordWrap;
        TooltipData.Text = _currency.TooltipText;
    }

    public override void Destroy()
    {
        MF.Core.GM.WorldMgr.Currencies.CBCurrencyAmountChanged -= OnCurrencyAmountChanged;
        MF.Core.GM.WorldMgr.Currencies.CBCurrencyCapsUpdated -= OnCurrencyCapsUpdated;
    }

    private void OnCurrencyCapsUpdated(CurrencyController currencyController)
    {
        // Caps updates carry no currency, so any update refreshes the display once a currency is
        // set.
        if (_currency != null)
        {
            UpdateContent();
        }
    }

    private void OnCurrencyAmountChanged(GDCurrency currency)
    {
        // The controller reports changes for every currency; comparing by Name keeps other
        // currencies from redrawing this one.
        if (currency.Name == _currency.Name)
        {
            UpdateContent();
        }
    }

    private void UpdateContent()
    {
        SetDescriptor(ExtNumber.ToShortenedString(MF.Core.GM.WorldMgr.Currencies.CurrencyAmount(_currency)));
        // The tooltip is reread too, since its text can change along with the amount or caps.
        TooltipData.Text = _currency.TooltipText;
    }

    public override void SetDescriptor(string descriptor)
    {
        CountText.text = descriptor;
    }

    public void SetIcon(Sprite icon)
    {
        IconImage.sprite = icon;
    }
}
