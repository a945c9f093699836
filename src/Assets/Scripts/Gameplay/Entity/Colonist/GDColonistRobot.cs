/*
 * Robot colonist data. On creation it gets a generated name and a deep-mine flag chosen by its
 * data name, and it watches its power attribute and vehicle boarding to show or hide a no-power
 * hover icon. RecycledItems adds up the ingredients of the recipes that produce this robot plus
 * materials for its smarts, muscles and athletics levels, then scales each amount by a percentage.
 */
using System.Collections.Generic;
using UnityEngine;
using MF.Core;

public class GDColonistRobot : GDColonist
{
  private bool _canDeepMine;
  private bool _readyForRecycle;

  private GDAttribute _powerAttribute;

  public GDColonistRobot()
  {
  }

  public override void OnCreated()
  {
    base.OnCreated();

    // Unity's integer Random.Range excludes the max, giving 1–9999, padded to five digits: 42 →
    // "00042" → "Worker Z-00042".
    string o = Random.Range(1, 10000).ToString().PadLeft(5, '0');
    _age = 0;
    // Only the "bot_deepdriller" data name gets the Driller prefix and deep mining.
    if (_name == "bot_deepdriller")
    {
      _colonistName = string.Format("Driller Z-{0}", o);
      _canDeepMine = true;
    }
    else
    {
      _colonistName = string.Format("Worker Z-{0}", o);
      _canDeepMine = false;
    }

    _powerAttribute = Attributes.Get("c_power");
    // These subscriptions are removed again in Destroy.
    _powerAttribute.CBValueChanged += OnPowerAttributeValueChanged;

    PassengerData.CBBoarded += OnPassengerBoardStatusChanged;
    PassengerData.CBUnboarded += OnPassengerBoardStatusChanged;
  }

  public override void Destroy()
  {
    base.Destroy();

    if (_powerAttribute != null)
    {
      _powerAttribute.CBValueChanged -= OnPowerAttributeValueChanged;
      _powerAttribute = null;
    }

    if (PassengerData != null)
    {
      PassengerData.CBBoarded -= OnPassengerBoardStatusChanged;
      PassengerData.CBUnboarded -= OnPassengerBoardStatusChanged;
    }
  }

  private void OnPowerAttributeValueChanged(GDAttribute attribute, GDAttributeEffect effect,
      Enums.EAttrEffectTarget target,
      float value)
  {
    UpdatePowerHoverIcon();
  }

  private void OnPassengerBoardStatusChanged(CVehiclePassenger passengerData)
  {
    UpdatePowerHoverIcon();
  }

  private void UpdatePowerHoverIcon()
  {
    // The icon shows only while in the facility with power below the action threshold. Boarding
    // changes re-run this check because they can change IsInFacility.
    if (IsInFacility && _powerAttribute.CurrentPercent < _powerAttribute.ActionThreshold)
    {
      GM.UIMgr.AddEntityHoverIcon(ColonistEntity, "ui_ehi_nopower");
    }
    else
    {
      GM.UIMgr.RemoveEntityHoverIcon(ColonistEntity, "ui_ehi_nopower");
    }
  }

  public bool ReadyForRecycle
  {
    get { return _readyForRecycle; }
    set { _readyForRecycle = value; }
  }

  public Inventory RecycledItems(float percent)
  {
    Inventory inventory = new Inventory();
    List<GDColonistRecipe> recipeTypes = Singleton<GameManager>.Instance.GameDataDB
        .FindAllOfType<GDColonistRecipe>();
    // Every recipe whose output is this robot's data name adds its full ingredient list.
    foreach (var recipeType in recipeTypes)
    {
      if (recipeType.OutputColonistID == _name)
      {
        inventory.IncrementItems(recipeType.IngredientsInventory);
      }
    }

    // smarts materials
    GDAttrConstructMaterials am = Singleton<GameManager>.Instance.GameDataDB
        .FindDataByType<GDAttrConstructMaterials>("robo_smarts_mattable");
    if (am != null)
    {
      // Attribute levels are truncated to int before the material table lookup.
      inventory.IncrementItems(am.LevelToInventory((int) Smarts.CurrentRaw));
    }

    // muscle materials
    GDAttrConstructMaterials as01 = Singleton<GameManager>.Instance.GameDataDB
        .FindDataByType<GDAttrConstructMaterials>("robo_muscles_mattable");
    if (as01 != null)
    {
      inventory.IncrementItems(as01.LevelToInventory((int) Muscles.CurrentRaw));
    }

    // athletic materials
    GDAttrConstructMaterials at = Singleton<GameManager>.Instance.GameDataDB
        .FindDataByType<GDAttrConstructMaterials>("robo_athletics_mattable");
    if (at != null)
    {
      inventory.IncrementItems(at.LevelToInventory((int) Athletics.CurrentRaw));
    }

    // Loops over a snapshot of the keys so SetItemQty can change the inventory. Each quantity
    // becomes max(1, trunc(v × percent)), e.g. 7 at 0.5 → 3 and 1 at 0.5 → 1, so no item drops to
    // zero.
    List<string> copiedKeys = new List<string>(inventory.Items.Keys);
    foreach (var k in copiedKeys)
    {
      var v = inventory.ItemQuantity(k);
      inventory.SetItemQty(k, Mathf.Max(1, (int) (v * percent)));
    }

    return inventory;
  }

  public bool CanDeepMine
  {
    get { return _canDeepMine; }
  }
}
