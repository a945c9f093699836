/*
 * Connects a colonist's game data and its AI controller to the entity the player sees, driving
 * animation, carried-item display, skin, hair and outfit colours, damage flashes and
 * notifications. OnCreated must run before SetColonistData, because it creates the action lists
 * that SetColonistData fills. SetColonistData subscribes to the data, controller and nav-agent
 * events, builds the allowed GOAP actions and then raises CBColonistDataSet. UpdateVisuals reads
 * the colonist data, so it expects that data to be set already. From then on, path events switch
 * between Idle, Walk and Run and show or hide the carry item, and job-role changes rebuild the
 * actions given to the GOAP agent.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MF.Core;

public class EColonist : GameEntity
{
  /// <summary>
  /// Null until SetColonistData runs; TakeDamage, ShouldRun and Destroy check for that.
  /// </summary>
  private GDColonist _colonistData;
  private EHair _hair;
  private CPrefabAttachment _carryItemAttachment;
  private CAnimation _animation;
  private CAIController _aiController;
  /// <summary>
  /// Defaults come from the "allow_actions" property, profession actions from assigned job roles,
  /// and the allowable list is their concatenation handed to the GOAP agent.
  /// </summary>
  private List<GDGOAPAction> _defaultActions;
  private List<GDGOAPAction> _professionActions;
  private List<GDGOAPAction> _allowableActions;

  /// <summary>
  /// Scales Walk and Run playback; read from "move_anim_speed" in OnCreated, otherwise 1.
  /// </summary>
  private float _baseMoveAnimSpeed = 1.0f;

  /// <summary>
  /// Raised last in SetColonistData, once all callbacks and allowable actions are in place.
  /// </summary>
  public Action<EColonist, GDColonist> CBColonistDataSet;

  public EColonist()
  {
    _infoUISectionClass = "UISectionColonistInfo";
    _useSubGameObject = true;
  }

  public override HashSet<EntityComponent> AdditionalUISectionComponents()
  {
    // With no colonist data this returns null, so no extra info sections are added.
    return _colonistData != null ? _colonistData.Components : null;
  }

  public CAIController AIController
  {
    get { return _aiController; }
  }

  public CNavAgent NavAgent
  {
    // These accessors dereference _aiController, which is only assigned in SetColonistData.
    get { return _aiController.NavAgent; }
  }

  public CGOAPAgent GOAPAgent
  {
    get { return _aiController.GOAPAgent; }
  }

  public CGOAPMemory GOAPMemory
  {
    get { return _aiController.GOAPMemory; }
  }

  public GDColonist ColonistData
  {
    get { return _colonistData; }
  }

  public CAnimation Animation
  {
    get { return _animation; }
  }

  /// <summary>
  /// Base speed from the data times the current cell's multiplier, e.g. 2.0 × 0.5 = 1.0; with no
  /// current cell the base speed is returned unchanged.
  /// </summary>
  public float MoveSpeed()
  {
    float colonistMoveSpeed = _colonistData.MoveSpeed();

    if (_primaryCell != null)
    {
      return colonistMoveSpeed * _primaryCell.MoveMultiplier();
    }

    return colonistMoveSpeed;
  }

  public override void OnCreated()
  {
    base.OnCreated();

    _animation = AddComponent(new CAnimation(), true) as CAnimation;
    if (_animation != null)
    {
      _animation.Play("Idle", 0.1f);
    }

    if (HasPropertyValue("move_anim_speed"))
    {
      _baseMoveAnimSpeed = GetPropertyValue<float>("move_anim_speed");
    }
    else
    {
      _baseMoveAnimSpeed = 1.0f;
    }

    _professionActions = new List<GDGOAPAction>();
    _defaultActions = new List<GDGOAPAction>();
    _allowableActions = new List<GDGOAPAction>();

    // On every cell entry, nearby cells are revealed through UpdateVision.
    CBEnterCell += (e, c) => { UpdateVision(); };
  }

  public override void Destroy()
  {
    base.Destroy();

    // Expects _aiController to have been set by SetColonistData.
    _aiController.GOAPAgent.CBStateChanged -= OnGoapStateChanged;
    _aiController.GOAPAgent.CBActionSuccessResult -= OnActionSuccessResult;

    if (_colonistData != null)
    {
      _colonistData.CBTakeDamage -= OnColonistTakeDamage;
      _colonistData.CBRepairDamage -= OnColonistRepairDamage;
      _colonistData.CBDeath -= OnColonistDeath;
      _colonistData.JobRolesController.CBJobRoleLevelUp -= OnJobLevelChanged;
      _colonistData.JobRolesController.CBJobRolesChanged -= OnJobRoleChange;
      _colonistData.CBOutfitColorChanged -= OnOutfitColorChanged;
    }
  }

  public void SetColonistData(GDColonist colonistData)
  {
    _colonistData = colonistData;

    if (_colonistData == null)
    {
      Debug.LogError(this + " :: Error Setting Colonist Data. Passed in data is Null!");
      return;
    }

    _colonistData.CBTakeDamage += OnColonistTakeDamage;
    _colonistData.CBRepairDamage += OnColonistRepairDamage;
    _colonistData.CBDeath += OnColonistDeath;
    _colonistData.JobRolesController.CBJobRoleLevelUp += OnJobLevelChanged;
    _colonistData.JobRolesController.CBJobRolesChanged += OnJobRoleChange;
    _colonistData.CBOutfitColorChanged += OnOutfitColorChanged;

    // The AI controller must already be a component of this entity, since it is dereferenced right
    // after the log.
    _aiController = FindComponent<CAIController>();
    if (_aiController == null)
    {
      Debug.LogError(this + " :: Missing AIController Component");
    }

    _aiController.GOAPAgent.CBStateChanged += OnGoapStateChanged;
    _aiController.GOAPAgent.CBActionSuccessResult += OnActionSuccessResult;

    _aiController.NavAgent.CBStartMoving += OnStartPathMovement;
    _aiController.NavAgent.CBMovingOnPath += OnMoveOnPath;
    _aiController.NavAgent.CBPathMoveComplete += OnPathMovementComplete;
    _aiController.NavAgent.CBBuildPathError += OnBuildPathError;
    _aiController.NavAgent.CBPathMoveFailed += OnMovePathFailed;
    _aiController.NavAgent.CBPathPaused += OnPathPaused;
    _aiController.NavAgent.CBPathResumed += OnPathResumed;

    // Fills the lists created in OnCreated, so OnCreated has to have run first.
    InitAllowableActions();

    if (CBColonistDataSet != null)
    {
      CBColonistDataSet(this, _colonistData);
    }
  }

  public override bool UpdateVisuals()
  {
    if (_graphic == null)
    {
      Debug.LogError(this + " :: Error Updating visuals. Graphic Component is null.");
      return false;
    }

    // The graphic's first instance becomes this entity's GameObject, and the collider added below
    // maps clicks on it back to this entity.
    var obj = _graphic.GetInstance(0);
    _gameObject.SetGameObject(obj);
    _gameObject.SetTransform(_transform);

    // add click collider for entity
    ColliderToEntity c = _gameObject.GameObject.AddComponent(typeof(ColliderToEntity)) as ColliderToEntity;
    c.SetEntity(this);

    // The colonist's group decides whether skin tint and hair apply; outfit colours are always
    // applied.
    if (_colonistData.Group.HasSkin)
    {
      UpdateSkinColor();
    }

    if (_colonistData.Group.HasHair)
    {
      UpdateHair();
    }

    UpdateOutfitColors();

    if (_updateVisualsCB != null)
    {
      _updateVisualsCB(this);
    }

    // The carry attachment starts hidden and is shown only when a path starts or resumes while the
    // item inventory holds something.
    _carryItemAttachment =
        (CPrefabAttachment) AddComponent(new CPrefabAttachment("ap_carryitem", "carry_item"),
            true);

    if (_carryItemAttachment != null)
    {
      _carryItemAttachment.Hide();
    }

    return true;
  }

  private void UpdateVision()
  {
    if (_gameObject == null || _gameObject.transform == null)
    {
      return;
    }

    // Checks cells within radius 4 of the current cell, skipping those already explored, and marks
    // as explored only those in line of sight.
    List<Cell> cells = GM.WorldMgr.CellsInRange(_primaryCell.WorldPosition, 4f, false);

    foreach (var c in cells)
    {
      if (c == null || GM.WorldMgr.IsExploredCell(c))
      {
        continue;
      }

      if (GM.WorldMgr.HasLineOfSight(_primaryCell, c))
      {
        GM.WorldMgr.AddExploredCell(c);
      }
    }
  }

  public override void OnSelected()
  {
    base.OnSelected();

    // Three separate checks, one per gender value; Either plays the robot select sound.
    if (_colonistData.Gender == Enums.EGender.Male)
    {
      GM.AudioMgr.PlayUIOneShot("Audio/Colonists/sfx_male_select_01");
    }

    if (_colonistData.Gender == Enums.EGender.Female)
    {
      GM.AudioMgr.PlayUIOneShot("Audio/Colonists/sfx_female_select_01");
    }

    if (_colonistData.Gender == Enums.EGender.Either)
    {
      GM.AudioMgr.PlayUIOneShot("Audio/Colonists/sfx_robot_select_01");
    }
  }

  private void OnStartPathMovement(CNavAgent navAgent)
  {
    // The carry visual tracks the item inventory at path start and at resume, not during the move.
    if (!_colonistData.Inventory.ItemInventory.Empty)
    {
      ShowCarryItem();
    }
    else
    {
      HideCarryHide();
    }
  }

  private void OnMoveOnPath(CNavAgent navAgent)
  {
    // While the path is paused the colonist idles instead of walking in place.
    if (_aiController.NavAgent.PathPaused)
    {
      _animation.Play("Idle", 0.02f);
      return;
    }

    var moveSpeed = _colonistData.MoveSpeed();
    // Uses the data's base speed, not the cell-adjusted MoveSpeed(). Run needs a speed above 2,
    // ShouldRun and a "Run" clip, and plays at 0.52 × speed (base 1, speed 3 → 1.56); otherwise
    // Walk plays at the speed itself (speed 2 → 2.0).
    if (moveSpeed > 2f && ShouldRun() && _animation.HasClip("Run"))
    {
      _animation.Play("Run", 0.1f, _baseMoveAnimSpeed * moveSpeed * 0.52f);
    }
    else
    {
      _animation.Play("Walk", 0.1f, _baseMoveAnimSpeed * moveSpeed);
    }
  }

  private void OnPathMovementComplete(CNavAgent navAgent)
  {
    // Completion, build errors and failures all end the same way: idle and no carried item.
    _animation.Play("Idle", 0.02f);
    HideCarryHide();
  }

  private void OnBuildPathError(CNavAgent navAgent)
  {
    _animation.Play("Idle", 0.02f);
    HideCarryHide();
  }

  private void OnMovePathFailed(CNavAgent obj)
  {
    _animation.Play("Idle", 0.02f);
    HideCarryHide();
  }

  private void OnPathPaused(CNavAgent navAgent)
  {
    _animation.Play("Idle", 0.02f);
  }

  private void OnPathResumed(CNavAgent navAgent)
  {
    // Resuming re-checks the inventory, so the carry item reflects what is held now.
    OnStartPathMovement(navAgent);
  }

  private void ShowCarryItem()
  {
    // The Hidden check stops repeated path starts from adding the CarryCrate mix twice.
    if (_carryItemAttachment != null && _carryItemAttachment.Hidden)
    {
      _carryItemAttachment.Show();
      // 2 test paths
      if (!_animation.AddMixAnimation("CarryCrate",
          "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Spine2"))
      {
        // When the first bone path can't be mixed, the same clip is mixed on this second rig's
        // spine path instead.
        _animation.AddMixAnimation("CarryCrate",
            "Base HumanPelvis/Base HumanSpine1/Base HumanSpine2/Base HumanSpine3/Base HumanRibcage");
      }
    }
  }

  private void HideCarryHide()
  {
    if (_carryItemAttachment != null && !_carryItemAttachment.Hidden)
    {
      _carryItemAttachment.Hide();
      // Removes the mix from whichever of the two bone paths accepts it, mirroring ShowCarryItem.
      if (!_animation.RemoveMixAnimation("CarryCrate",
          "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Spine2"))
      {
        _animation.RemoveMixAnimation("CarryCrate",
            "Base HumanPelvis/Base HumanSpine1/Base HumanSpine2/Base HumanSpine3/Base HumanRibcage");
      }
    }
  }

  private bool ShouldRun()
  {
    if (_colonistData == null)
    {
      return false;
    }

    return _colonistData.ShouldRun();
  }

  private void InitAllowableActions()
  {
    string allowActions = GetPropertyValue<string>("allow_actions");
    if (!String.IsNullOrEmpty(allowActions))
    {
      // Whitespace is stripped before splitting on '/', so " a / b " becomes "a/b" and then ["a",
      // "b"]; IDs that don't resolve to a GDGOAPAction are dropped.
      allowActions = Regex.Replace(allowActions, @"\s+", String.Empty);
      string[] actions = allowActions.Split('/');
      foreach (string action in actions)
      {
        var a = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(action) as GDGOAPAction;
        if (a != null)
        {
          _defaultActions.Add(a);
        }
      }
    }

    // The agent receives default actions followed by profession actions.
    UpdateProfessionActions(_colonistData.JobRolesController);
    UpdateAllowableActions();
  }

  private void OnGoapStateChanged(CGOAPAgent agent, CGOAPAgent.EAgentState state)
  {
    if (state == CGOAPAgent.EAgentState.Idle && _animation != null)
    {
      _animation.Play("Idle", 0.1f);
    }
  }

  private void UpdateAllowableActions()
  {
    // Rebuilt from scratch each time, and duplicates between the two lists are kept.
    _allowableActions.Clear();
    _allowableActions.AddRange(_defaultActions);
    _allowableActions.AddRange(_professionActions);
    _aiController.GOAPAgent.SetAllowableActions(_allowableActions);
  }

  private void UpdateProfessionActions(CJobRolesController JRC)
  {
    // Null roles and action IDs that don't resolve to a GDGOAPAction are skipped.
    _professionActions.Clear();

    foreach (var role in JRC.AssignedJobRoles)
    {
      if (role == null)
      {
        continue;
      }

      foreach (string action in role.Actions)
      {
        var a = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(action) as GDGOAPAction;
        if (a != null)
        {
          _professionActions.Add(a);
        }
      }
    }
  }

  private void OnActionSuccessResult(GDGOAPAction action, Enums.EActionSuccessResult result)
  {
    Sprite sprite = null;
    // Any other result leaves sprite null, so no pop icon appears.
    switch (result)
    {
      case Enums.EActionSuccessResult.Success:
        sprite = Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconActionSuccess");
        break;
      case Enums.EActionSuccessResult.Fail:
        sprite = Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconActionFail");
        break;
      case Enums.EActionSuccessResult.CriticalFail:
        sprite = Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconSkull");
        break;
    }

    if (sprite != null)
    {
      GM.UIMgr.SpawnPopIcon(sprite, this);
    }
  }

  public void UpdateSkinColor()
  {
    _gameObject.SetMaterialColor("_SkinColor", GenUtil.HexStrToColor(_colonistData.SkinHexColor, 1f));
  }

  public void UpdateHair()
  {
    if (!String.IsNullOrEmpty(_colonistData.HairEntityId))
    {
      // The hair entity is created from its ID, coloured before its visuals are built and then
      // attached; an empty ID skips hair but still processes accessories.
      _hair = (EHair) Singleton<GameManager>.Instance
          .GameDataDB.GetInstanceOf(_colonistData.HairEntityId, -1, false);
      _hair.SetHairColor(_colonistData.HairHexColor);
      _hair.UpdateVisuals();
      _hair.AttachToColonist(this);
    }

    // Empty accessory IDs are skipped, and IDs that don't yield an EColonistAccessory are only
    // logged.
    foreach (var accessoryId in _colonistData.AccessoryIds)
    {
      if (string.IsNullOrEmpty(accessoryId))
      {
        continue;
      }

      EColonistAccessory accessory = GM.DB.GetInstanceOf(accessoryId) as EColonistAccessory;
      if (accessory != null)
      {
        // The colour has to be set before UpdateVisuals, which is where the accessory applies it.
        accessory.SetHairColor(_colonistData.HairHexColor);
        accessory.UpdateVisuals();
        accessory.AttachToColonist(this);
      }
      else
      {
        Debug.Log("Accessory Item Null: '" + accessoryId + "'");
      }
    }
  }

  private void OnOutfitColorChanged(GDColonist colonistData, int id, Color outfitColor)
  {
    UpdateOutfitColor(id, outfitColor);
  }

  public void UpdateOutfitColors()
  {
    if (_colonistData.NumOutfitColors == 0)
    {
      return;
    }

    // Bounded by both NumOutfitColors and the array length, e.g. NumOutfitColors 3 with two
    // strings sets only slots 0 and 1.
    for (int i=0; i < _colonistData.NumOutfitColors; i++)
    {
      if (i >= _colonistData.OutfitColors.Length)
      {
        break;
      }

      UpdateOutfitColor(i, GenUtil.HexStrToColor(_colonistData.OutfitColors[i], 1f));
    }
  }

  private void UpdateOutfitColor(int id, Color outfitColor)
  {
    // Slot ids start at 0 but material properties at 1, so id 0 sets "_OutfitColor1".
    _gameObject.SetMaterialColor("_OutfitColor" + (id + 1), outfitColor);
  }

  private void OnJobLevelChanged(CJobRolesController controller, string jobID, int newLevel)
  {
    // An unknown job ID posts no notification.
    GDJobRole jobRole = GM.DB.FindDataByType<GDJobRole>(jobID);
    if (jobRole == null)
    {
      return;
    }

    // Clicking the notice selects this colonist and moves the camera to it only if the entity
    // still exists.
    GM.UIMgr.PushNotification("notice_c_levelup", (data, button) =>
    {
      GM.SelectionMgr.SetSelectedClickEntity(this);
      if( !Destroyed )
      {
        GM.CameraMgr.FacilityCamController.SetPosition(Transform.Position);
      }
    }, _colonistData.ColonistName, newLevel, jobRole.DisplayName);
  }

  private void OnJobRoleChange(CJobRolesController JRC)
  {
    UpdateProfessionActions(JRC);
    UpdateAllowableActions();
  }

  public override void TakeDamage(float dmgAmount)
  {
    if (_colonistData == null)
    {
      return;
    }

    // The visual reaction comes back through CBTakeDamage and OnColonistTakeDamage, not from this
    // method.
    _colonistData.TakeDamage(dmgAmount);
  }

  private void OnColonistRepairDamage(GDColonist cData)
  {
    new YieldRoutine(OnRepairDamageEffect());
  }

  private void OnColonistTakeDamage(GDColonist cData)
  {
    new YieldRoutine(OnTakeDamageEffect());
  }

  private System.Collections.IEnumerator OnTakeDamageEffect()
  {
    // Red flash and damage icon, a 0.15 s wait, then a hurt sound (pitch 0.9–1.1, max distance
    // 18), then the red fades by 0.05 per frame, about 20 frames, before the highlight is turned
    // off.
    _gameObject.SetMaterialHighlight(true, Color.red);

    GM.UIMgr.SpawnPopIcon(GM.UIMgr.GetSprite("GenUI", "IconDamageHealth"), this);
    yield return new YTWaitForSeconds(0.15f);

    var hurtAudio = (CAudioOneShot) AddComponent(new CAudioOneShot(_colonistData.AudioHurtPath),
        true);
    if (hurtAudio != null)
    {
      hurtAudio.SetMaxDistance(18f);
      hurtAudio.SetPitch(UnityEngine.Random.Range(0.9f, 1.1f));
      hurtAudio.SetProperties(1f);
    }

    float amt = 1f;
    while (amt > 0)
    {
      yield return null;
      amt -= 0.05f;
      _gameObject.SetMaterialHighlight(true, Color.red.Multiply(amt));
    }
    _gameObject.SetMaterialHighlight(false);
  }

  private System.Collections.IEnumerator OnRepairDamageEffect()
  {
    // Same sequence as the damage effect, with green and no sound.
    _gameObject.SetMaterialHighlight(true, Color.green);

    GM.UIMgr.SpawnPopIcon(GM.UIMgr.GetSprite("GenUI", "IconRepairHealth"), this);
    yield return new YTWaitForSeconds(0.15f);

    float amt = 1f;
    while (amt > 0)
    {
      yield return null;
      amt -= 0.05f;
      _gameObject.SetMaterialHighlight(true, Color.green.Multiply(amt));
    }
    _gameObject.SetMaterialHighlight(false);
  }

  private void OnColonistDeath(GDColonist obj, string causeStr)
  {
    // The agent is set to Dead before the notice is posted and movement is cancelled.
    _aiController.GOAPAgent.SetState(CGOAPAgent.EAgentState.Dead);
    PostDeathNotice(causeStr);
    _aiController.NavAgent.CancelMovement();

    // remove our callbacks so we don't live for ever
    _aiController.GOAPAgent.CBStateChanged -= OnGoapStateChanged;
    _aiController.GOAPAgent.CBActionSuccessResult -= OnActionSuccessResult;

    // The death sound plays only when the colonist is inside the facility.
    if (_colonistData.IsInFacility)
    {
      AddComponent(new CAudioOneShot(_colonistData.AudioDeathPath), true);
    }
  }

  private void PostDeathNotice(string causeStr)
  {
    // A null cause is logged, and no notice is posted.
    if (causeStr == null)
    {
      Debug.LogError(_colonistData.ColonistName + " :: Error Posting Death Notice. Cause string is null!");
      return;
    }

    GM.UIMgr.PushNotification("notice_c_dead", (data, button) =>
    {
      Singleton<GameManager>.Instance.SelectionMgr.SetSelectedClickEntity(this);
      if( !Destroyed )
      {
        Singleton<GameManager>.Instance.CameraMgr.FacilityCamController.SetPosition(Transform.Position);
      }
    }, _colonistData.ColonistName, causeStr);
  }

  public void PostFoodAilmentNotice(string effectDisplayName, string itemDisplayName)
  {
    // Unlike the death and level-up notices, these click handlers move the camera without checking
    // Destroyed.
    GM.UIMgr.PushNotification("notice_c_foodailment", (data, button) =>
    {
      Singleton<GameManager>.Instance.SelectionMgr.SetSelectedClickEntity(this);
      Singleton<GameManager>.Instance.CameraMgr.FacilityCamController.SetPosition(Transform.Position);
    }, ColonistData.ColonistName, effectDisplayName, itemDisplayName);
  }

  public void PostAilmentNotice(string effectDisplayName, string actionDisplayName)
  {
    GM.UIMgr.PushNotification("notice_c_actionailment", (data, button) =>
    {
      Singleton<GameManager>.Instance.SelectionMgr.SetSelectedClickEntity(this);
      Singleton<GameManager>.Instance.CameraMgr.FacilityCamController.SetPosition(Transform.Position);
    }, ColonistData.ColonistName, effectDisplayName, actionDisplayName);
  }

  public void SafeSetPosition(Vector3 position)
  {
    // An unknown cell logs and uses the raw position. A walkable cell snaps to its world position.
    // Otherwise the first walkable cell within radius 5 is used, and if none is found the raw
    // position is kept.
    Cell c = Singleton<GameManager>.Instance.WorldMgr.GetFacility().CellAt(position);
    if (c == null)
    {
      ExtString.Log("Error Setting Colonist Position. Invalid Position {0}", position.ToString());
      SetPosition(position, false);
      return;
    }

    if (c.IsWalkable())
    {
      SetPosition(c.WorldPosition, false);
      return;
    }

    var cl = CellSelector.RadialSelect(position, 5);
    foreach (Cell cell in cl)
    {
      if (cell.IsWalkable())
      {
        position = cell.WorldPosition;
        break;
      }
    }
    SetPosition(position, false);
  }
}
