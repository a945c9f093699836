/*
 * Currency data whose tooltip shows the amount held, plus the cap when the cap is above zero, with
 * the name and description. The starting cap is read from the "starting_cap" property on load and
 * stays 0 when that property is absent.
 */
using MF;

/// <summary>
/// GameData class for defining Currencies.
/// </summary>
public class GDCurrency : GameData
{
    public override string TooltipText
    {
        get
        {
            int currencyAmount = MF.Core.GM.WorldMgr.Currencies.CurrencyAmount(this);
            int currencyCap = MF.Core.GM.WorldMgr.Currencies.CurrencyCap(this);
            string tooltipString = base.TooltipText;
            // A cap of zero or less counts as no cap, so an amount of 12 shows as "12" rather than
            // "12/50".
            if (currencyCap > 0)
                tooltipString = string.Format("<b>{0}</b>\n{1}/{2}\n<color=#AAAAAA><i>{3}</i></color>", DisplayName, currencyAmount, currencyCap, Description);
            else
                tooltipString = string.Format("<b>{0}</b>\n{1}\n<color=#AAAAAA><i>{2}</i></color>", DisplayName, currencyAmount, Description);
            return tooltipString;
        }
    }

    private int _startingCap = 0;
    public int StartingCap
    {
        get
        {
            return _startingCap;
        }
    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        if (HasPropertyValue("starting_cap"))
            _startingCap = GetPropertyValue<int>("starting_cap");
    }
}
