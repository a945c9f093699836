/*
 * Manages a crafting station's queue of orders: it decides which order can be worked next, applies
 * work per call, and removes orders once they finish. NextCraftableItem goes round-robin from a
 * stored index, and an item counts as craftable only if it is ready, its ingredients exist in the
 * world and pickup orders can be made to the free "craft" interact spot. CraftItem adds work that
 * scales with room efficiency, moves the index on when a cycle completes, damages the station and
 * removes orders that are used up. The recipe groups, animation and audio IDs and power draw come
 * from entity XML, and the queue is saved and loaded as a list of CraftQueueItem records.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using MF.Core;
using Debug = UnityEngine.Debug;

public class CCraftQueue : EntityComponent
{
  //=====[MEMBERS]================================
  //==============================================
  private List<GDRecipe> _recipes;
  private List<CraftQueueItem> _recipeQueue;
  private string _actionTag;
  private string _animClipName;
  private string _attachmentID;
  private string _audioId;

  private List<string> _recipeGroups;
  private PowerConsumptionRequest _powerRequest;
  private int _powerNeeded;
  /// <summary>
  /// This is the position where NextCraftableItem starts its search, and CraftItem moves it forward
  /// after each finished cycle so other orders get a turn.
  /// </summary>
  private int _craftQueueIndex;
  private GDAttribute _attrDoubleOutputChance;

  public System.Action<GDRecipe, CCraftQueue> OnRecipeCrafted;
  public System.Action<CCraftQueue, CraftQueueItem> CBCraftItemRemoved;
  
  //=====[CONSTRUCTOR]============================
  //==============================================
  public CCraftQueue()
  {
    _updateFrequency = Enums.CUpdateFrequency.Medium;
    _recipeGroups = new List<string>();
    _craftQueueIndex = 0;
  }
  //==============================================
  //==============================================

  //=====[ACCESSORS]==============================
  //==============================================
  public override string SectionUIClass { get { return "UISectionCraftQueue"; } }
  public override string SectionUIHeaderStrID { get { return "uisecheader.crafting"; } }
  
  /// <summary>
  /// An item that is already queued is ignored.
  /// </summary>
  public void AddCraftQueueItem(CraftQueueItem item)
  {
    if(_recipeQueue.Contains(item))
      return;
    _recipeQueue.Add(item);
  }
  /// <summary>
  /// The removal callback fires and the item is destroyed even if it was not in the queue. Destroy
  /// clears its recipe and callbacks, so the item can no longer be used.
  /// </summary>
  public void RemoveCraftItem(CraftQueueItem cqItem)
  {
    if(_recipeQueue.Contains(cqItem))
      _recipeQueue.Remove(cqItem);

    CBCraftItemRemoved?.Invoke(this, cqItem);
    cqItem.Destroy();
    cqItem = null;
  }
  //by recipe...for trashing the extra queue items left over
  public void RemoveCraftItem(GDRecipe recipe)
  {    
    foreach(var item in _recipeQueue)
    {
      if (item.Recipe == recipe)
      {
        // Breaking right after Remove is required, because continuing the foreach over a list that
        // has changed would throw. Only the first matching item is removed, without a callback or
        // Destroy.
        _recipeQueue.Remove(item);
        break;
      }
    }
  }

  public List<GDRecipe> Recipes
  {
    get
    {
      if(_recipes == null)
      {
        _recipes = new List<GDRecipe>();       
      }

      // This fills from the data DB whenever the list is empty. If no recipe matches the groups,
      // the scan repeats on every access. A recipe is added once for each matching group entry.
      if(_recipes.Count == 0)
      {
        var allRecipes = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDRecipe));
        foreach (var rec in allRecipes)
        {
          if (rec is GDRecipe)
          {
            var recipe = rec as GDRecipe;

            foreach (string recipeGroupStr in _recipeGroups)
            {
              if (recipe.Group == recipeGroupStr)
              {
                _recipes.Add(recipe);
              }
            }
          }
        }
      }
      return _recipes;
    }
  }
  public List<CraftQueueItem> RecipeQueue { get { return _recipeQueue; } }
  public bool HasCraftItem(CraftQueueItem craftItem) { return _recipeQueue.Contains(craftItem); }
  public CraftQueueItem GetRecipeQueueItem(GDRecipe recipe)
  {
    foreach (var item in _recipeQueue)
    {
      if (item.Recipe == recipe)
        return item;
    }
    return null;
  }
  /// <summary>
  /// The method returns the first item in queue order that passes all three checks, or null if none
  /// do. The stored round-robin index is neither read nor changed.
  /// </summary>
  public CraftQueueItem HasCraftableQueueItem()
  {
    if (_recipeQueue.Count == 0)      
      return null;

    //look to see if we _can_ craft any item
    foreach (var qItem in _recipeQueue)
    {
      if (!qItem.ReadyToCraft())
        continue;

      //check resources
      if (!GM.InventoryMgr.ItemsExistInWorld(qItem.IngredientsInventory))
        continue;

      //check reachable
      var closestCell = ItemMoveOrderUtility.PickupOrdersFor(WorkPosition(), qItem.IngredientsInventory);
      if (closestCell == null)
        continue;

      return qItem;
    }
    return null;
  }
  public CraftQueueItem NextCraftableItem()
  {
    if (_recipeQueue.Count == 0)
    {
      _craftQueueIndex = 0;
      return null;
    }

    // The index can point past the end after items are removed, so it wraps back to zero.
    if(_craftQueueIndex >= _recipeQueue.Count)
      _craftQueueIndex = 0;

    //check current value first
    if(_recipeQueue[_craftQueueIndex].ReadyToCraft())
    {
      //check resources
      if (GM.InventoryMgr.ItemsExistInWorld(_recipeQueue[_craftQueueIndex].IngredientsInventory))
      {
        //check reachable
        var closestCell = ItemMoveOrderUtility.PickupOrdersFor(WorkPosition(), _recipeQueue[_craftQueueIndex].IngredientsInventory);
        if (closestCell != null)
        {
          return _recipeQueue[_craftQueueIndex];
        }
      }
    }

    //look for new work, if only 1 item in recipe queue, then we are done here    
    if (_recipeQueue.Count == 1)
      return null;

    // The search runs from the item after the index, wraps at the end and stops on reaching the
    // index again. For example, with 3 items and index 2 it checks 0, then 1, then stops at 2. The
    // index moves only when a craftable item is found.
    int start = _craftQueueIndex + 1;
    for(int i = start; i != _craftQueueIndex; ++i)
    {
      if (i >= _recipeQueue.Count)
        i = 0;

      if (i == _craftQueueIndex)
        break;

      if (_recipeQueue[i].ReadyToCraft())
      {
        //check resources
        if (GM.InventoryMgr.ItemsExistInWorld(_recipeQueue[i].IngredientsInventory))
        {
          //check reachable
          var closestCell = ItemMoveOrderUtility.PickupOrdersFor(WorkPosition(), _recipeQueue[i].IngredientsInventory);
          if (closestCell != null)
          {
            _craftQueueIndex = i;
            return _recipeQueue[_craftQueueIndex];
          }
        }
      }
    }

    return null;
  }
  public string ActionTag { get { return _actionTag; }}
  public string AnimClipName { get { return _animClipName; } }
  public string AttachmentID { get { return _attachmentID; } }
  public string AudioId { get { return _audioId; } }
  //==============================================
  //==============================================

  //===[COMP INTERETCE]===========================
  //==============================================

  public override void OnAddedToEntity()
  {
    _recipes = new List<GDRecipe>();
    _recipeQueue = new List<CraftQueueItem>();
  }
  public override void OnRemovedFromEntity(GameData OldParent)
  {
    base.OnRemovedFromEntity(OldParent);

    CBCraftItemRemoved = null;
  }
  public override void OnParentEntityLoaded() {
    base.OnParentEntityLoaded();
    _powerRequest = GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded);
  }
  public override void OnParentEntityCreated()
  {
    base.OnParentEntityCreated();
    if (Parent.IsTemplateObject)
      return;

    _attrDoubleOutputChance = Parent.AddOrGetAttribute("ccraftqueue_doubleoutputchance");

    _powerRequest = GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded);
  }
  
  public void StartCrafting()
  {
    _powerRequest.Active = true;
  }
  public void EndCrafting()
  {
    _powerRequest.Active = false;
  }
  public bool CraftItem(CraftQueueItem itemToCraft, int numToCraft)
  {
    if (itemToCraft == null)
      return false;
    
    if(!HasCraftItem(itemToCraft))
      return false;

    // Work per call is 0.25 with no room. In a room it is Lerp(0.25, 1, efficiency), so an
    // efficiency of 0.5 gives 0.625.
    float amt = 0.25f;

    //check for rooms here.
    var room = GM.RoomMgr.GetRoomAtCell(ParentAsEntity.PrimaryCell);
    if (room != null)
      amt = Mathf.Lerp(0.25f, 1.0f, room.Efficiency);

    // AddWork returns true only when a full craft cycle completes.
    if (itemToCraft.AddWork(amt, numToCraft))
    {
      _craftQueueIndex++;

      var gditem = GM.DB.FindDataByType<GDItem>(itemToCraft.Recipe.OutputItemID);
      if (gditem != null)
        GM.UIMgr.SpawnPopIcon(gditem.SpriteIcon, ParentAsEntity);

      ParentAsEntity.TakeDamage(1);

      // Only CraftX items count down to zero. Items of other types keep their Count and stay
      // queued.
      if(itemToCraft.Count <= 0)
      {
        PostCompleteOrderNotice(itemToCraft);
        RemoveCraftItem(itemToCraft);
      }
      return true;
    }
    return false;
  }

  public bool GotDoubleOutputBonus()
  {
    // The chance attribute is read as a percentage, so a Current of 15 gives about a 15% chance of
    // double output.
    float chanceValue = UnityEngine.Random.value * 100.0f;
    if (chanceValue < _attrDoubleOutputChance.Current)
    {
      return true;
    }
    return false;
  }

  private void PostCompleteOrderNotice(CraftQueueItem cqItem)
  {
    GM.UIMgr.PushNotification("notice_world_craftitemcomplete", cqItem.Recipe.SpriteIcon, (GDNotifyEvent data, UIHUDNoticeButton button) =>
    {
      GM.SelectionMgr.SetSelectedClickEntity(ParentAsEntity);
      GM.CameraMgr.FacilityCamController.SetPosition(ParentAsEntity.Transform.Position);
    }, ParentAsEntity.DisplayName, cqItem.Recipe.DisplayName);
  }

  public CInteractSpot WorkInteractSpot()
  {
    var intspots = ParentAsEntity.GetInteractSpots();
    foreach (var intspot in intspots)
    {
      // This returns the first "craft" spot that is not reserved, or null if all of them are
      // reserved or absent.
      if (!intspot.Reserved && intspot.UniqueName == "craft")
        return intspot;
    }
    return null;
  }

  public Vector3 WorkPosition()
  {
    var intspot = WorkInteractSpot();
    if (intspot != null)
      return intspot.PointPosition;
    // When there is no free spot, the invalid grid position is returned in place of a real point.
    return ExtVector3.InvalidGridPos();
  }
  //==============================================
  //==============================================

  //============[SERIALIZATION]===================
  //==============================================
  public override bool SetFromXml(XmlElement element)
  {
    if (!base.SetFromXml(element))
      return false;

    XmlElement recipeGroup = element.SelectSingleNode("recipe_group") as XmlElement;

    // The recipe groups are separated by '|' and are appended, so each matching recipe is included
    // in Recipes.
    if (recipeGroup != null)
      _recipeGroups.AddRange(recipeGroup.InnerXml.Trim().Split('|'));

    XmlElement actiontag = element.SelectSingleNode("action_tag") as XmlElement;
    if (actiontag != null)
      _actionTag = actiontag.InnerXml.Trim();

    XmlElement animname = element.SelectSingleNode("anim_name") as XmlElement;
    if (animname != null)
      _animClipName = animname.InnerXml.Trim();

    XmlElement attachmentid = element.SelectSingleNode("attachment_id") as XmlElement;
    if (attachmentid != null)
      _attachmentID = attachmentid.InnerXml.Trim();

    XmlElement audioid = element.SelectSingleNode("audio_craft_loop") as XmlElement;
    if (audioid != null)
      _audioId = audioid.InnerXml.Trim();

    //power
    if (!XmlUtil.XmlNodeIntValue(element, "power_needed", out _powerNeeded))
      _powerNeeded = 0;

    return true;
  }

  public override void OnSaveGame(XmlWriter writer)
  {
    base.OnSaveGame(writer);

    WriteSaveStartElement(writer);
    // Each queue entry is written inside its own "qrec" element under "cq".
    writer.WriteStartElement("cq");
    foreach (var qitem in _recipeQueue)
    {
      writer.WriteStartElement("qrec");
      qitem.OnSaveGame(writer);
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  public override void OnLoadGame(XmlNode node)
  {
    base.OnLoadGame(node);

    var element = node as XmlElement;

    var nodelist = element.SelectSingleNode("cq");
    if (nodelist.ChildNodes.Count > 0)
    {
      var ls = nodelist.SelectNodes("descendant::qrec");
      foreach (XmlNode l in ls)
      {
        var newItem = new CraftQueueItem();
        newItem.OnLoadGame(l);
        // Entries saved without an ingredient inventory are dropped and not queued.
        if (newItem.IngredientsInventory == null)
          continue;
        _recipeQueue.Add(newItem);
      }
    }
  }
  //==============================================
  //==============================================
}
