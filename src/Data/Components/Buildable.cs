/*
 * Tracks the construction of a placed entity. A required-resource inventory read from XML is
 * hauled into a separate input inventory, and work accumulates until it reaches the work amount.
 * Setup waits for the parent's placement event, which either completes the build at once or starts
 * a haul component, a per-frame progress animation and a reachability poll. Callers check
 * CanBeConstructedBy or ReadyForMaterialDeliveryBy before feeding AddWork, while surface outposts
 * add their own work once every resource has arrived. When the animated progress catches up with a
 * finished build, the parent's cells or visuals are refreshed, CBWorkDone is raised and the
 * delegates are dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class CBuildable : EntityComponent
{
	/// <summary>
	/// Listeners for progress, completion, priority and reachability. The first three are set to
	/// null after completion and on removal, so subscribers hear nothing from them afterwards.
	/// </summary>
	public System.Action<CBuildable> CBWorkProgress;
	public System.Action<CBuildable> CBWorkDone;
	public System.Action<CBuildable> CBPriorityChanged;
	public System.Action<CBuildable, bool> CBReachableChanged;

	/// <summary>
	/// Work needed to finish, replaced by the work_amt XML element. IsDoneWork compares
	/// _workCompleted against it.
	/// </summary>
	private float _workAmount = 10.0f;
	/// <summary>
	/// Zero means no limit, because MaxAllowedPlaced returns false for it.
	/// </summary>
	private int _maxAllowed = 0; // Maximum number that can be built

	private Inventory _requiredResources; // Required resources to build this
	private CInventory _resourcesAquired; // Resources Currently Aquired On Object To Be Built

    private CHaulItems _itemsToHaul;
	private int _priority;

	private YieldRoutine _updateWorkAmount;
	private YieldRoutine _autoConstructRoutine;
    private YieldRoutine _statusUpdateRoutine;

	private bool _reachable;
    /// <summary>
    /// Set from the deconstruct_only XML value. When true, the build completes as soon as the
    /// entity is placed.
    /// </summary>
    private bool _autoCompleteDefault = false;

    /// <summary>
    /// Displayed progress. UpdateWorkAmount moves it toward _workCompleted in steps of 0.05 per
    /// frame, so the build shader animates instead of jumping.
    /// </summary>
    private float _workAmtCurrent = 0.0f;
    private float _workCompleted = 0.0f;

	private bool _wasAutocompleted = false;

	/// <summary>
	/// UniqueName used to find an existing haul component on the parent, so a parent that already
	/// carries one reuses it instead of getting a second.
	/// </summary>
	private const string CBUILDABLE_HAUL_COMP_NAME = "haul_build";

	public CBuildable()
	{
		_requiredResources = new Inventory();
	}

	public override string SectionUIClass
	{
		// Returns null once work is done, so the buildable UI section is only offered while
		// construction is unfinished.
		get { return IsDoneWork() ? null : "UISectionBuildable"; }
	}

	public override string SectionUIHeaderStrID
	{
		get { return "uisecheader.buildable"; }
	}

    public override bool ShowSectionBeforeConstruction
    {
        get { return true; }
    }

	public override string SectionGuideTopicID
	{
		get { return "guidetopic_objectplacement"; }	
	}

	public override void OnAddedToEntity()
	{
		// With a null parent, no callbacks are registered and placement setup never runs.
		GameEntity parentEntity = (GameEntity)_parent;
		
		if (parentEntity != null)
		{
			parentEntity.RegisterUpdateVisualsCallback(OnEntityUpdateVisuals);
			// Most setup is deferred to the placement event rather than done when the component is
			// added.
			parentEntity.CBEntityPlaced += OnParentCellsSet;
		}
	}

	// - Set after entity parent positioned
	private void OnParentCellsSet(GameEntity entity)
	{
		// Loading may already have created and filled this inventory, so it is only created when
		// absent.
		if (_resourcesAquired == null)
		{
			_resourcesAquired = new CInventory(0, new Inventory());
		}

		_resourcesAquired.ItemInventory.IOType = InventoryIOType.Input;
		_resourcesAquired.SetParent(_parent); // Set Parent After Entity World Position Set

		// Debug auto-build or a deconstruct_only definition bypasses hauling, reachability polling
		// and the progress animation entirely.
		if (Singleton<GameManager>.Instance.DebugMgr.AutoBuild || _autoCompleteDefault)
		{
			AutoComplete();
		}
		else if (!IsDoneWork())
		{
			_updateWorkAmount = new YieldRoutine(UpdateWorkAmount());

            // A matching haul component only has its target repointed. HaulTo with the required
            // resources is called only on a newly added one.
            _itemsToHaul = _parent.FindComponents<CHaulItems>().Where(c => c.UniqueName == CBUILDABLE_HAUL_COMP_NAME).FirstOrDefault();

            if (_itemsToHaul == null)
            {
                _itemsToHaul = _parent.AddComponent(new CHaulItems(), true) as CHaulItems;
                _itemsToHaul.HaulTo(_resourcesAquired, _requiredResources);
            }
            else
            {
                _itemsToHaul.TargetInventory = _resourcesAquired;
            }

            _itemsToHaul.AllowPartialDelivery = true;
            _itemsToHaul.UniqueName = CBUILDABLE_HAUL_COMP_NAME;
            
			// Watching the acquired inventory lets OnRequiredResourcesChanged notice when delivery
			// is complete.
			_resourcesAquired.ItemInventory.RegisterChangedCallBack(OnRequiredResourcesChanged);

            // The construction tint depends on build queue order, so queue changes recolor this
            // entity.
            MF.Core.GM.ConstructionMgr.CBBuildQueueCountChanged += OnObjectBuildQueueChanged;

            _reachable = true;

            _statusUpdateRoutine = new YieldRoutine(UpdateStatusRoutine());
		}

        // - Add surface object blueprint showing construction progress
        if (Parent is ESurfaceOutpost)
        {
            ESurfaceOutpost eOutpost = Parent as ESurfaceOutpost;
            // For outposts, a separate placement effect entity is spawned at the active tile, just
            // above the ground at a height of 0.06.
            GameEntity e = MF.Core.GM.DB.GetInstanceOf("pfx_surfaceobjectplace") as GameEntity;

            e.UpdateVisuals();

            Vector3 p = eOutpost.ActiveTile.WorldCoords3;
            p.y = 0.06f;

            e.SetPosition(p);
        }
	}

    // - When inventory changes wait for all required resources before starting construction
	private void OnRequiredResourcesChanged(Inventory inventory, string itemID)
	{
		// This runs on every change to the acquired inventory. Only a full match with the
		// requirements counts, and the callback then unregisters itself, so the rest runs at most
		// once.
		if (inventory.IsEqualTo(_requiredResources))
		{
			_resourcesAquired.ItemInventory.UnregisterChangedCallBack(OnRequiredResourcesChanged);

			// The null check keeps a second auto-construct routine from starting.
			if (Parent is ESurfaceOutpost && _autoConstructRoutine == null)
			{
				// Surface blueprints auto construct		
				_autoConstructRoutine = new YieldRoutine(AutoConstructRoutine());
			}
		}
	}

	private void OnObjectBuildQueueChanged(int index)
	{
        // Once built, the component stops listening to queue changes.
        // UpdateConstructionMaterialColor also returns early in that case.
        if (IsDoneWork())
        {
            MF.Core.GM.ConstructionMgr.CBBuildQueueCountChanged -= OnObjectBuildQueueChanged;
        }

        UpdateConstructionMaterialColor();
	}

	public override void OnRemovedFromEntity(GameData OldParent)
	{
		GameEntity parentEntity = (GameEntity)_parent;

		if (parentEntity != null)
		{
			parentEntity.UnregisterUpdateVisualsCallback(OnEntityUpdateVisuals);
			parentEntity.CBEntityPlaced -= OnParentCellsSet;
		}

        // Each coroutine is cancelled so it stops touching the parent's materials and cells after
        // removal.
        if (_updateWorkAmount != null)
        {
            _updateWorkAmount.Cancel();
            _updateWorkAmount = null;
        }

        if (_autoConstructRoutine != null)
        {
            _autoConstructRoutine.Cancel();
            _autoConstructRoutine = null;
        }

        if (_statusUpdateRoutine != null)
        {
            _statusUpdateRoutine.Cancel();
            _statusUpdateRoutine = null;
        }

		CBWorkDone = null;
		CBWorkProgress = null;
		CBPriorityChanged = null;

        // The acquired inventory was given this parent during placement, so it is removed from the
        // old parent here.
        OldParent.RemoveComponent(_resourcesAquired);
    }
		
	public CInventory ResourcesAcquired
	{
		get { return _resourcesAquired; }
	}

	public CHaulItems HaulItems
	{
		get { return _itemsToHaul; }
	}
		
    public bool HasAllRequiredMaterials()
    {
        // With nothing required the check is always satisfied, even before the acquired inventory
        // exists.
        if (_requiredResources.Empty)
        {
            return true;
        }

        // - No Resources Added Yet
        if (!_requiredResources.IsEqualTo(_resourcesAquired.ItemInventory))
        {
            return false;
        }

        return true;
    }

    public bool HasAllOfRequiredMaterial(string itemID)
    {
        if (_requiredResources.Empty)
        {
            return true;
        }

        // - No Resources Added Yet
        if (_resourcesAquired.ItemInventory.Empty)
        {
            return false;
        }

        // Compares one item's counts. For example, 4 steel required and 3 acquired returns false.
        // Once anything has been acquired, an item that is not required returns true, since its
        // required quantity is zero.
        if (_resourcesAquired.ItemInventory.ItemQuantity(itemID) < _requiredResources.ItemQuantity(itemID))
        {
            return false;
        }

        return true;
    }

	public int MaxAllowed
	{
		get { return _maxAllowed; }
	}

	public bool MaxAllowedPlaced
	{
		get
		{
			if (_maxAllowed == 0)
			{
				return false;
			}

			// -- Search Entities For Max Amount Of Objects Allowed
			int objectsPlaced = MF.Core.GM.WorldMgr.Entities.Where(e => e.Value.Name == Parent.Name).Count();

			return objectsPlaced >= _maxAllowed;
		}
	}

	public int Priority
	{
		get { return _priority; }
		set 
		{ 
			// Assigning the same value raises no event.
			if (_priority != value)
			{
				_priority = value;

				if (CBPriorityChanged != null)
				{
					CBPriorityChanged(this);
				}
			}
		}
	}

	public bool Reachable
	{
		get { return _reachable; }
		set
		{ 
			// Only real changes swap the no-path hover icon and notify listeners, so the polling
			// routine can assign every pass without repeated events.
			if (_reachable != value)
			{
				_reachable = value;

                if (ParentAsEntity != null)
				{
					if (_reachable)
					{
						MF.Core.GM.UIMgr.RemoveEntityHoverIcon(ParentAsEntity, "ui_ehi_constructionnowalkpath");
					}
					else
					{
						MF.Core.GM.UIMgr.AddEntityHoverIcon(ParentAsEntity, "ui_ehi_constructionnowalkpath");
					}
				}

				if (CBReachableChanged != null)
				{
					CBReachableChanged(this, Reachable);
				}
			}
		}
	}

	/// <summary>
	/// Structures take delivery at their own border cell. Surface outposts take it at the nearest
	/// built, operational elevator or shipping container. Any other parent gets null, which
	/// ReadyForMaterialDeliveryBy treats as not ready.
	/// </summary>
	public Cell MaterialDeliveryCell(Vector3 fromPosition)
	{
		if (_parent is EStructure)
		{
			return ParentAsEntity.ClosestWalkableBorderCell(fromPosition);
		}
		else if (_parent is ESurfaceOutpost)
		{
			EStructure e = MF.Core.GM.WorldMgr.FindClosestFacilityEntity<EStructure>(null, fromPosition, delegate(GameEntity entity)
			{
				if (entity.Name != "elevator" && entity.Name != "shippingcontainer")
				{
					return false;
				}

                // - Don't deliver to other structures being built
                if (entity.IsBuildBlueprint || !GenUtil.IsEntityBuilt(entity) || !GenUtil.IsEntityOperational(entity))
                {
                    return false;
                }

                return true;
			});

			// No qualifying facility means no delivery cell.
			return (e == null) ? null : e.ClosestWalkableBorderCell(fromPosition);
		}
		
		return null;
	}

	public bool ReadyForMaterialDeliveryBy(EColonist c)
	{
        // - Colonist Is Null Or Is Job Finished Or Is Entity Destroyed
        if (c == null || IsDoneWork())
        {
            return false;
        }

        // - Protect Against Build Job Ending Control Callback When Parent Becomes Destroyed
        if (ParentAsEntity == null || ParentAsEntity.Destroyed || ParentAsEntity.IsBuildBlueprint)
        {
            return false;
        }

        // Nothing is left to haul once every requirement is met.
        if (HasAllRequiredMaterials())
        {
            return false;
        }

		// - Check if space has been cleared of materials first
		if (MF.Core.GM.InventoryMgr.HasShippingInventoryFor(Parent))
		{
			return false;
		}

		if (!AreaClearedOfItems())
		{
			return false;
		}

		// The cell is computed from the colonist's position, so a colonist with no walkable border
		// cell to reach is rejected.
		if (MaterialDeliveryCell(c.Transform.Position) == null)
		{
			return false;
		}

		return true;
	}

	public bool CanBeConstructedBy(EColonist c)
	{
		// - Colonist Is Null Or Is Job Finished Or Is Entity Destroyed
		if (c == null || IsDoneWork() || ParentAsEntity == null || ParentAsEntity.Destroyed)
		{
			return false;
		}

        // Colonists never build surface outposts; AutoConstructRoutine adds their work once
        // resources arrive.
        if (Parent is ESurfaceOutpost)
        {
            return false;
        }

        // - Entity Can't Have Favor Resources Deducted Until Placed
        if (ParentAsEntity.IsBuildBlueprint)
        {
            return false;
        }

		// - Can be built if there are no shipping container items on ground
		if (!AreaClearedOfItems())
		{
			return false;
		}

		// - Structures requiring foundation construction are built first
		if (!RequiredFloorConstructed())
		{
			return false;
		}

		// - Don't Allow Construction When All Resources Aren't Supplied
		if (!HasAllRequiredMaterials())
		{
			return false;
		}

		// - Check For Available Path To Object To Build
		Cell startPathCell = ParentAsEntity.ClosestWalkableBorderCell(c.Transform.Position);

		if (startPathCell == null)
		{
			return false;
		}

		return true;
	}

	public bool AreaClearedOfItems()
	{
		// With no entity there is no footprint to inspect, so the area counts as not cleared.
		if (ParentAsEntity == null)
		{
			return false;
		}

		if (ParentAsEntity.Footprint == null)
		{
			return true;
		}

		foreach (KeyValuePair<Cell, EFootprintCellType> footprintCell in ParentAsEntity.Footprint)
		{
			// Only occupied cells matter; other footprint cell types are ignored.
			if (footprintCell.Value != EFootprintCellType.Occupied)
			{
				continue;
			}

			Cell c = footprintCell.Key;

			// - Check Structure CellLayer For Items On Ground - Don't Allow Construction Until All Items Are Hauled To Warehouse
			if (ParentAsEntity.CellLayer == Enums.ECellLayer.Structure && Singleton<GameManager>.Instance.InventoryMgr.InventoryOnGround(c) != null)
			{
				return false;
			}
		}

		return true;
	}

	public bool RequiredFloorConstructed()
	{
		if (ParentAsEntity == null)
		{
			return false;
		}

		// Parents without a required floor skip the check.
		if (string.IsNullOrEmpty(ParentAsEntity.RequiredFloorID))
		{
			return true;
		}

		foreach (KeyValuePair<Cell, EFootprintCellType> footprintCell in ParentAsEntity.Footprint)
		{
			if (footprintCell.Value != EFootprintCellType.Occupied)
			{
				continue;
			}

			Cell c = footprintCell.Key;

			// - Forgive me the next four lines of loop hell readers.
			CellLayer layer = c.GetCellLayer(Enums.ECellLayer.Floor);

			if (layer != null && layer.Entities != null)
			{
				foreach (GameEntity floor in layer.Entities)
				{
					// Any floor entity under an occupied cell that is still unfinished blocks
					// construction. Finished floors and floors without build info pass.
					if (floor.BuildInfo != null && !floor.BuildInfo.IsDoneWork())
					{
						return false;
					}
				}
			}
		}

		return true;
	}

	public void Deconstruct()
	{
		if (Singleton<GameManager>.Instance.WorldMgr.UnLoading)
		{
			return;
		}

		if (ParentAsEntity != null)
		{
			if (ParentAsEntity.IsBuildBlueprint)
			{
				return;
			}
		}
	}

	#region Material Colors

	/// <summary>
	/// Runs whenever the parent refreshes its visuals while unfinished. Each material slot is
	/// replaced with a fresh copy of the construction material, carrying over the original main,
	/// bump and _MREM textures, so the entity renders as a tinted blueprint. Finished builds return
	/// early and keep their normal materials.
	/// </summary>
	private void OnEntityUpdateVisuals(GameEntity e)
	{
		if (IsDoneWork())
		{
			return;
		}

		foreach(KeyValuePair<Renderer, Material[]> kvp in e.GameObjectComp.Materials)
		{
			for (int i = 0; i < kvp.Value.Length; i++)
			{
				Material mat = UnityEngine.Object.Instantiate(Singleton<GameManager>.Instance.ConstructionMgr.BuildMaterial);
				if (kvp.Value[i].HasProperty("_MainTex"))
				{
					mat.SetTexture("_MainTex", kvp.Value[i].GetTexture("_MainTex"));
				}

                // Index 0 is the head of the build queue and gets the distinct first-in-line
                // color.
                if (MF.Core.GM.ConstructionMgr.EntityBuildIndex(this) == 0)
                {
                    mat.SetColor("_MainColor", GColors.ConstructionColorFirst);
                }
                else
                {
                    mat.SetColor("_MainColor", GColors.ConstructionColorDefault);
                }

				if (kvp.Value[i].HasProperty("_BumpMap"))
				{
					mat.SetTexture("_BumpMap", kvp.Value[i].GetTexture("_BumpMap"));
				}

				if (kvp.Value[i].HasProperty("_MREM"))
				{
					mat.SetTexture("_MREM", kvp.Value[i].GetTexture("_MREM"));
				}

				// update materials to have new color...after we may have just cloned from prefab BuildMaterial
				kvp.Value[i] = mat;
				// Seeds the shader with current progress; for example, 5 of 10 work gives 0.5.
				kvp.Value[i].SetFloat("_BuildProgress", WorkCompletePercent());
			}
		}

		e.GameObjectComp.ApplyMaterials(false);
	}

    private void UpdateConstructionMaterialColor()
    {
        if (IsDoneWork() || ParentAsEntity == null || ParentAsEntity.Destroyed)
        {
            return;
        }

        foreach (KeyValuePair<Renderer, Material[]> de in ParentAsEntity.GameObjectComp.Materials)
        {
            for (int i = 0; i < de.Value.Length; i++)
            {
                // Only slots already swapped to the construction shader are recolored; other
                // materials keep their own colors.
                if (de.Value[i].shader.name != Singleton<GameManager>.Instance.ConstructionMgr.BuildMaterial.shader.name)
                {
                    continue;
                }

                if (MF.Core.GM.ConstructionMgr.EntityBuildIndex(this) == 0)
                {
                    de.Value[i].SetColor("_MainColor", GColors.ConstructionColorFirst);
                }
                else
                {
                    de.Value[i].SetColor("_MainColor", GColors.ConstructionColorDefault);
                }
            }
        }
    }
	#endregion

	#region Work Amount

	public Inventory RequiredResources
	{
		get { return _requiredResources; }
	}

	public float WorkAmount
	{
		get { return _workAmount; }
	}

	public bool IsDoneWork()
	{
		// A work amount of zero or less counts as done at once.
		return _workCompleted >= _workAmount;
	}

    public float WorkCompletePercent()
    {
        // Ratio of completed to needed work; for example, 2.5 of 10 gives 0.25.
        return (float)_workCompleted / (float)_workAmount;
    }

	public float WorkCompleted
	{
		get { return _workCompleted; }
        set { _workCompleted = value; }
	}

	public void AddWork(float workAmt)
	{
		_workCompleted += workAmt;
		// Clamping discards work past the end; for example, 9.5 plus 1 with a work amount of 10
		// stays at 10.
		_workCompleted = Mathf.Clamp(_workCompleted, 0.0f, _workAmount);

		if (CBWorkProgress != null)
		{
			CBWorkProgress(this);
		}
	}

	public void RemoveWork(float workAmt)
	{
		// The result is not clamped here, so it can drop below zero until a later AddWork clamps
		// it.
		_workCompleted -= workAmt;

		if (CBWorkProgress != null)
		{
			CBWorkProgress(this);
		}
	}
    #endregion

    #region YieldRoutines

    /// <summary>
    /// Adds one unit per second, so with the default work amount of 10, an outpost finishes about
    /// ten seconds after its last resource arrives.
    /// </summary>
    private IEnumerator AutoConstructRoutine()
    {
        while (!IsDoneWork())
        {
            AddWork(1.0f);
            yield return new YTWaitForSeconds(1.0f);
        }
    }

	/// <summary>
	/// Runs every frame for the life of an unfinished build, animating shader progress and
	/// performing the completion steps once the display catches up.
	/// </summary>
	private IEnumerator UpdateWorkAmount()
	{
		while (true)
		{
			// Steps 0.05 per frame toward real progress, so a jump of 1 work takes 20 frames to
			// show. The last step can overshoot (0.98 becomes 1.03 against 1.0), and the next
			// frame snaps it back.
			if (_workAmtCurrent < _workCompleted)
			{
				_workAmtCurrent += 0.05f;

				foreach (KeyValuePair<Renderer, Material[]> kvp in ParentAsEntity.GameObjectComp.Materials)
				{
					for (int i = 0; i < kvp.Value.Length; i++)
					{
						// Only materials on the placement shader receive the progress value.
						if (kvp.Value[i].shader == Shader.Find("Custom/MF_ObjectPlacement2"))
						{
							kvp.Value[i].SetFloat("_BuildProgress", _workAmtCurrent / _workAmount);
						}
					}
				}
			}
			else if (_workAmtCurrent >= _workCompleted)
			{
				// This branch runs whenever the display has caught up, pinning it to the real
				// value. Completion handling therefore waits until the animation reaches the end.
				_workAmtCurrent = _workCompleted;
				
                if (IsDoneWork())
				{
                    // A finished structure changes both walkability and line of sight, so its
                    // primary cell is refreshed for both.
                    if (_parent is EStructure)
                    {
                        // - Mark Position Walkable When Built
                        ParentAsEntity.PrimaryCell.UpdateVisuals(false, false, ParentAsEntity);
                        ParentAsEntity.PrimaryCell.UpdateWalkable();
                        ParentAsEntity.PrimaryCell.UpdateBlocksLOS();
                    }
                    else if (_parent is ESurfaceOutpost)
                    {
                        ParentAsEntity.UpdateVisuals();
                    }
                    else
                    {
                        Debug.LogError(this + " :: Job Expects a Game Entity, but just tried to complete a job on a GameData or Null Object instead. Fix?");
                    }

					if (CBWorkDone != null)
					{
						CBWorkDone(this);
					}

					if (ParentAsEntity != null)
					{
						ParentAsEntity.ReceiveMessage(Enums.EMessageType.Constructed);
					}

					// we are done close to garbage collect delegate references
					CBWorkDone = null;
					CBWorkProgress = null;
					CBPriorityChanged = null;

					// Finally cancel routine
					if (_updateWorkAmount != null)
					{
						_updateWorkAmount.Cancel();
						_updateWorkAmount = null;
					}
				}
			}

			yield return null;
		}
	}

	private IEnumerator UpdateStatusRoutine()
	{
        // The loop ends by itself once work is done, so completing the build does not need to
        // cancel it.
        while (!IsDoneWork())
        {
			// - Skip updating reachable status for planets
			if (_parent is PlanetEntity)
			{
				yield break;
			}

            // The loop yields between colonists, so it iterates a copy, and changes to the
            // manager's list during a pass do not affect it.
            List<GDColonist> colonists = new List<GDColonist>(MF.Core.GM.ColonistMgr.Colonists);

            bool reachable = false;

            foreach (GDColonist colonist in colonists)
            {
                // The first colonist with a reachable walkable border cell settles reachability
                // for this pass.
                if (ParentAsEntity.ClosestWalkableBorderCell(colonist.ColonistEntity.Transform.Position) != null)
                {
                    reachable = true;
                    break;
                }

                // - Colonists are on their own random wait time so this doesn't get stuck in infinite loop
                // - though a new colonist could spawn after this process has finished due to new structures.
                yield return new YTWaitForSeconds(0.5f);
            }

            // Assigning through the property changes the hover icon and raises CBReachableChanged
            // only when the value differs.
            Reachable = reachable;

            // Waits a random 1 to 3 seconds between passes.
            yield return new YTWaitForSeconds(UnityEngine.Random.Range(1.0f, 3.0f));
        }
	}
	#endregion

	/// <summary>
	/// Forces completion without hauling or animation. Both work values jump to full, the haul
	/// component is removed, visuals are refreshed and the acquired inventory receives the full
	/// required set. CBWorkDone is raised here because the cancelled UpdateWorkAmount can no longer
	/// raise it.
	/// </summary>
	public void AutoComplete(bool upatevisuals = false)
	{
		_workCompleted = _workAmount;
		_workAmtCurrent = _workAmount;

		if (_updateWorkAmount != null)
		{
			_updateWorkAmount.Cancel();
			_updateWorkAmount = null;
		}
        
        // - Remove Haul Request Sub Comp If Autocompleted
        if (_itemsToHaul != null)
        {
            _parent.RemoveComponent(_itemsToHaul);
            _itemsToHaul = null;
        }

        if (Parent is EStructure)
        {
            ParentAsEntity.PrimaryCell.UpdateVisuals(false, false);
        }
        else if (_parent != null && ParentAsEntity == null)
        {
            Debug.Log(this + " :: Error Loading Parent As Entity For: " + _parent.DisplayName);
        }
		else
		{
            ParentAsEntity.UpdateVisuals();
		}

		// - add required resources
		if (_resourcesAquired == null)
		{
			_resourcesAquired = new CInventory(0, new Inventory());
		}

		_resourcesAquired.Additems(_requiredResources);
		_wasAutocompleted = true;

        if (CBWorkDone != null)
        {
            CBWorkDone(this);
        }

        // we are done close to garbage collect delegate references
        CBWorkDone = null;
        CBWorkProgress = null;
        CBPriorityChanged = null;
	}

    #region Save/Load

	public override bool SetFromXml(XmlElement element)
    {
        // Base fields are read first, and a failed base read aborts the rest.
        if (!base.SetFromXml(element))
        {
            return false;
        }

        // A missing max_allowed means no limit.
        if (!XmlUtil.XmlNodeIntValue(element, "max_allowed", out _maxAllowed))
        {
            _maxAllowed = 0;
        }

        // deconstruct_only is read here, even though the switch below ignores that element.
        if (!XmlUtil.XmlNodeBoolValue(element, "deconstruct_only", out _autoCompleteDefault))
        {
            _autoCompleteDefault = false;
        }

        foreach (XmlNode node in element.ChildNodes)
        {
            switch (node.Name)
            {
            case "menu_category":
                // - Moved to ObjectPlacement component
                break;
            case "deconstruct_only":
                // - Moved to ObjectPlacement component
                break;
            case "work_amt":

                // Invariant culture makes a value such as 12.5 parse the same in every locale. A
                // failed parse rejects the whole definition.
                if (!float.TryParse(node.InnerXml.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _workAmount))
                {
                    Debug.LogError(this + " :: Error Getting Work Amount. Unable to convert value '" + 
                                   node.InnerXml + "' to an integer.");
                    return false;
                }

                break;
            case "resources":

                foreach (XmlNode child in node.ChildNodes)
                {
                    // Item tags match case-insensitively. Each supplies an item ID from its name
                    // attribute and an integer quantity, and one bad quantity rejects the
                    // definition.
                    if (child.Name.ToLower() == "item")
                    {
                        XmlElement childElement = (XmlElement)child;
                        string itemID = childElement.GetAttribute("name");
                                               

                        int quantity = 0;

                        if (!int.TryParse(childElement.InnerXml, out quantity))
                        {
                            Debug.LogError(this + " :: Error Parsing Resource Item Quantity. Unable to convert value '" + 
                                           childElement.InnerXml + "' to an integer.");
                            return false;
                        }
                        
                        _requiredResources.IncrementItem(itemID, quantity);
                    }
                }

                break;
            }
        }

        return true;
    }

    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
        
        WriteSaveStartElement(writer);

        // Completed work is always written, so OnLoadGame can recognise finished builds.
        writer.WriteElementString("work", _workCompleted.ToString());

        // Priority and delivered items are saved only for unfinished builds. Finished builds are
        // restored through AutoComplete, which refills the inventory.
        if (!IsDoneWork())
        {
            writer.WriteElementString("p", _priority.ToString());

            if (!_resourcesAquired.ItemInventory.Empty)
            {
                _resourcesAquired.ItemInventory.OnSaveGame(writer);
            }
        }

        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);

        XmlElement element = node as XmlElement;
        XmlNode child = element.SelectSingleNode("work");

        // A failed parse only logs, and TryParse leaves completed work at zero.
        if (float.TryParse(child.InnerXml, out _workCompleted))
        {

        }
        else
        {
            Debug.Log("Error Loading Work Amount In Buildable Component.");
        }

        XmlUtil.XmlNodeIntValue(element, "p", out _priority);

        // Items were saved only for unfinished builds with something delivered, so this node may
        // be absent.
        XmlNode invChild = node.SelectSingleNode("inv");

        if (invChild != null)
        {
            Inventory itemInventory = new Inventory();
            itemInventory.OnLoadGame(invChild);

            if (_resourcesAquired == null)
            {
                _resourcesAquired = new CInventory(0, new Inventory());
            }

            // - Check loaded item inventory against the required resources on this component, incase it was modified
            // - we don't want invalid amounts of resources from loading older saves.
            foreach (KeyValuePair<string, int> itemInv in itemInventory.Items)
            {
                int requiredResources = _requiredResources.ItemQuantity(itemInv.Key);
                int resources = itemInv.Value;

                // Quantities are capped only for required items. For example, 8 saved against 5
                // required loads 5, while an item with no requirement keeps its saved amount.
                if (requiredResources > 0 && resources > requiredResources)
                {
                    resources = requiredResources;
                }

                _resourcesAquired.AddItem(itemInv.Key, resources);
            }
        }

        // - Seems to be a race condition with CGridMovement initialization and setting cell walk state
        // - since we've encountered a situation where colonists try to build items that have autocompleted
        // - from loading the game that do not have resources which forces them into L84 states with
        // - currentTargetLocation set to null. Completed work is therefore autocompleted here.
        if (IsDoneWork())
        {
            AutoComplete();
        }
    }

    #endregion
}
