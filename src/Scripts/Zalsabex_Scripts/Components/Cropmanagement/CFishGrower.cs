/*
 * Spawns fish entities inside a box collider on the parent entity's model while a fish crop is
 * planted on the sibling CCropGrower, and moves them around. Planting, and each visuals update on
 * a built parent, removes and respawns the fish. Harvesting unhooks the crop's food callbacks and
 * destroys the fish. Each update rescales the fish by grow progress and gives them new random
 * targets, moving slower when the crop state is hungry and stopping them when it is dead. Food
 * being depleted or applied adds or removes a hover icon on the parent.
 */
using System.Collections.Generic;
using UnityEngine;

[RequiredEntityComponent(typeof(CCropGrower))]
class CFishGrower : EntityComponent
{
    #region Data
    private GDCropFish _currentCrop;    // current crop planted on us!
    private CCropGrower _grower;        // reference to the grower component of the crop manager
    /// <summary>
    /// Filled by SpawnFish and emptied by RemoveFish, which destroys every fish before clearing the
    /// list.
    /// </summary>
    private List<EFishEntity> _spawnedFish;
    /// <summary>
    /// Looked up again before each spawn; when the lookup throws, the field keeps its previous
    /// value, and while it is null SpawnFish spawns nothing.
    /// </summary>
    private BoxCollider _spawnArea;
    private int _numFishToSpawn;

    #endregion

