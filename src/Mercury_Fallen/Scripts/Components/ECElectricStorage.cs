/*
 * Holds an integer amount of power for its parent entity, capped by a max-storage attribute, and
 * shows the fill level on the parent's progress-meter materials. When attached, it hooks the
 * parent's placed and update-visuals callbacks. On placement it registers itself as storage with
 * the power network of each connector found for the entity, and it subscribes to material property
 * changes. StorePower and ConsumePower change the amount, push the new fill fraction into renderer
 * property blocks and raise CBCurrentStorageAmountChanged. The default capacity comes from the
 * max_storage XML tag, and the stored amount is saved and loaded under store_amount.
 */
using MF.Core;
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/* 
    Possible entity component that allow this entity 
    to store a specific amount of power. Typically used for FEs but 
    could theoretically be used to support using batteries/storage for ships or other things
*/
public class CElectricStorage : EntityComponent
{
    /// <summary>
    /// Created in OnParentEntityCreated. Until then MaxStorageAmount falls back to
    /// _maxStoreDefault.
    /// </summary>
    GDAttribute         _maxStorage;
    /// <summary>
    /// Read from the max_storage tag in SetFromXml. It is set to 0 when the tag can't be read,
    /// which gives a capacity of 0.
    /// </summary>
    int                 _maxStoreDefault;
    int                 _currStorageAmount;
    PowerNetwork        _network;
    /// <summary>
    /// Rebuilt on every visuals update from each parent material that exposes a _Progress property.
    /// </summary>
    Material            [] _meterMaterials;
    /// <summary>
    /// Reused scratch block. UpdateProgressMaterial first reads the renderer's current block into
    /// it, then writes _Progress, so the renderer's other block properties are carried over.
    /// </summary>
    MaterialPropertyBlock progressMatBlock = new MaterialPropertyBlock();
    const string        ProgressMeterShaderName = "Mercury Fallen/ProgressMeter";

    /// <summary>
    /// Raised after each successful store or consume. The float passed is the new raw amount
    /// widened from int, not a percentage.
    /// </summary>
    public             Action<CElectricStorage, float> CBCurrentStorageAmountChanged;

    const string        SL_STORE_AMOUNT = "store_amount";

    public  override string     SectionUIClass => "UISectionElectricStorage";
    public  override string     SectionUIHeaderStrID => "uisecheader.powerstorage";
    public  override string     SectionGuideTopicID => "guidetopic_power";


    public CElectricStorage()
    {
    }


    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();

