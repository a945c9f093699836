using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Grows one crop (a GDCrop instance) on its parent: the player selects a crop, a colonist plants it, it grows
/// while the parent operates, a colonist harvests it and it waits to be planted again. CPlantGrower, CFishGrower
/// and CAlgaeGrower require it and show its crop.
/// Data: &lt;comp class="CCropGrower"&gt;&lt;allowed_crops&gt;GDCropPlant&lt;/allowed_crops&gt;&lt;anim_plant&gt;..&lt;/anim_plant&gt;
/// &lt;anim_harvest&gt;..&lt;/anim_harvest&gt;&lt;num_seeds&gt;1&lt;/num_seeds&gt;&lt;output_mult&gt;1&lt;/output_mult&gt;
/// &lt;disease_resist&gt;false&lt;/disease_resist&gt;&lt;drop_on_ground&gt;false&lt;/drop_on_ground&gt;&lt;interact_spot&gt;..&lt;/interact_spot&gt;&lt;/comp&gt;
/// (allowed_crops: GDCrop class names separated by '/'; interact_spot: the unique name of the CInteractSpot to work at).
/// </summary>
public class CCropGrower : EntityComponent
{
    private const string DEFAULT_ANIMATION = "HarvestCropField";
    private const string SL_CROP_ELEMENT = "ccrop";
    private const string SL_CROP_ID = "id";

    private string[] _allowedCropTypes;
    private string _animPlant;
    private string _animHarvest;
    private int _numSeedsToPlant;
    private float _outputMultiplier;
    private bool _diseaseResist;
    private bool _dropHarvestOnGround;
    private string _interactSpotName;

    private GDCrop _currentCrop;
    private float _lastGrowthPercent;

    public Action<CCropGrower> CBCropPlanted;
    public Action<CCropGrower> CBCropHarvested;
    public Action<CCropGrower, float> CBGrowthPercentChange;

    public CCropGrower() : base()
    {
        _updateFrequency = Enums.CUpdateFrequency.Low;
        _allowedCropTypes = null;
        _animPlant = DEFAULT_ANIMATION;
        _animHarvest = DEFAULT_ANIMATION;
        _numSeedsToPlant = 1;
        _outputMultiplier = 1f;
        _diseaseResist = false;
        _dropHarvestOnGround = false;
        _interactSpotName = null;
        _currentCrop = null;
    }

    public override void OnInstanceCreated()
    {
        _currentCrop = null;
        _lastGrowthPercent = 0f;
        CBCropPlanted = null;
        CBCropHarvested = null;
        CBGrowthPercentChange = null;
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);

        if (_currentCrop != null)
        {
            _currentCrop.Destroy();
            _currentCrop = null;
        }

