/*
 * Turns a recipe plus three attribute levels into a material list, waits for a colonist to deliver
 * those materials, then builds for one tick per second until a new colonist spawns beside the
 * parent entity. SetForConstruction fills RequiredMaterials and raises the ready-for-materials
 * flag. DeliverMaterials clears that flag and starts the build coroutine. Parent enable, disable
 * and message events re-run UpdateState, which pauses or resumes the build depending on the
 * parent's condition. A single power request, created when the parent is created or loaded, is
 * switched on and off alongside construction. Save and load keep progress, flags, the recipe and
 * the three levels.
 */
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MF.Core;

public class CColonistAssembly : EntityComponent
{
  /// <summary>
  /// Attribute levels chosen in SetForConstruction; a value of zero or less adds nothing from that
  /// attribute's material table.
  /// </summary>
  private int _smartsPoints;
  private int _muclesPoints;
  private int _athleticsPoints;
  /// <summary>
  /// Null means nothing is queued: the coroutine makes no progress and ProgressPercent reports
  /// zero.
  /// </summary>
  private GDColonistRecipe _activeRecipe;
  private Inventory _requiredMaterials;
  private PowerConsumptionRequest _powerRequest;
  /// <summary>
  /// Read from "power_needed" in the entity XML, with zero as the default, before the power request
  /// is created from it.
  /// </summary>
  private int _powerNeeded;
  private GDAttrConstructMaterials _smartsMaterials;
  private GDAttrConstructMaterials _musclesMaterials;
  private GDAttrConstructMaterials _athleticsMaterials;
  /// <summary>
  /// Whole ticks of work done; a tick is one second of the coroutine while every build condition
  /// holds.
  /// </summary>
  private int _buildProgress;
  private bool _constructing;
  /// <summary>
  /// True between SetForConstruction and DeliverMaterials, and UpdateState keeps construction
  /// stopped for as long as it is set.
  /// </summary>
  private bool _readyForMaterials;
  private YieldRoutine _buildRoutine;

  public System.Action<CColonistAssembly> CBConstructionStarted;
  public System.Action<CColonistAssembly> CBConstructing;
  public System.Action<CColonistAssembly> CBConstructionFinished;
  public System.Action<CColonistAssembly> CBMaterialsDelivered;

