/*
 * Holds one crafting order: a recipe, the ingredient item picked for each recipe slot, a quantity
 * and a mode, along with work progress. SetRecipe sizes the ingredient slots, and once each slot
 * has a name, Apply turns them into an ingredient inventory. The owning queue then calls AddWork
 * until a cycle completes. In CraftX mode Count falls with each finished craft, while the other
 * mode treats Count as a target stock level checked against world quantities.
 */
using System.Xml;
using MF.Core;
using Debug = UnityEngine.Debug;

public class CraftQueueItem
{
  /// <summary>
  /// Holds one item name per recipe ingredient slot, in the same order as the recipe's Slots.
  /// </summary>
  public string[] Ingredients = null;
  public Inventory IngredientsInventory = null;
  public bool Paused = false;
  public CraftQueueItemType Type = CraftQueueItemType.CraftX;
  public bool DeliverToStorage = false;
  public float WorkProgress = 0.0f;
  public int Count = 0;

  public System.Action<CraftQueueItem, float> CBWorkAmountChanged = null;
  public System.Action<CraftQueueItem> CBItemCrafted = null;

  //================================[ constructor ]==========================
  //=========================================================================
  public CraftQueueItem()
  {
    Recipe = null;
    Paused = false;
    DeliverToStorage = false;
    Type = CraftQueueItemType.CraftX;
    WorkProgress = 0.0f;
    Count = 0;
  }

  public GDRecipe Recipe { get; private set; }

  public void Destroy()
  {
    Recipe = null;
    CBWorkAmountChanged = null;
    CBItemCrafted = null;
  }

  //==============================[ getters / setters ]======================
  public void SetRecipe(GDRecipe recipe)
  {
    Recipe = recipe;
    // The slot array starts out empty, with one null entry per ingredient slot to be filled in
    // later.
    Ingredients = new string[Recipe.Ingredients.NumIngredientItems];
  }

  //=================================[ actions ]=============================
  public bool IngredientsAssigned()
  {
    if (Recipe == null)
      return false;

    //check for the same amount
    if (Recipe.Ingredients.NumIngredientItems != Ingredients.Length)
      return false;

    for (int i = 0; i < Recipe.Ingredients.NumIngredientItems; i++)
    {
      if (string.IsNullOrEmpty(Ingredients[i]))
        return false;
    }

    return true;
  }
  /// <summary>
  /// Expects every slot to hold a valid item name (see IngredientsAssigned). Each slot's quantity
  /// comes from that slot's rule for the chosen item, and the result replaces any earlier contents.
  /// </summary>
  public void Apply()
  {
    if (IngredientsInventory == null)
      IngredientsInventory = new Inventory();
    else
      IngredientsInventory.ClearItems();

    for (int i = 0; i < Ingredients.Length; i++)
    {
      GDItem item = GM.DB.FindDataByType<GDItem>(Ingredients[i]);
      var num = Recipe.Ingredients.Slots[i].SlotQuantity(item);
      IngredientsInventory.IncrementItem(item.Name, num);
    }
  }
  public bool ReadyToCraft()
  {
    if(Paused || Count == 0)
      return false;
    return NumToCraft() > 0;
  }
  /// <summary>
  /// In CraftX mode this is the remaining count. Otherwise it is the shortfall against a target, so
  /// Count 10 with 4 in the world gives 6, and 12 in the world gives 0.
  /// </summary>
  public int NumToCraft()
  {
    if (Type == CraftQueueItemType.CraftX)
      return Count;

    var inWorld = GM.InventoryMgr.ItemQuantityInWorld(Recipe.OutputItemID);

    if (inWorld > Count)
      return 0;

    return Count - inWorld;
  }

  public float WorkProgressPercent { get { return WorkProgress / Recipe.CraftTime; } }
  public bool AddWork(float workAmt, int numBeingCrafted)
  {
    WorkProgress += workAmt;

    CBWorkAmountChanged?.Invoke(this, WorkProgressPercent);

    // Progress resets to zero instead of carrying over, so any overshoot is lost. For example,
    // 9.75 + 0.5 against a CraftTime of 10 completes the cycle and leaves 0.
    if (WorkProgress >= Recipe.CraftTime)
    {
      WorkProgress = 0.0f;

      if (Type == CraftQueueItemType.CraftX)
        Count -= numBeingCrafted;

      CBItemCrafted?.Invoke(this);
      return true;
    }

    return false;
  }

  //============[SERIALIZATION]=========================
  public void OnSaveGame(XmlWriter writer)
  {
    writer.WriteElementString("recipe", Recipe.Name);
    writer.WriteElementString("qty", Count.ToString());
    writer.WriteElementString("type", ((int)Type).ToString());
    writer.WriteElementString("p", Paused.ToString());
    writer.WriteElementString("deliver", DeliverToStorage.ToString());
    // An ingredient inventory is required at save time, which Apply or a loaded "inv" element
    // provides.
    IngredientsInventory.OnSaveGame(writer);
  }

  public void OnLoadGame(XmlNode node)
  {
    var element = node as XmlElement;

    string recipeName;
    if (XmlUtil.XmlNodeStringValue(element, "recipe", out recipeName))
      Recipe = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDRecipe>(recipeName);

    // If no quantity was saved, the item defaults to 1.
    if (!XmlUtil.XmlNodeIntValue(element, "qty", out Count))
      Count = 1;

    if (XmlUtil.XmlNodeEnumValue(element, "type", typeof(CraftQueueItemType), out object type))
      Type = (CraftQueueItemType)type;

    if (!XmlUtil.XmlNodeBoolValue(element, "p", out Paused))
      Paused = false;

    if (!XmlUtil.XmlNodeBoolValue(element, "deliver", out DeliverToStorage))
      DeliverToStorage = false;

    var invnode = element.SelectSingleNode("inv");
    if (invnode != null)
    {
      IngredientsInventory = new Inventory();
      IngredientsInventory.OnLoadGame(invnode);

      // The slot names are rebuilt from the loaded inventory's keys, one for each distinct item,
      // in the order the inventory lists them.
      Ingredients = new string[IngredientsInventory.Items.Count];
      int i = 0;
      foreach (var pair in IngredientsInventory.Items)
      {
        this.Ingredients[i] = pair.Key;
        i++;
      }
    }
  }
}