        // Network wiring waits for placement because the connectors are looked up from the placed
        // entity.
        ParentAsEntity.CBEntityPlaced += OnParentEntityPlaced;
        ParentAsEntity.RegisterUpdateVisualsCallback(OnParentUpdateVisuals);
    }

    /// <summary>
    /// Writes _Progress straight onto the materials, so a rebuilt visual starts with the current
    /// fill instead of a stale value.
    /// </summary>
    void OnParentUpdateVisuals(GameEntity parent)
    {
        //// Find any storage materials
        var meterMaterials = new List<Material>();
        foreach (var renderKeyPair in parent.GameObjectComp.Materials)
        {
            foreach (var mat in renderKeyPair.Value)
            {
                if (mat.HasProperty("_Progress"))
                {
                    meterMaterials.Add(mat);
                    mat.SetFloat("_Progress", CurrentStoreAmountPercent);
                    
                }
            }
        }

        _meterMaterials = meterMaterials.ToArray();
    }

    /// <summary>
    /// Undoes the two hooks made in OnAddedToEntity and detaches from whatever network was last
    /// assigned.
    /// </summary>
    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);

        GameEntity oldparent = OldParent as GameEntity;

        if (oldparent != null)
        {
            oldparent.CBEntityPlaced -= OnParentEntityPlaced;
            oldparent.UnregisterUpdateVisualsCallback(OnParentUpdateVisuals);
        }

        if (_network != null)
            _network.RemoveStorage(this);
    }

    public override void OnParentEntityCreated()
    {
        base.OnParentEntityCreated();

        // Both current and max are set to _maxStoreDefault. From here on, MaxStorageAmount reads
        // the attribute's current value instead of the default.
        _maxStorage = Parent.AddOrGetAttribute("cresgen_power_max_store");
        _maxStorage.SetCurrentValue(_maxStoreDefault, null);
        _maxStorage.SetMaxValue(_maxStoreDefault);

    }

    void OnParentEntityPlaced(GameEntity entity)
    {
        // Searching for Network
        var connectors = GM.PowerMgr.FindElectricConnectorsForEntity(entity);

        // Wire into any Network
        foreach (CElectricConnector cv in connectors)
        {
            // An entity touching several connectors is added to each of their networks in turn.
            cv.PowerNetwork.AddStorage(this);
        }

        // Re-applies the fill fraction whenever the game object reports a changed property block
        // for a renderer.
        entity.GameObjectComp.CBMaterialPropertiesChanged += OnMaterialPropertiesChanged;
    }

    public void         SetPowerNetwork(PowerNetwork network)
    {
        // Passing the network already held is a no-op; otherwise only the reference is replaced.
        if (network == _network)
            return;

        _network = network;
    }

    public PowerNetwork             Network => _network;
    public int                      MaxStorageAmount => _maxStorage == null ? _maxStoreDefault : (int)_maxStorage.Current;
    public bool                     AtMaxCapacity => _currStorageAmount >= MaxStorageAmount;
    public int                      CurrentStoreAmount => _currStorageAmount;
    /// <summary>
    /// Example: 250 stored with a capacity of 1000 gives 0.25. An empty store returns 0 before any
    /// division, even when capacity is 0.
    /// </summary>
    public float                    CurrentStoreAmountPercent => _currStorageAmount == 0 ? 0f : (float)_currStorageAmount / (float)MaxStorageAmount;
    public bool                     CanStorePower
    {
        get
        {
            // Storing needs free room, an enabled parent and a fully built entity. Consuming only
            // needs a non-zero amount and an enabled parent.
            if (AtMaxCapacity || !Parent.Enabled || !GenUtil.IsEntityBuilt(ParentAsEntity))
                return false;

            return true;
        }
    }

    public bool                     CanConsumePower
    {
        get
        {
            if (_currStorageAmount == 0 || !Parent.Enabled)
                return false;

            return true;
        }
    }

    /// <summary>
    /// Returns how much was actually accepted. Example: capacity 1000, holding 900, offered 250
    /// gives spaceLeft 100, so 100 is stored and 100 is returned. When CanStorePower is false it
    /// returns 0 and raises nothing.
    /// </summary>
    public int              StorePower(int amount)
    {
        if (!CanStorePower)
            return 0;

        int spaceLeft = MaxStorageAmount - _currStorageAmount;
        int amountStored = amount;
       
        if (amount > spaceLeft)
        {
            _currStorageAmount += spaceLeft;
            amountStored = spaceLeft;
        }
        else
        {
            _currStorageAmount += amount;
            // The clamp keeps the amount within 0 to MaxStorageAmount for whatever amount fits.
            _currStorageAmount = Mathf.Clamp(_currStorageAmount, 0, MaxStorageAmount);            
        }

        UpdateProgressMaterial();

        if (CBCurrentStorageAmountChanged != null)
            CBCurrentStorageAmountChanged(this, _currStorageAmount);

        return amountStored;
    }

    public bool             ConsumePower(int amount)
    {
        // All or nothing: asking for 300 with 200 stored returns false and leaves the amount
        // unchanged.
        if (amount > _currStorageAmount || !CanConsumePower)
            return false;
        
        _currStorageAmount -= amount;
        UpdateProgressMaterial();

        if (CBCurrentStorageAmountChanged != null)
            CBCurrentStorageAmountChanged(this, _currStorageAmount);

        return true;
    }

    /// <summary>
    /// Only renderers with a material using the progress meter shader are touched. A renderer with
    /// several such materials is updated once per matching material.
    /// </summary>
    void                    UpdateProgressMaterial()
    {
        foreach (var renderKeyPair in ParentAsEntity.GameObjectComp.Materials)
        {
            foreach (var mat in renderKeyPair.Value)
            {
                if (mat.shader.name == ProgressMeterShaderName)
                {
                    renderKeyPair.Key.GetPropertyBlock(progressMatBlock);
                    UpdateMaterialBlock(renderKeyPair.Key, progressMatBlock);
                }
            }
        }
    }

    void                    OnMaterialPropertiesChanged(Renderer renderer, MaterialPropertyBlock materialBlock)
    {
        UpdateMaterialBlock(renderer, materialBlock);
    }

    void                    UpdateMaterialBlock(Renderer renderer, MaterialPropertyBlock materialBlock)
    {
        materialBlock.SetFloat("_Progress", CurrentStoreAmountPercent);
        renderer.SetPropertyBlock(materialBlock);
    }

    public override bool            SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
            return false;

        // A missing tag only logs an error. The method still returns true, so the component loads
        // with zero capacity.
        if (!XmlUtil.XmlNodeIntValue(element, "max_storage", out _maxStoreDefault))
        {
            Debug.LogError(this + " :: Error Loading max_storage tag value!");
            _maxStoreDefault = 0;
        }

        return true;
    }

    #region GameData Save / Load


    public override void                OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);

        WriteSaveStartElement(writer);

        // Only the current amount is written; capacity is rebuilt from definition data.
        writer.WriteElementString(SL_STORE_AMOUNT, _currStorageAmount.ToString());

        writer.WriteEndElement();

    }

    public override void                OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);

        XmlElement element = node as XmlElement;

        // A missing or unreadable value loads as an empty store.
        if (!XmlUtil.XmlNodeIntValue(element, SL_STORE_AMOUNT, out _currStorageAmount))
            _currStorageAmount = 0;
    }
	#endregion
}
