using System;
using System.Collections.Generic;
using System.Xml;
using static MF.Core.GM;
using UnityEngine;

public class CurrencyController
{
    private readonly System.Object _currencyLockObject = new System.Object();

    /// <summary>
    /// The actual urrency holder. Do not edit directly, use AddCurrency and DecrementCurrency!
    /// </summary>
    private Dictionary<GDCurrency, int> _currencies;

    /// <summary>
    /// Currency Caps
    /// </summary>
    private Dictionary<GDCurrency, int> _currencyCaps;

    /// <summary>
    /// Constructor
    /// </summary>
    public CurrencyController()
    {
        _currencies = new Dictionary<GDCurrency, int>();
        _currencyCaps = new Dictionary<GDCurrency, int>();

        GameMgr.CBInitialized += OnGameInitialized;
        GameMgr.CBGameModeChanged += OnGameModeChanged;
    }

    /// <summary>
    /// Callback when the game has finished initializing
    /// </summary>
    /// <param name="gm"></param>
    private void OnGameInitialized(GameManager gm)
    {
        BuildCurrencies();
    }

    /// <summary>
    /// Build the currency lists
    /// </summary>
    private void BuildCurrencies()
    {
        _currencies.Clear();
        _currencyCaps.Clear();

        List<GDCurrency> currencies = DB.FindAllOfType<GDCurrency>();
        if (currencies is object)
        {
            foreach (GDCurrency gd in currencies)
            {
                _currencies.Add(gd, 0);
                _currencyCaps.Add(gd, 0);
            }
        }
    }
    
    /// <summary>
    /// Rebuild the currency controller (when new game, restarting world, or reloading)
    /// </summary>
    public void Refresh()
    {
        BuildCurrencies();
    }
    
    /// <summary>
    /// Callback when the game mode changes
    /// </summary>
    /// <param name="mode"></param>
    private void OnGameModeChanged(GameMode mode)
    {
        if (mode == GameMode.GameWorld)
        {
            UpdateCurrencyCap();
        }
    }

    /// <summary>
    /// refresh the currency caps
    /// </summary>
    public void UpdateCurrencyCap()
    {
        foreach (GDCurrency gd in Currencies.Keys)
        {
            _currencyCaps[gd] = gd.Name == "currency_research" ? WorldMgr.WorldSettings.StartingResearchCap : gd.StartingCap;
        }

        HashSet<EntityComponent> comps = ComponentsMgr.FindComponents<CCurrencyCapProvider>();

        if (comps is object)
        {
            foreach (CCurrencyCapProvider currProv in comps)
            {
                if (GenUtil.IsEntityOperational(currProv.ParentAsEntity) == false || GenUtil.IsEntityBuilt(currProv.ParentAsEntity) == false)
                {
                    continue;
                }
                foreach (GDCurrency gd in Currencies.Keys)
                {
                    if (gd.Name == currProv.CurrencyId)
                    {
                        _currencyCaps[gd] += currProv.Amount;
                    }
                }
            }
        }

        if (CBCurrencyCapsUpdated is object)
        {
            CBCurrencyCapsUpdated(this);
        }
    }
    public System.Action<GDCurrency> CBCurrencyAmountChanged;
    public System.Action<CurrencyController> CBCurrencyCapsUpdated;

    /// <summary>
    /// Can we afford the cost specified in the purchase request?
    /// </summary>
    /// <returns></returns>
    public bool CanAffordCost(PurchaseCost cost)
    {
        if (DebugMgr.DebugOn)
        {
            return true;
        }

        if (cost == null)
        {
            return false;
        }

        foreach (KeyValuePair<string, int> kvp in cost.Costs)
        {
            if (CurrencyAmount(kvp.Key) < kvp.Value)
            {
                return false;
            }
        }

        return true;
    }

    // Returns a reference to a Currency GDObject instance, this is mainly used for the icon
    public GDCurrency GetCurrency(string id)
    {
        foreach (GDCurrency currency in Currencies.Keys)
        {
            if (currency.Name == id)
            {
                return currency;
            }
        }

        return null;
    }

    // Returns the amount of currency in the specified currency
    public int CurrencyAmount(string currencyId)
    {
        GDCurrency gd = DB.FindDataByType<GDCurrency>(currencyId, false);
        if (gd == null)
        {
            Debug.LogError(this + " :: Error Getting Currency Amount. Current '" + currencyId + "' not found!");
            return 0;
        }

        return CurrencyAmount(gd);
    }