    public CFishGrower() : base()
    {
        _updateFrequency = Enums.CUpdateFrequency.Low;
        // Number of spawn attempts per SpawnFish call; fewer fish result when the instantiated
        // entity is not an EFishEntity.
        _numFishToSpawn = 8;
    }


    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();
        // Template objects get no fish list, since they never spawn fish.
        if (_parent == null || _parent.IsTemplateObject) return;
        _spawnedFish = new List<EFishEntity>();
    }

    public override void OnParentEntityCreated()
    {
        base.OnParentEntityCreated();
        _grower = _parent.FindComponent<CCropGrower>();
        // Planting and harvesting on the grower drive the fish lifecycle from here on.
        _grower.CBCropPlanted += OnGrowerPlanted;
        _grower.CBCropHarvested += OnGrowerHarvested;
        ParentAsEntity.RegisterUpdateVisualsCallback(OnParentUpdateVisuals);

    }

    void OnParentUpdateVisuals(GameEntity parent)
    {
        // A visuals rebuild on a built parent re-runs the planted path, so the fish are recreated
        // under the current spawn-area transform.
        if (!GenUtil.IsEntityBuilt(parent)) return;
        OnGrowerPlanted(_grower);
    }

    void GetSpawnArea()
    {
        try
        {
            _spawnArea = ParentAsEntity.GameObjectComp.GameObject.transform.Find("FishSpawnArea").GetComponent<BoxCollider>();
        }
        catch
        {
            ExtString.LogError("{0} :: Unable To Find GameObject '{1}' with a box collider!", ParentAsEntity.Name, "FishSpawnArea");
        }
    }

    public override string SectionUIClass { get { return "UISectionCropFish"; } }
    public override string SectionUIHeaderStrID { get { return "uisecheader.cropfish"; } }

    #region Grower Helper

    void OnGrowerPlanted(CCropGrower grower)
    {
        // The cast yields null for crops that are not fish crops; SpawnFish then removes the old
        // fish and returns without spawning.
        _currentCrop = _grower.CurrentCrop as GDCropFish;

        if (_currentCrop != null)
        {
            _currentCrop.CBFoodItemApplied += OnFoodItemAdded;
            _currentCrop.CBFoodItemDepleted += OnFoodItemDepleted;
        }

        SpawnFish();
    }

    void OnGrowerHarvested(CCropGrower obj)
    {
        if (_currentCrop != null)
        {
            _currentCrop.CBFoodItemApplied -= OnFoodItemAdded;
            _currentCrop.CBFoodItemDepleted -= OnFoodItemDepleted;
            _currentCrop = null;
        }

        RemoveFish();
    }

    #endregion

    private void SpawnFish()
    {
        // Clearing first means a repeated call replaces the fish rather than adding a second set.
        RemoveFish();

        GetSpawnArea();
        if (_spawnArea == null || _currentCrop == null) return;

        for (int i = 0; i < _numFishToSpawn; i++)
        {
            // Instantiates the entity type named by the crop's EntityID; results that are not fish
            // are skipped.
            EFishEntity fish = (EFishEntity)(Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(_currentCrop.EntityID) as EFishEntity);
            if (fish == null) continue;
            fish.UpdateVisuals();
            // Parenting to the spawn area keeps the fish with the collider's transform.
            fish.GameObjectComp.transform.SetParent(_spawnArea.transform);
            fish.SetPosition(RandomFishPos());
            // Mathf.Lerp clamps progress to 0..1, so scale runs from 0.3 to 1; e.g. progress 0.5
            // gives 0.65.
            fish.SetScale(Vector3.one * Mathf.Lerp(0.3f, 1f, _grower.GrowProgressPercent));
            fish.GameObjectComp.SetTransform(fish.Transform);

            fish.TargetPosition = RandomFishPos();

            _spawnedFish.Add(fish);


        }
    }

    private void RemoveFish()
    {
        // Nothing to destroy.
        if (_spawnedFish.Count == 0) return;
        foreach(EFishEntity fish in _spawnedFish) { fish.Destroy(); }
        _spawnedFish.Clear();
    }

    #region Food Callback

    void OnFoodItemDepleted(GDCrop crop)
    {
        MF.Core.GM.UIMgr.AddEntityHoverIcon(ParentAsEntity, "ui_ehi_nofishfood");
    }

    void OnFoodItemAdded(GDCrop crop, GDItem foodItem)
    {
        MF.Core.GM.UIMgr.RemoveEntityHoverIcon(ParentAsEntity, "ui_ehi_nofishfood");
    }

    #endregion


    #region Update Logic

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        if (ParentAsEntity.Destroyed || _spawnedFish.Count == 0) return;
        foreach (EFishEntity fish in _spawnedFish)
        {
            // A fish whose transform is missing gets its visuals rebuilt and is skipped this tick.
            if (fish.GameObjectComp.transform == null) { fish.UpdateVisuals(); continue; }
            // FishSize Scale...
            fish.SetScale(Vector3.one * Mathf.Lerp(0.3f, 1f, _grower.GrowProgressPercent));
            fish.GameObjectComp.SetTransform(fish.Transform);

            // A fish more than 0.1 from its target keeps that target about 70% of the time; once
            // it arrives, or on the other 30%, it falls through and gets a new speed and target.
            if (Vector3.Distance(fish.GameObjectComp.transform.position, fish.TargetPosition) > 0.1f && UnityEngine.Random.value > 0.3f) continue;

            // A dead crop's fish stop and keep their current target.
            if (_currentCrop.CropState.Name == "si_cropfish_dead")
            {
                fish.MoveSpeed = 0;
                continue;
            }
            // Hungry fish swim at half the normal speed range.
            if (_currentCrop.CropState.Name == "si_cropfish_hungry") { fish.MoveSpeed = UnityEngine.Random.Range(0.05f, 0.1f); }
            else { fish.MoveSpeed = UnityEngine.Random.Range(0.1f, 0.2f); }
            fish.TargetPosition = RandomFishPos();
        }
    }

    private Vector3 RandomFishPos()
    {
        // (value - 0.5) * size gives a value from -size/2 to size/2 on each axis in the collider's
        // local space; e.g. size.x 2 gives -1..1. TransformPoint then turns it into a world
        // position.
        Vector3 randPos = new Vector3((UnityEngine.Random.value - 0.5f) * _spawnArea.size.x,
                                                              (UnityEngine.Random.value - 0.5f) * _spawnArea.size.y,
                                                              (UnityEngine.Random.value - 0.5f) * _spawnArea.size.z);
        return _spawnArea.transform.TransformPoint(randPos);
    }

    #endregion
}
