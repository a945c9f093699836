/*
 * Tracks research progress, completion and the active research item, along with how many research
 * items are currently available. It also saves and loads that state as XML. Available items are
 * recounted from the game data whenever a currency amount changes or a discovery is found in the
 * game world, and once after a save finishes loading. Listeners hear about the count only when it
 * changes. The research currency is looked up on entering game world mode, and
 * CanGenerateResearchPoints depends on that lookup.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


public class ResearchManager : IManager, IManagerSaveLoad, IGameInitNotifier, IOnGameLoadComplete {
    #region class variables
    /// <summary>
    /// Points accumulated per research item, stored as float. Completed items are tracked
    /// separately in _completedResearch.
    /// </summary>
    private Dictionary<GDResearch, float> _researchProgress;
    private List<GDResearch> _completedResearch;
    private GDResearch _activeResearch;
    private GDCurrency _researchCurrency;
    /// <summary>
    /// Filled from the game data database on the first recount and reused afterwards. Reset leaves
    /// it in place.
    /// </summary>
    private List<GDResearch> _allResearchItems;
    private List<GDResearch> _availableToResearch;

    public Action<GDResearch> OnActiveResearchChanged;
    public Action<GDResearch> OnResearchPerformed;
    public Action<GDResearch> OnResearchComplete;
    public Action<int> CBAvailableResearchCountChanged;
    #endregion

    #region Constructor
    public ResearchManager(){
        _researchProgress = new Dictionary<GDResearch, float>();
        _completedResearch = new List<GDResearch>();
        _availableToResearch = new List<GDResearch>();
        _activeResearch = null;
    }
    #endregion

    #region IGameInitNotifier implementation
    public void OnGameManagerInit(GameManager gm ) {
        MF.Core.GM.WorldMgr.Currencies.CBCurrencyAmountChanged += OnCurrencyAmountChanged;
        MF.Core.GM.DiscoveryMgr.CBItemDiscovered += OnDiscoveryFound;
    }

    public void OnSaveGameLoadComplete(){
        UpdateAvailableResearchCount();
    }
    #endregion

    #region research helpers
    /// <summary>
    /// Marks the research complete and deducts its purchase cost from the world currencies before
    /// notifying listeners. The completed list is appended to without a Contains check, so
    /// purchasing the same item again adds it a second time.
    /// </summary>
    public void PurchaseResearch( GDResearch research ){
        _completedResearch.Add( research );
        MF.Core.GM.WorldMgr.Currencies.DecrementCurrencies( research.PurchaseCost );

        if ( OnResearchComplete != null ) OnResearchComplete( research );
    }

    /// <summary>
    /// True while the research currency is below its cap. It relies on _researchCurrency having
    /// been set by OnGameModeChange.
    /// </summary>
    public bool CanGenerateResearchPoints(){
        return MF.Core.GM.WorldMgr.Currencies.CurrencyAmount( _researchCurrency ) < MF.Core.GM.WorldMgr.Currencies.CurrencyCap( _researchCurrency );
    }

    /// <summary>
    /// Both this handler and the discovery handler ignore events outside game world mode; otherwise
    /// they trigger a full recount.
    /// </summary>
    private void OnCurrencyAmountChanged( GDCurrency currency ){
        if ( MF.Core.GM.GameMgr.Mode != GameMode.GameWorld ) return;
        UpdateAvailableResearchCount();
    }

    private void OnDiscoveryFound( GDDiscoveryItem discoveryItem){
        if ( MF.Core.GM.GameMgr.Mode != GameMode.GameWorld ) return;
        UpdateAvailableResearchCount();
    }

    /// <summary>
    /// Rebuilds the available list from every research item whose AvailableForResearch is true.
    /// Only the count is compared, so 3 available before and 4 after fires with 4. A swap of one
    /// item for another at the same count raises no event.
    /// </summary>
    private void UpdateAvailableResearchCount(){
        int oldCount = _availableToResearch.Count;
        _availableToResearch.Clear();
        
        if ( _allResearchItems == null ) _allResearchItems = MF.Core.GM.DB.FindAllOfType<GDResearch>();
        foreach( GDResearch research in _allResearchItems ){
            if ( research.AvailableForResearch ) _availableToResearch.Add( research );
        }
        if ( oldCount != _availableToResearch.Count ){
            if ( CBAvailableResearchCountChanged != null ) CBAvailableResearchCountChanged( _availableToResearch.Count );
        }
    }
    #endregion

    #region getset
    /// <summary>
    /// Completed items report 1 and untracked ones 0. Others report their points over the total;
    /// for example, 25 of 100 points gives 0.25.
    /// </summary>
    public float ResearchProgressPercent( GDResearch r ){
        if ( _completedResearch.Contains( r )){
            return 1.0f;
        }
        if ( !_researchProgress.ContainsKey( r )) return 0.0f;
        return _researchProgress[ r ] / r.ResearchPoints;
    }

    /// <summary>
    /// Same cases as the percentage, but in whole points. Progress is floored, so 24.9 points
    /// reports 24, and a completed item reports its full ResearchPoints.
    /// </summary>
    public int ResearchProgress( GDResearch r ){
        if ( _completedResearch.Contains( r )){
            return r.ResearchPoints;
        }
        if ( !_researchProgress.ContainsKey( r )) return 0;
        return Mathf.FloorToInt( _researchProgress[ r ]);
    }

    /// <summary>
    /// Matches the id against the Name of each completed research item.
    /// </summary>
    public bool IsResearchComplete( string researchID ){
        if ( String.IsNullOrEmpty( researchID )) return true;   // If it's not set, consider it complete.

        foreach ( GDResearch rec in _completedResearch ){
            if ( rec.Name == researchID ){
                return true;
            }
        }
        return false;
    }

    public bool IsResearchComplete( GDResearch r ){
        return _completedResearch.Contains( r );
    }

    public List<GDResearch> CompletedResearch{
        get{ return _completedResearch; }
    }

    public GDResearch ActiveResearch{
        get{ return _activeResearch; }
    }

    /// <summary>
    /// Looks the id up in the game data. An id that is not found leaves the active research
    /// unchanged and raises no event.
    /// </summary>
    public void SetActiveResearch( string researchID ){
        GDResearch researchData = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDResearch>( researchID, false );
        if ( researchData != null ){
            SetActiveResearch( researchData );
        }
    }

    public void SetActiveResearch( GDResearch research ){
        _activeResearch = research;
        if( OnActiveResearchChanged != null) OnActiveResearchChanged( _activeResearch );
    }
    #endregion

    #region IManager implementation
    /// <summary>
    /// Caches the research currency under the id "currency_research" each time game world mode is
    /// entered.
    /// </summary>
    public void OnGameModeChange( GameMode mode ){
        if ( mode == GameMode.GameWorld ){
            _researchCurrency = MF.Core.GM.WorldMgr.Currencies.GetCurrency( "currency_research" );
        }
    }

    /// <summary>
    /// Clears the research state and drops the performed and complete listeners. The active-change
    /// and available-count listeners stay subscribed.
    /// </summary>
    public void Reset(){
        _activeResearch = null;
        _researchProgress.Clear();
        _completedResearch.Clear();
        _availableToResearch.Clear();
        OnResearchPerformed = null;
        OnResearchComplete = null;
    }
    #endregion

    #region IManagerSaveLoad interface
    public string XmlId(){
        return "data_rec";
    }

    /// <summary>
    /// Writes one data_rec element with the active research name as an optional attribute. It
    /// contains one dr_progress child per tracked item, carrying its id and points, and one
    /// dr_complete child per completed item, holding the name as text.
    /// </summary>
    public void OnSaveGame( XmlWriter writer ){
        writer.WriteStartElement( "data_rec" );
        if ( _activeResearch != null ){
            writer.WriteAttributeString( "active", _activeResearch.Name );
        }

        foreach( KeyValuePair<GDResearch, float> entry in _researchProgress ){
            writer.WriteStartElement( "dr_progress" );
            writer.WriteAttributeString( "id", entry.Key.Name );
            writer.WriteAttributeString( "p", entry.Value.ToString());
            writer.WriteEndElement();
        }

        foreach( GDResearch research in _completedResearch ){
            writer.WriteElementString( "dr_complete", research.Name );
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// Expects the node that contains the data_rec element: the active attribute is read from its
    /// first child, while progress and completion entries are found as descendants. Ids missing
    /// from the game data are skipped; a missing active id is also logged. Progress is inserted
    /// with Dictionary.Add, which throws on a key already present, so each id must appear once and
    /// the map must start empty, as after Reset.
    /// </summary>
    public void OnLoadGame( XmlNode node ){
        if ( node == null ){
            Debug.LogError( this + " :: Error Loading Research. Root node is null!");
            return;
        }

        // Set active research:
        XmlAttribute activeResAttr = node.FirstChild.Attributes.GetNamedItem( "active" ) as XmlAttribute;
        if ( activeResAttr != null ){
            GDResearch researchData = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDResearch>( activeResAttr.Value, false );
            if ( researchData != null ){
                _activeResearch = researchData;
            } else {
                Debug.LogError( this + " :: Error Setting Active Research From Save Game. Missing: " + activeResAttr.Value );
            }
        }

        // Set current research progress:
        XmlNodeList prognodes = node.SelectNodes( "descendant::dr_progress");
        foreach( XmlNode pnode in prognodes ){
            string resID = pnode.Attributes.GetNamedItem("id").Value;
            float t = float.Parse( pnode.Attributes.GetNamedItem("p").Value );
            GDResearch researchData = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDResearch>( resID, false );
            if ( researchData != null ){
                _researchProgress.Add( researchData, t);
            }
        }

        // Set completed research:
        XmlNodeList completeNodes = node.SelectNodes( "descendant::dr_complete");
        foreach( XmlNode comp in completeNodes ){
            // The name is read from InnerXml, matching the text written by WriteElementString on
            // save.
            GDResearch researchData = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDResearch>( comp.InnerXml , false );
            if ( researchData != null ){
                _completedResearch.Add( researchData );
            }
        }
    }
    #endregion
}