        CBCropPlanted = null;
        CBCropHarvested = null;
        CBGrowthPercentChange = null;
    }

    #region Accessors

    public GDCrop CurrentCrop
    {
        get { return _currentCrop; }
    }

    public float GrowProgressPercent
    {
        get { return _currentCrop == null ? 0f : Mathf.Clamp01(_currentCrop.GrowthPercent); }
    }

    public string AnimPlant
    {
        get { return _animPlant; }
    }

    public string AnimHarvest
    {
        get { return _animHarvest; }
    }

    public bool DiseaseResist
    {
        get { return _diseaseResist; }
    }

    public bool DropHarvestOnGround
    {
        get { return _dropHarvestOnGround; }
        set { _dropHarvestOnGround = value; }
    }

    public int NumSeedsToPlant()
    {
        return _numSeedsToPlant;
    }

    /// <summary>
    /// Whether this grower can grow the crop (its class is one of allowed_crops, or no list is given).
    /// </summary>
    public bool CropAllowed(GDCrop crop)
    {
        if (crop == null)
        {
            return false;
        }

        if (_allowedCropTypes == null || _allowedCropTypes.Length == 0)
        {
            return true;
        }

        return CropTypeIn(crop, _allowedCropTypes);
    }

    private static bool CropTypeIn(GDCrop crop, string[] cropTypes)
    {
        Type cropClass = crop.GetType();
        foreach (string typeName in cropTypes)
        {
            Type allowed = Type.GetType(typeName);
            if (allowed != null && allowed.IsAssignableFrom(cropClass))
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Work position

    /// <summary>
    /// The interact spot a colonist works at (the one named interact_spot, else the first free one), or null.
    /// </summary>
    public CInteractSpot InteractSpot()
    {
        if (ParentAsEntity == null)
        {
            return null;
        }

        List<CInteractSpot> spots = ParentAsEntity.GetInteractSpots();
        if (spots == null || spots.Count == 0)
        {
            return null;
        }

        if (!string.IsNullOrEmpty(_interactSpotName))
        {
            foreach (CInteractSpot spot in spots)
            {
                if (spot.UniqueName == _interactSpotName)
                {
                    return spot;
                }
            }
        }

        foreach (CInteractSpot spot in spots)
        {
            if (!spot.Reserved)
            {
                return spot;
            }
        }
        return spots[0];
    }

    /// <summary>
    /// Where a colonist stands to plant and harvest: the interact spot, else a walkable cell beside the parent.
    /// </summary>
    public Vector3 WorkPosition()
    {
        CInteractSpot spot = InteractSpot();
        if (spot != null)
        {
            return spot.PointPosition;
        }

        GameEntity entity = ParentAsEntity;
        if (entity != null && entity.BorderCells != null)
        {
            foreach (Cell c in entity.BorderCells)
            {
                if (c != null && c.IsWalkable())
                {
                    return c.WorldPosition;
                }
            }
        }

        return ExtVector3.InvalidGridPos();
    }

    #endregion

    #region Crop selection

    /// <summary>
    /// Selects the crop to grow here (null clears it). It waits to be planted.
    /// </summary>
    public void SetSelectedCrop(string cropID)
    {
        if (string.IsNullOrEmpty(cropID))
        {
            ClearSelectedCrop();
            return;
        }

        if (_currentCrop != null && _currentCrop.Name == cropID)
        {
            return;
        }

        GDCrop cropData = MF.Core.GM.DB.FindDataByType<GDCrop>(cropID);
        if (cropData == null || !CropAllowed(cropData))
        {
            Debug.LogError(this + " :: Crop '" + cropID + "' can not be grown by '" + (_parent == null ? string.Empty : _parent.Name) + "'");
            return;
        }

        ClearSelectedCrop();

        GDCrop crop = MF.Core.GM.DB.GetInstanceOf(cropID, -1, false) as GDCrop;
        if (crop == null)
        {
            return;
        }

        crop.CropGrower = this;
        _currentCrop = crop;
        _lastGrowthPercent = GrowProgressPercent;
    }

    /// <summary>
    /// Selects the allowed crop grown from the given seed item.
    /// </summary>
    public void SetSelectedCropFromSeed(string seedItemID)
    {
        List<GameData> crops = MF.Core.GM.DB.GetAllOfType(typeof(GDCrop));
        if (crops == null)
        {
            return;
        }

        foreach (GameData gd in crops)
        {
            GDCrop crop = gd as GDCrop;
            if (crop != null && crop.SeedItemID == seedItemID && CropAllowed(crop))
            {
                SetSelectedCrop(crop.Name);
                return;
            }
        }

        Debug.LogError(this + " :: No crop grown from seed '" + seedItemID + "' allowed here");
    }

    /// <summary>
    /// Removes the current crop, planted or not (nothing is harvested).
    /// </summary>
    public void ClearSelectedCrop()
    {
        if (_currentCrop == null)
        {
            return;
        }

        GDCrop crop = _currentCrop;
        _currentCrop = null;
        _lastGrowthPercent = 0f;
        crop.Destroy();

        if (CBCropHarvested != null)
        {
            CBCropHarvested(this);
        }
    }

    #endregion

    #region Planting, growing, harvesting

    /// <summary>
    /// Whether a colonist may plant now: a crop is selected and not planted, its type is one the action handles,
    /// the parent is built and operating, seeds exist and the work position can be reached.
    /// </summary>
    public bool ReadyForPlanting(CGOAPAgent agent, string[] allowedCropTypes)
    {
        if (_currentCrop == null || _currentCrop.Active)
        {
            return false;
        }

        GameEntity entity = ParentAsEntity;
        if (entity == null || !GenUtil.IsEntityBuilt(entity) || !GenUtil.IsEntityOperational(entity))
        {
            return false;
        }

        if (allowedCropTypes != null && allowedCropTypes.Length > 0 && !CropTypeIn(_currentCrop, allowedCropTypes))
        {
            return false;
        }

        // seeds in storage or on the floor, or carried by the colonist who plants (carried items are not counted in the world)
        if (!string.IsNullOrEmpty(_currentCrop.SeedItemID) && !MF.Core.GM.InventoryMgr.ItemExistsInWorld(_currentCrop.SeedItemID)
            && (agent == null || !agent.Inventory.ItemInventory.HasItem(_currentCrop.SeedItemID)))
        {
            return false;
        }

        if (agent != null && !CNavAgent.IsPathPossible(agent.WorldPosition, WorkPosition(), 0))
        {
            return false;
        }

        return true;
    }

    public void PlantCurrentCrop(CGOAPAgent agent)
    {
        if (_currentCrop == null || _currentCrop.Active)
        {
            return;
        }

        _currentCrop.Plant();
        _lastGrowthPercent = GrowProgressPercent;

        if (CBCropPlanted != null)
        {
            CBCropPlanted(this);
        }
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        if (_currentCrop == null || !_currentCrop.Active)
        {
            return;
        }

        if (ParentAsEntity != null && !GenUtil.IsEntityOperational(ParentAsEntity))
        {
            return;     // no growth without power, maintenance...
        }

        _currentCrop.Update(deltaTime);
        NotifyGrowth();
    }

    private void NotifyGrowth()
    {
        float percent = GrowProgressPercent;
        if (percent == _lastGrowthPercent)
        {
            return;
        }

        _lastGrowthPercent = percent;
        if (CBGrowthPercentChange != null)
        {
            CBGrowthPercentChange(this, percent);
        }
    }

    /// <summary>
    /// Grows the current crop to full at once.
    /// </summary>
    public void CompleteGrowProgress()
    {
        if (_currentCrop == null)
        {
            return;
        }

        GDAttribute growth = _currentCrop.GrowthAttribute;
        growth.SetCurrentValue(growth.Max);
        _currentCrop.Update(0f);
        NotifyGrowth();
    }

    public bool ReadyForHarvest()
    {
        return _currentCrop != null && _currentCrop.Active && _currentCrop.ReadyForHarvest();
    }

    /// <summary>
    /// The items the harvester gets from the current crop.
    /// </summary>
    public Inventory HarvestOutput(EColonist harvestBy, bool failure)
    {
        if (_currentCrop == null)
        {
            return new Inventory();
        }

        return _currentCrop.HarvestOutput(harvestBy, _outputMultiplier, failure);
    }

    /// <summary>
    /// Harvests the current crop: it starts over, waiting to be planted again.
    /// </summary>
    public void DoHarvest()
    {
        if (_currentCrop == null)
        {
            return;
        }

        _currentCrop.Harvest();
        _lastGrowthPercent = GrowProgressPercent;

        if (CBCropHarvested != null)
        {
            CBCropHarvested(this);
        }
    }

    #endregion

    #region Xml

    public override bool SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
        {
            return false;
        }

        string value;
        if (XmlUtil.XmlNodeStringValue(element, "allowed_crops", out value) && !string.IsNullOrEmpty(value))
        {
            _allowedCropTypes = ExtString.CleanXmlStr(value).Split('/');
        }

        if (!XmlUtil.XmlNodeStringValue(element, "anim_plant", out _animPlant) || string.IsNullOrEmpty(_animPlant))
        {
            _animPlant = DEFAULT_ANIMATION;
        }

        if (!XmlUtil.XmlNodeStringValue(element, "anim_harvest", out _animHarvest) || string.IsNullOrEmpty(_animHarvest))
        {
            _animHarvest = DEFAULT_ANIMATION;
        }

        if (!XmlUtil.XmlNodeIntValue(element, "num_seeds", out _numSeedsToPlant))
        {
            _numSeedsToPlant = 1;
        }

        if (!XmlUtil.XmlNodeFloatValue(element, "output_mult", out _outputMultiplier))
        {
            _outputMultiplier = 1f;
        }

        if (!XmlUtil.XmlNodeBoolValue(element, "disease_resist", out _diseaseResist))
        {
            _diseaseResist = false;
        }

        if (!XmlUtil.XmlNodeBoolValue(element, "drop_on_ground", out _dropHarvestOnGround))
        {
            _dropHarvestOnGround = false;
        }

        if (!XmlUtil.XmlNodeStringValue(element, "interact_spot", out _interactSpotName))
        {
            _interactSpotName = null;
        }

        return true;
    }

    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
        WriteSaveStartElement(writer);

        writer.WriteElementString("drop_on_ground", _dropHarvestOnGround.ToString());

        if (_currentCrop != null)
        {
            writer.WriteStartElement(SL_CROP_ELEMENT);
            writer.WriteAttributeString(SL_CROP_ID, _currentCrop.Name);
            _currentCrop.OnSaveGame(writer);
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);
        XmlElement element = node as XmlElement;

        bool dropOnGround;
        if (XmlUtil.XmlNodeBoolValue(element, "drop_on_ground", out dropOnGround))
        {
            _dropHarvestOnGround = dropOnGround;
        }

        XmlElement cropNode = element.SelectSingleNode(SL_CROP_ELEMENT) as XmlElement;
        if (cropNode == null || !cropNode.HasAttribute(SL_CROP_ID))
        {
            return;
        }

        SetSelectedCrop(cropNode.GetAttribute(SL_CROP_ID));
        if (_currentCrop == null)
        {
            return;
        }

        _currentCrop.OnLoadGame(cropNode);
        _lastGrowthPercent = GrowProgressPercent;

        if (_currentCrop.Active && CBCropPlanted != null)
        {
            CBCropPlanted(this);
        }
    }

    #endregion
}