  //====[COMPONENT]===============================
  //==============================================
  public override void OnInstanceCreated()
  {
    base.OnInstanceCreated();

    // These material tables are looked up once per instance and are later read by
    // UpdateMaterialInventory according to each attribute level.
    _smartsMaterials = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDAttrConstructMaterials>("robo_smarts_mattable");
    _musclesMaterials = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDAttrConstructMaterials>("robo_muscles_mattable");
    _athleticsMaterials = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDAttrConstructMaterials>("robo_athletics_mattable");      

    _requiredMaterials = new Inventory();
  }
  public override string SectionUIClass { get { return "UISectionRobotAssembly"; } }
  public override string SectionUIHeaderStrID { get { return "uisecheader.robotassembly"; } }
  public override string SectionGuideTopicID { get { return "guidetopic_robots"; } }
  public override void OnAddedToEntity()
  {
    base.OnAddedToEntity();

    ParentAsEntity.CBEntityMessageReceived += onParentMessageReceived;
    ParentAsEntity.CBEnabled += OnParentEntityEnabled;
    ParentAsEntity.CBDisabled += OnParentEntityDisabled;
  }
  public override void OnParentEntityLoaded()
  {
    base.OnParentEntityLoaded();
    // This power request has to exist before StartConstruction, StopConstruction or
    // ResetConstruction run, because all of them set its Active flag.
    _powerRequest = GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded);
  }
  public override void OnParentEntityCreated()
  {
    base.OnParentEntityCreated();
    // A newly created entity runs UpdateState at once, so power and construction begin in a state
    // that matches the parent.
    _powerRequest = GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded);
    UpdateState();
  }
  public override void OnRemovedFromEntity(GameData OldParent)
  {
    base.OnRemovedFromEntity(OldParent);

    CBConstructionStarted = null;
    CBConstructing = null;
    CBConstructionFinished = null;
    CBMaterialsDelivered = null;

    // The material inventory is disposed and dropped here, so the component is not expected to be
    // used again after removal.
    _requiredMaterials.Dispose();
    _requiredMaterials = null;
  }
  //==============================================
  //==============================================

  //===[CALLBACKS]================================
  //==============================================
  private void OnParentEntityEnabled(GameData gd)
  {
    UpdateState();
  }
  private void OnParentEntityDisabled(GameData gd)
  {
    UpdateState();
  }
  private void onParentMessageReceived(GameEntity parent, Enums.EMessageType message)
  {
    UpdateState();
  }
  //==============================================
  //==============================================  

  //===[ACCESSORS]================================
  //==============================================
  private void UpdateState()
  {
    // Any of these conditions pauses the build without discarding the recipe or progress. These
    // are: waiting for materials, no recipe, no parent, a parent that is destroyed, disabled,
    // unbuilt or not operational. Only when every check passes does construction (re)start.
    if (_readyForMaterials || ActiveRecipe == null || ParentAsEntity == null || ParentAsEntity.Destroyed || !ParentAsEntity.Enabled || 
        !GenUtil.IsEntityBuilt(ParentAsEntity) || !GenUtil.IsEntityOperational(ParentAsEntity))
    {
      // A value of false keeps the recipe and progress, and CBConstructionFinished still fires.
      StopConstruction(false);
    }
    else
    {
      StartConstruction();
    }
  }

  public GDColonistRecipe ActiveRecipe { get { return _activeRecipe; } }
  public Inventory RequiredMaterials { get { return _requiredMaterials; } }
  public bool ReadyForMaterials { get { return _readyForMaterials; } }
  /// <summary>
  /// Stays false after ResetConstruction has dropped the coroutine, even if the flag was set.
  /// </summary>
  public bool Constructing { get { return _constructing && _buildRoutine != null; } }
  public float ProgressPercent
  {
    get
    {
      if (_activeRecipe == null)
        return 0.0f;
      return _buildProgress / _activeRecipe.CraftTime;
    }
  }
  //==============================================
  //==============================================

  //===[OPERATIONS]===============================
  //==============================================
  private void ResetConstruction()
  {
    _readyForMaterials = false;
    _constructing = false;
    _buildProgress = 0;
    _activeRecipe = null;
    _powerRequest.Active = false;

    if(_buildRoutine != null)
    {
      _buildRoutine.Cancel();
      _buildRoutine = null;
    }
  }

  /// <summary>
  /// Only prepares the order; construction waits until DeliverMaterials is called, since the ready
  /// flag blocks UpdateState from starting it.
  /// </summary>
  public void SetForConstruction(GDColonistRecipe recipe, int smarts, int muscles, int athletics)
  {
    _activeRecipe = recipe;
    _smartsPoints = smarts;
    _muclesPoints = muscles;
    _athleticsPoints = athletics;
    UpdateMaterialInventory();
    _readyForMaterials = true;
  }
  private void UpdateMaterialInventory()
  {
    if (_activeRecipe == null)
      return;

    // The list is rebuilt from scratch on every call, so calling it again, as happens on load,
    // does not double-count.
    _requiredMaterials.ClearItems();

    //recipe
    foreach (var entry in _activeRecipe.IngredientsInventory.Items)
    {
      // IncrementItem adds up the quantities, so an item that shows up in several sources sums up.
      // For example, 5 from the recipe plus 3 from the smarts table at the chosen level gives 8.
      _requiredMaterials.IncrementItem(entry.Key, entry.Value);
    }

    //smarts
    if(_smartsPoints > 0)
    {
      foreach (var entry in _smartsMaterials.LevelToInventory(_smartsPoints).Items)
      {
        _requiredMaterials.IncrementItem(entry.Key, entry.Value);
      }
    }

    if (_muclesPoints > 0)
    {
      foreach (var entry in _musclesMaterials.LevelToInventory(_muclesPoints).Items)
      {
        _requiredMaterials.IncrementItem(entry.Key, entry.Value);
      }
    }

    if (_athleticsPoints > 0)
    {
      foreach (var entry in _athleticsMaterials.LevelToInventory(_athleticsPoints).Items)
      {
        _requiredMaterials.IncrementItem(entry.Key, entry.Value);
      }
    }
  }

  public void DeliverMaterials(GDColonist colonist)
  {
    // The whole required list is taken from the delivering colonist's inventory in a single call.
    colonist.Inventory.TakeItems(_requiredMaterials);
    _readyForMaterials = false;
    StartConstruction(); //this triggers a callback to colonist to go build
    CBMaterialsDelivered?.Invoke(this);
  }

  public void StartConstruction()
  {
    _constructing = true;
    _powerRequest.Active = true;
    // An existing coroutine is reused, so repeated starts from UpdateState do not stack extra
    // build loops.
    if (_buildRoutine == null)
      _buildRoutine = new YieldRoutine(UpdateConstruction());
    CBConstructionStarted?.Invoke(this);
  }
  public void StopConstruction(bool reset = true)
  {
    if(reset)
      ResetConstruction();

    _constructing = false;    
    _powerRequest.Active = false;
    CBConstructionFinished?.Invoke(this);
  }

  /// <summary>
  /// After a one-second delay, each second adds one progress tick and 0.1 damage to the parent, as
  /// long as a recipe exists, the flag is set, the parent is enabled and it has its needed
  /// resources. For example, a CraftTime of 30 takes about 30 qualifying seconds and 3.0 damage.
  /// The loop only exits if the parent is gone or destroyed.
  /// </summary>
  private IEnumerator UpdateConstruction()
  {
    yield return new YTWaitForSeconds(1.0f);

    while (true)
    {
      if (ParentAsEntity == null || ParentAsEntity.Destroyed)
        break;

      if(ActiveRecipe != null && _constructing && ParentAsEntity.Enabled && ParentAsEntity.HasNeededResources())
      {
        _buildProgress++;
        ParentAsEntity.TakeDamage(0.1f); //just wear out the assembler over time
        CBConstructing?.Invoke(this);

        // On completion, the colonist spawns before ResetConstruction clears _activeRecipe,
        // because SpawnColonist reads the output ID from that recipe.
        if (_activeRecipe != null && _buildProgress >= _activeRecipe.CraftTime)
        {
          _constructing = false;
          SpawnColonist();
          ResetConstruction();
          CBConstructionFinished?.Invoke(this);
        }
      }

      yield return new YTWaitForSeconds(1.0f);
    }    
  }

  private void SpawnColonist()
  {
    // The colonist spawns on the first walkable border cell, with only one spawn per build. If no
    // border cell is walkable, nothing spawns, although the caller still resets the order.
    foreach (var c in ParentAsEntity.BorderCells)
    {
      if(c.IsWalkable())
      {
        var colonist = Singleton<GameManager>.Instance.ColonistMgr.SpawnColonist(c, EColonistSpawnSource.RobotAssembler, _activeRecipe.OutputColonistID);
        colonist.Age = 1;
        // Clicking this notice selects the new colonist and moves the facility camera to its
        // position.
        GM.UIMgr.PushNotification("notice_world_robotconstructed", (GDNotifyEvent data, UIHUDNoticeButton button) =>
        {
          GM.SelectionMgr.SetSelectedClickEntity(colonist.ColonistEntity);
          GM.CameraMgr.FacilityCamController.SetPosition(colonist.ColonistEntity.Transform.Position);
        }, _parent.DisplayName, colonist.DisplayName);
        break;
      }
    }
  }
  //==============================================
  //==============================================

  //===[SERIALIZATION]============================
  //==============================================
  public override bool SetFromXml(XmlElement element)
  {
    if (!base.SetFromXml(element))
      return false;
    if (!XmlUtil.XmlNodeIntValue(element, "power_needed", out _powerNeeded))
      _powerNeeded = 0;
    return true;
  }
  public override void OnSaveGame(XmlWriter writer)
  {
    base.OnSaveGame(writer);

    WriteSaveStartElement(writer);
    writer.WriteElementString("construction", _constructing.ToString());
    writer.WriteElementString("cprogress", _buildProgress.ToString());
    writer.WriteElementString("rdy_mats", _readyForMaterials.ToString());
    // The recipe is written as an "arec" element that holds the recipe name as text, with the
    // three levels in attributes s, m and a.
    if (_activeRecipe != null)
    {
      writer.WriteStartElement("arec");
      writer.WriteAttributeString("s", _smartsPoints.ToString());
      writer.WriteAttributeString("m", _muclesPoints.ToString());
      writer.WriteAttributeString("a", _athleticsPoints.ToString());
      writer.WriteString(_activeRecipe.Name);
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
  }
  public override void OnLoadGame(XmlNode node)
  {
    base.OnLoadGame(node);

    var element = node as XmlElement;   

    if (!XmlUtil.XmlNodeBoolValue(element, "rdy_mats", out _readyForMaterials))
      _readyForMaterials = false;
    if (!XmlUtil.XmlNodeIntValue(element, "cprogress", out _buildProgress))
      _buildProgress = 0;

    //build recipe
    XmlNode prnode = element.SelectSingleNode("arec");
    if(prnode != null)
    {
      string recname = prnode.InnerXml;
      _activeRecipe = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDColonistRecipe>(recname);
      if(_activeRecipe != null)
      {
        int.TryParse(prnode.Attributes.GetNamedItem("s").Value, out _smartsPoints);
        int.TryParse(prnode.Attributes.GetNamedItem("m").Value, out _muclesPoints);
        int.TryParse(prnode.Attributes.GetNamedItem("a").Value, out _athleticsPoints);
        // The material list is recomputed from the loaded levels rather than read from the save.
        UpdateMaterialInventory();
      }
      else
      {
        ResetConstruction();
      }
    }
    else
    {
      ResetConstruction();
    }

    // Construction is resumed only when the saved flag is true; the existing coroutine is reused
    // or a new one is made.
    if (XmlUtil.XmlNodeBoolValue(element, "construction", out _constructing))
    {
      if(_constructing)
        StartConstruction();
    }
    else
    {
      _constructing = false;
    }
  }
  //==============================================
  //==============================================
}
