/*
 * Shows four fish of a chosen crop type swimming inside a box collider on the parent entity's
 * model, with fixed scale and no growth or crop states. Fish exist only while the crop id is set,
 * the spawn area has been found, and the parent is enabled and has its needed resources. Enabling,
 * disabling, entity messages, visuals updates and FishCropID changes all lead to SpawnFish or
 * RemoveFish, and SpawnFish removes the old fish before it spawns new ones. The crop id is written
 * to and read from save games.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class CFishTank : EntityComponent
{
    #region vars

    private List<EFishEntity> _spawnedFish;
    BoxCollider _spawnArea;
    /// <summary>
    /// Id of the GDCropFish to display; null or empty means no fish.
    /// </summary>
    private string _fishCropId;

    public CFishTank() : base()
    {
        _updateFrequency = Enums.CUpdateFrequency.Low;
    }

    #endregion

    /// <summary>
    /// Returns the base header id unchanged.
    /// </summary>
    public override string SectionUIHeaderStrID { get { return base.SectionUIHeaderStrID; } }
    public override string SectionUIClass { get { return "UISectionFishTank"; } }

   

    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();
        // Template objects get no fish list and never spawn fish.
        if (_parent == null || _parent.IsTemplateObject) return;
        _spawnedFish = new List<EFishEntity>();
    }

    public override void OnParentEntityCreated()
    {
        base.OnParentEntityCreated();
        ParentAsEntity.RegisterUpdateVisualsCallback(OnParentUpdateVisuals);
        ParentAsEntity.CBEnabled += OnParentEnabled;
        ParentAsEntity.CBDisabled += OnParentDisabled;
        // Each subscription here is reversed in OnRemovedFromEntity.
        ParentAsEntity.CBEntityMessageReceived += OnParentMessageRecieved;
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);
        // Only a GameEntity parent had callbacks registered, so other parents have nothing to
        // unhook.
        GameEntity parentAsEntity = OldParent as GameEntity;
        if (parentAsEntity != null)
        {
            parentAsEntity.UnregisterUpdateVisualsCallback(OnParentUpdateVisuals);
            parentAsEntity.CBEnabled -= OnParentEnabled;
            parentAsEntity.CBDisabled -= OnParentDisabled;
            parentAsEntity.CBEntityMessageReceived -= OnParentMessageRecieved;
        }
    }


    void OnParentMessageRecieved(GameEntity parent, Enums.EMessageType msg)
    {
        // Any message re-checks resources and enabled state, and each SpawnFish call replaces the
        // current fish with a fresh set.
        if(ParentAsEntity.HasNeededResources() && ParentAsEntity.Enabled)
        {
            SpawnFish();
        }
        else
        {
            RemoveFish();
        }
    }

    void OnParentDisabled(GameData parent)
    {
        RemoveFish();
    }

    void OnParentEnabled(GameData parent)
    {
        SpawnFish();
    }

    void OnParentUpdateVisuals(GameEntity parent)
    {
        // Blueprints skip the spawn-area lookup and get no fish.
        if (parent.IsBuildBlueprint) return;
        try
        {
            // If the child or its collider is missing, the exception is caught and _spawnArea
            // keeps its previous value.
            _spawnArea = parent.GameObjectComp.GameObject.transform.Find("FishSpawnArea").GetComponent<BoxCollider>();
        }
        catch
        {
            ExtString.LogError("{0} :: Unable To Find GameObject '{1}' with a box collider!", parent.Name, "FishSpawnArea");
        }

        SpawnFish();
    }


    #region Spawn Fish
    public string FishCropID
    {
        get { return _fishCropId; }
        set
        {
            // Setting the same id again does nothing; a new id respawns the fish at once.
            if (value != _fishCropId)
            {
                _fishCropId = value;
                SpawnFish();
            }
        }
    }
    private void SpawnFish()
    {
        RemoveFish();
        // Removal comes first, so clearing the id or losing resources leaves the tank empty.
        if (string.IsNullOrEmpty(_fishCropId)) return;

        if (_spawnArea == null || !ParentAsEntity.HasNeededResources() || !ParentAsEntity.Enabled) return;

        // An id that matches no GDCropFish logs an error and leaves the tank empty.
        GDCropFish crop = MF.Core.GM.DB.FindDataByType<GDCropFish>(_fishCropId);
        if (crop == null)
        {
            Debug.LogError(this + " :: Error Spawning Fish. No GDCropFish found by id: " + _fishCropId);
            return;
        }

        // A fixed four attempts; entities that are not fish are skipped.
        for (int i = 0; i < 4; i++)
        {
            EFishEntity fish = (EFishEntity)(Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(crop.EntityID) as EFishEntity);
            if (fish == null) continue;
            fish.UpdateVisuals();
            fish.GameObjectComp.transform.SetParent(_spawnArea.transform);
            fish.SetPosition(RandomFishPos());
            // Tank fish stay at half size because there is no growth to follow.
            fish.SetScale(Vector3.one * 0.5f);
            fish.GameObjectComp.SetTransform(fish.Transform);

            fish.TargetPosition = RandomFishPos();

            _spawnedFish.Add(fish);
            

        }
    }

    private void RemoveFish()
    {
        if (_spawnedFish.Count == 0) return;
        foreach (EFishEntity fish in _spawnedFish) { fish.Destroy(); }
        _spawnedFish.Clear();
    }

    #endregion

    #region Update Logic
     public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        if (ParentAsEntity.Destroyed || _spawnedFish.Count == 0) return;
        foreach (EFishEntity fish in _spawnedFish)
        {
            fish.GameObjectComp.SetTransform(fish.Transform);

            // A fish more than 0.1 from its target keeps that target about 70% of the time;
            // otherwise it gets a new speed in 0.1..0.2 and a new random target.
            if (Vector3.Distance(fish.GameObjectComp.transform.position, fish.TargetPosition) > 0.1f && UnityEngine.Random.value > 0.3f) continue;
            fish.MoveSpeed = UnityEngine.Random.Range(0.1f, 0.2f);
            fish.TargetPosition = RandomFishPos();
        }
    }

    private Vector3 RandomFishPos()
    {
        // Each axis gets a random offset between -size/2 and size/2 in collider-local space, which
        // is then turned into a world position.
        Vector3 randPos = new Vector3((UnityEngine.Random.value - 0.5f) * _spawnArea.size.x,
                                                              (UnityEngine.Random.value - 0.5f) * _spawnArea.size.y,
                                                              (UnityEngine.Random.value - 0.5f) * _spawnArea.size.z);
        return _spawnArea.transform.TransformPoint(randPos);
    }

    #endregion

    #region Save
    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
        WriteSaveStartElement(writer);
        // Only the crop id is persisted; the fish are rebuilt from it.
        writer.WriteElementString("fcropid", _fishCropId);
        writer.WriteEndElement();
    }

    public override void OnLoadGame(System.Xml.XmlNode node)
    {
        base.OnLoadGame(node);
        XmlElement xmlEle = node as XmlElement;
        // A missing element leaves no crop set. Loading writes the field directly and bypasses
        // FishCropID's setter, so fish appear on the next SpawnFish trigger.
        if (!XmlUtil.XmlNodeStringValue(xmlEle, "fcropid", out _fishCropId))
            _fishCropId = null;
    }
    #endregion
}
