/*
 * Tracks how much power an entity asks for and whether it counts as powered. When the parent
 * entity is created, the component gets or adds the consumption attribute and a cell highlighter.
 * When the entity is placed, it joins the network of each connector found for it, removes the
 * highlighter and forces the received power to zero. UpdateCurrentConsumption adds the base need
 * from XML to the amounts of attached requests and writes the result to the attribute. UpdateState
 * compares received or available power against those totals and sends GotPower or LostPower only
 * when the powered state flips.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Linq;
using UnityEngine.Events;
using System.Xml.Serialization;
using System.Linq;
using System.Xml;
using System.Diagnostics.Contracts;

public class CElectricConsumer : EntityComponent
{
    #region Private Members
    /// <summary>
    /// Starts true, so the first UpdateState that finds too little power sends LostPower and adds
    /// the no-power hover icon.
    /// </summary>
    private bool _powered = true;
    /// <summary>
    /// Base need read from XML consumption_amt; request amounts are added on top of it.
    /// </summary>
    private int _powerNeeded;
    private int _powerRecieved;
    /// <summary>
    /// Parent attribute holding the base need plus active requests; it stays null until
    /// OnParentEntityCreated.
    /// </summary>
    private GDAttribute _desiredPowerConsumption;
    /// <summary>
    /// Base need plus every request, active or not; UpdateState treats network available power at
    /// or above this as enough.
    /// </summary>
    private int _maxPowerConsumption;
    private PowerNetwork _network;
    private CCellHighlighter _highlighter;
    private Cell _currentCell;
    private List<PowerConsumptionRequest> _powerRequests;
    /// <summary>
    /// Game time in seconds before which unforced SetCurrentPowerLevel calls are ignored; set to
    /// one second after each accepted update.
    /// </summary>
    private float _nextPowerUpdateTime;
    #endregion
    #region Callbacks
    public Action<CElectricConsumer, int> CBPowerReceivedChanged;
    public Action<CElectricConsumer, int> CBPowerConsumptionChanged;
    public Action<CElectricConsumer, PowerNetwork> CBPowerNetworkChanged;
    #endregion

    #region Public Properties/Functions
    public override string SectionUIClass
    {
        get { return "UISectionElectricConsumer"; }
    }
    public override string SectionUIHeaderStrID
    {
        get { return "uisecheader.celectricconsumer"; }
    }
    public override string SectionGuideTopicID
    {
        get { return "guidetopic_power"; }
    }
    public Sprite SpriteIcon
    {
        get { return MF.Core.GM.UIMgr.GetSprite("GenUI", "IconPower"); }
    }
    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();
        ParentAsEntity.CBEntityPlaced += OnParentEntityPlaced;
        // UpdateCurrentConsumption sums requests added to this list later; AddConsumptionRequest
        // also creates the list if it is still null.
        _powerRequests = new List<PowerConsumptionRequest>();
    }
    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);
        GameEntity oldEnt = OldParent as GameEntity;
        if(oldEnt != null)
        {
            oldEnt.CBEntityPlaced -= OnParentEntityPlaced;
            oldEnt.Transform.CBPositionChanged -= OnPositionChanged;
        }
        // Destroy clears each request's callbacks, so the requests stop reaching this component.
        if(_powerRequests != null)
        {
            foreach(var pr in _powerRequests)
            {
                pr.Destroy();
            }
            _powerRequests.Clear();
        }
        // Leaves the network and drops the level-changed subscription, so the removed component
        // gets no more updates.
        if(_network != null)
        {
            _network.CBPowerLevelsChanged -= CBPowerNetworkLevelsChanged;
            _network.RemoveConsumer(this);
            _network = null;
        }
    }
    public override void OnParentEntityCreated()
    {
        base.OnParentEntityCreated();
        // Reuses an existing highlighter with this name before adding a new one.
        _highlighter = _parent.FindComponent<CCellHighlighter>("celectricconsumer_highlight");
        if(_highlighter == null) {
            _highlighter = _parent.AddComponent(new CCellHighlighter(), true) as CCellHighlighter;
        }
        _highlighter.SetGlobalScale(0.5f);
        _highlighter.SetPrefab(MF.Core.GM.DB.GetResource<GameObject>("Misc/GroundPowerHighlight"));
        ParentAsEntity.Transform.CBPositionChanged += OnPositionChanged;
        // The attribute must exist before UpdateCurrentConsumption, which writes to it only when
        // it is not null.
        _desiredPowerConsumption = Parent.AddOrGetAttribute("cresconsumer_power_consumption");
        UpdateCurrentConsumption();
    }
    private void OnParentEntityPlaced(GameEntity entity)
    {
        List<CElectricConnector> connectors = MF.Core.GM.PowerMgr.FindElectricConnectorsForEntity(entity);
        foreach (CElectricConnector con in connectors)
        {
            con.PowerNetwork.AddConsumer(this);
        }
        if(_highlighter != null)
        {
            _parent.RemoveComponent(_highlighter);
        }
        ParentAsEntity.Transform.CBPositionChanged -= OnPositionChanged;
        // Default to no power in case generators have power already
        SetCurrentPowerLevel(0, true);
    }
    private void OnPositionChanged(CTransform transform, Vector3 position)
    {
        // Caches the facility cell under the new position.
        Cell newCell = MF.Core.GM.WorldMgr.GetFacility().CellAt(position);
        if (newCell != _currentCell)
        {
            _currentCell = newCell;
        }
    }
    /// <summary>
    /// Clears earlier tiles, then highlights conduit cells on the footprint border and inside the
    /// footprint. Cells that are null or hold no power_conduit entity are skipped.
    /// </summary>
    private void UpdateHighlight()
    {
        _highlighter.ClearHighlightTiles();
        Dictionary<Cell, EFootprintCellType> entityCells = ParentAsEntity.CalcFootprintCells(ParentAsEntity.PrimaryCell);
        List <Cell> borderCells = ParentAsEntity.CalcBorderCells(entityCells);
        foreach (Cell cell in borderCells)
        {
            if(cell != null && cell.FindGameEntity("power_conduit") != null) {
                _highlighter.AddHighlightCell(cell, GColors.PowerConduitMax, GColors.PowerConduitMax);
            }
        }
        foreach (Cell cell in entityCells.Keys)
        {
            if (cell != null && cell.FindGameEntity("power_conduit") != null)
            {
                _highlighter.AddHighlightCell(cell, GColors.PowerConduitMax, GColors.PowerConduitMax);
            }
        }
    }
    /// <summary>
    /// Moves the level-changed subscription from the old network to the new one, re-evaluates the
    /// powered state and notifies listeners. Passing the current network does nothing; passing null
    /// detaches the consumer.
    /// </summary>
    public void SetPowerNetwork(PowerNetwork network)
    {
        if (network == _network)
        {
            return;
        }
        if(_network != null) {
            _network.CBPowerLevelsChanged -= CBPowerNetworkLevelsChanged;
        }
        _network = network;
        if (_network != null)
        {
            _network.CBPowerLevelsChanged += CBPowerNetworkLevelsChanged;
        }
        UpdateState();
        if (CBPowerNetworkChanged != null)
        {
            CBPowerNetworkChanged(this, _network);
        }
    }

    private void CBPowerNetworkLevelsChanged(PowerNetwork network)
    {
        UpdateState();
    }
    public PowerNetwork Network
    {
        get { return _network; }
    }
    public int DesiredConsumptionAmount
    {
        // Reports zero whenever ConsumingPower is false, for example while the entity is disabled,
        // unbuilt or marked for deconstruction.
        get { return ConsumingPower ? (int)_desiredPowerConsumption.Current : 0;  }
    }
    public int MaxConsumptionAmount
    {
        get { return _maxPowerConsumption; }
    }
    public int AvailablePowerLevel
    {
        get{
            return _network == null ? 0 : _network.AvailablePower;
        }
    }
    /// <summary>
    /// Stores the power handed out by the network. Unforced calls are dropped if the value is
    /// unchanged or if less than one second has passed since the last accepted update; forceUpdate
    /// bypasses both checks. Example: after an update accepted at 10.0 s, a new value at 10.5 s is
    /// ignored, while one at 11.0 s is applied.
    /// </summary>
    public void SetCurrentPowerLevel(int power, bool forceUpdate = false)
    {
        if (power == _powerRecieved && !forceUpdate)
        {
            return;
        }
        if (!forceUpdate && MF.Core.GM.TimeMgr.TotalTimeSeconds < _nextPowerUpdateTime)
        {
            return;
        }
        _powerRecieved = power;
        UpdateCurrentConsumption();
        UpdateState();
        _nextPowerUpdateTime = MF.Core.GM.TimeMgr.TotalTimeSeconds + 1f;
        if(CBPowerReceivedChanged != null)
        {
            CBPowerReceivedChanged(this, _powerRecieved);
        }
    }
    private void UpdateState()
    {
        // Powered when a nonzero received amount covers the desired total, or when the network's
        // available power covers the maximum including inactive requests. Example: with desired
        // 30, max 50 and received 0, available 40 means unpowered and available 50 means powered.
        if ((_powerRecieved != 0 && _powerRecieved >= (int)_desiredPowerConsumption.Current) ||
            AvailablePowerLevel >= _maxPowerConsumption)
        {
            if (!_powered)
            {
                ParentAsEntity.ReceiveMessage(Enums.EMessageType.GotPower);
                MF.Core.GM.UIMgr.RemoveEntityHoverIcon(ParentAsEntity, "ui_ehi_nopower");
                _powered = true;
            }
        }
        else
        {
            if (_powered)
            {
                ParentAsEntity.ReceiveMessage(Enums.EMessageType.LostPower);
                MF.Core.GM.UIMgr.AddEntityHoverIcon(ParentAsEntity, "ui_ehi_nopower");
                _powered = false;
            }
        }
    }

    /// <summary>
    /// Null requests are ignored. Subscribing to the request's active and amount changes makes
    /// either change recompute the totals.
    /// </summary>
    public void AddConsumptionRequest(PowerConsumptionRequest request)
    {
        if(request == null) {
            return;
        }
        if(_powerRequests == null) {
            _powerRequests = new List<PowerConsumptionRequest>();
        }
        _powerRequests.Add(request);
        request.CBActiveChanged += OnPowerRequestDataChanged;
        request.CBAmountChanged += OnPowerRequestDataChanged;
        UpdateCurrentConsumption();
    }

    private void OnPowerRequestDataChanged(PowerConsumptionRequest request)
    {
        UpdateCurrentConsumption();
    }

    /// <summary>
    /// Destroy runs only for a request that was in the list; the totals are recomputed either way.
    /// </summary>
    public void RemoveConsumptionRequest(PowerConsumptionRequest request)
    {
        if (_powerRequests.Remove(request))
        {
            request.Destroy();
        }
        UpdateCurrentConsumption();
    }
    /// <summary>
    /// The desired total counts only active requests, while the maximum counts all of them.
    /// Example: base 10 with requests of 5 (active) and 20 (inactive) gives desired 15 and max 35.
    /// The attribute's current and max values are rewritten, and listeners told, only when the
    /// desired total changes.
    /// </summary>
    private void UpdateCurrentConsumption()
    {
        int newTotal = 0;
        if (_powerRequests != null)
        {
            newTotal = _powerNeeded + _powerRequests.Where(p => p.Active).Select(p => p.RequestAmount).Sum();
            _maxPowerConsumption = _powerNeeded + _powerRequests.Select(p => p.RequestAmount).Sum();
        }
        else
        {
            newTotal = _powerNeeded;
            _maxPowerConsumption = _powerNeeded;
        }
        if (_desiredPowerConsumption != null && newTotal != (int)_desiredPowerConsumption.Current)
        {
            _desiredPowerConsumption.SetCurrentValue(newTotal);
            _desiredPowerConsumption.SetMaxValue(newTotal);
            if (CBPowerConsumptionChanged != null)
            {
                CBPowerConsumptionChanged(this, (int)_desiredPowerConsumption.Current);
            }
        }
    }

#endregion
    #region Protected Properties/Functions
    #endregion
    #region Private Properties/Functions
    #endregion
    #region Overrides
    /// <summary>
    /// False without a network or parent entity, and while the entity is disabled, not built, below
    /// its durability disable threshold or selected for deconstruction.
    /// </summary>
    public bool ConsumingPower
    {
        get {
            if (_network == null)
            {
                return false;
            }
            GameEntity entity = ParentAsEntity;
            if (entity == null)
            {
                return false;
            }
            if (!entity.Enabled)
            {
                return false;
            }
            if (!GenUtil.IsEntityBuilt(entity))
            {
                return false;
            }
            EStructure structure = entity as EStructure;
            if (structure != null && structure.DurabilityBelowDisableThreshold())
            {
                return false;
            }
            if (MF.Core.GM.SelectionMgr.IsEntitySelectedFor(entity, SelectionManager.EMultiSelectType.Deconstruction))
            {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Mirrors the test in UpdateState without changing state or sending messages; it reads the
    /// attribute directly, so OnParentEntityCreated must have run first.
    /// </summary>
    public bool HasNeededPower
    {
        get
        {
            if (_powerRecieved > 0 && _powerRecieved >= (int)_desiredPowerConsumption.Current)
            {
                return true;
            }
            if (AvailablePowerLevel < _maxPowerConsumption)
            {
                return false;
            }
            return true;
        }
    }
    public override bool SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
        {
            return false;
        }
        // A missing consumption_amt gives a base need of zero and leaves the maximum unchanged.
        if (!XmlUtil.XmlNodeIntValue(element, "consumption_amt", out _powerNeeded))
        {
            _powerNeeded = 0;
        }
        else
        {
            _maxPowerConsumption = _powerNeeded;
        }
        return true;
    }
    #endregion
}