    // Returns the amount of currency in the specified currency
    public int CurrencyAmount(GDCurrency currency)
    {
        if (currency == null)
        {
            return 0;
        }

        if (!Currencies.ContainsKey(currency))
        {
            Debug.LogError(this + " :: Error Getting Currency Amount. Current '" + currency.Name + "' doesn't exist in dictionary!");
            return 0;
        }

        return CurrencyCap(currency) > 0 ? Math.Min(Currencies[currency], CurrencyCap(currency)) : Currencies[currency];
    }

    public Dictionary<GDCurrency, int> Currencies
    {
        get
        {
            lock (_currencyLockObject)
            {
                return _currencies;
            }
        }
    }

    // Returns the cap of the specified currency
    public int CurrencyCap(GDCurrency c)
    {
        if (_currencyCaps.ContainsKey(c))
        {
            return _currencyCaps[c];
        }

        return 0;
    }

    // Adds the speicified amount of currency to the specified
    public void AddCurrencyAmount(string currencyId, int amt, bool ignoreCap = false)
    {
        foreach (KeyValuePair<GDCurrency, int> kvp in Currencies)
        {
            if (kvp.Key.Name == currencyId)
            {
                AddCurrencyAmount(kvp.Key, amt, ignoreCap);
                break;
            }
        }
    }
    // Adds the speicified amount of currency to the specified
    public void AddCurrencyAmount(GDCurrency currency, int amt, bool ignoreCap = false)
    {
        if (currency == null)
        {
            return;
        }

        if (!Currencies.ContainsKey(currency))
        {
            Debug.LogError(this + " :: Error Adding Currency Amount. Current '" + currency.Name + "' doesn't exist in dictionary!");
            return;
        }

        int cAmt = CurrencyAmount(currency);
        
        if (!ignoreCap)
        {
            int cAmtCap = CurrencyCap(currency);
            if (cAmtCap > 0 && cAmt + amt > cAmtCap)
            {
                Currencies[currency] = cAmtCap;
            }
            else
            {
                Currencies[currency] += amt;
            }
        }
        else
        {
            Currencies[currency] += amt;
        }

        if (CBCurrencyAmountChanged is object)
        {
            CBCurrencyAmountChanged(currency);
        }
    }

    // Decrements the costs from used by a request
    public void DecrementCurrencies(PurchaseCost cost)
    {
        if (cost == null)
        {
            return;
        }

        foreach (KeyValuePair<string, int> kvp in cost.Costs)
        {
            DecrementCurrencyAmount(kvp.Key, kvp.Value);
        }
    }

    // Decrements the amount of currency from the specified amount if it exists on this controller
    public void DecrementCurrencyAmount(string id, int amt)
    {
        foreach (GDCurrency currency in Currencies.Keys)
        {
            if (currency.Name == id)
            {
                DecrementCurrencyAmount(currency, amt);
                break;
            }
        }
    }

    // Decrements the amount of currency from the specified amount if it exists on this controller
    public void DecrementCurrencyAmount(GDCurrency currency, int amt)
    {
        if (currency == null)
        {
            return;
        }

        if (!Currencies.ContainsKey(currency))
        {
            Debug.LogError(this + " :: Error Decrementing Currency Amount. Current '" + currency.Name + "' doesn't exist in dictionary!");
            return;
        }

        Currencies[currency] -= amt;

        if (Currencies[currency] < 0)
        {
            Currencies[currency] = 0;
        }

        if (CBCurrencyAmountChanged is object)
        {
            CBCurrencyAmountChanged(currency);
        }
    }

    public string RootNodeID()
    {
        return "gcurrencies";
    }

    public void OnSaveGame(System.Xml.XmlWriter writer)
    {
        writer.WriteStartElement(RootNodeID());
        foreach (KeyValuePair<GDCurrency, int> kvp in Currencies)
        {
            writer.WriteStartElement("currency");
            writer.WriteAttributeString("id", kvp.Key.Name);
            writer.WriteString(kvp.Value.ToString());
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    public void OnLoadGame(System.Xml.XmlNode node)
    {
        System.Xml.XmlNodeList nodes = node.SelectNodes("descendant::currency");
        foreach (System.Xml.XmlNode child in nodes)
        {
            string currId = child.Attributes.GetNamedItem("id").Value;
            int amt = 0;
            if (!int.TryParse(child.InnerXml, out amt))
            {
                Debug.LogError(this + " :: Error Loading Currency Amount for Currency '" + currId + "'");
                amt = 0;
            }
            AddCurrencyAmount(currId, amt, true);
        }
    }
}
