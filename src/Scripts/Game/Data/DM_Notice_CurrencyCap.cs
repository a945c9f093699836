/// <summary>
/// Watches currency amount changes and pushes a cap notice, with the currency's icon and name,
/// whenever a currency with a positive cap is at or above it; a cap of zero or less disables the
/// check.
/// </summary>
public class DM_Notice_CurrencyCap : IGameDataMonitor
{
    public void GameDataMonitorStart()
    {
        MF.Core.GM.WorldMgr.Currencies.CBCurrencyAmountChanged += OnCurrencyAmountChanged;
    }

    public void GameDataMonitorDispose()
    {
        MF.Core.GM.WorldMgr.Currencies.CBCurrencyAmountChanged -= OnCurrencyAmountChanged;
    }

    private void OnCurrencyAmountChanged(GDCurrency currency)
    {
        int cap = MF.Core.GM.WorldMgr.Currencies.CurrencyCap(currency);
        if (cap > 0)
        {
            int current = MF.Core.GM.WorldMgr.Currencies.CurrencyAmount(currency);
            if (current >= cap)
            {
                MF.Core.GM.UIMgr.PushNotification("notice_world_reachedresearchcap", currency.SpriteIcon, null, currency.DisplayName);
            }
        }
    }
}
