/*
 * Shows a surface harvestable's resource name and icon, followed by one amount row per resource
 * depth. Each row is stored by depth in _amountLabels, so the amount-changed callback rewrites
 * only the matching row.
 */
using MF.Core;
using System.Collections.Generic;
using UnityEngine;

public class UISectionSurfaceHarvestable : UISectionContainer
{
  private CSurfaceHarvestable _harvestable;

  private Dictionary<Enums.ESurfaceResDepth, UISectionItemText> _amountLabels;

  public UISectionSurfaceHarvestable() { }

  public override void Build()
  {
    base.Build();

    if (_harvestable == null)
    {
      _harvestable = _dataObject as CSurfaceHarvestable;
    }

    // A new dictionary on each Build means no labels from an earlier build are updated.
    _amountLabels = new Dictionary<Enums.ESurfaceResDepth, UISectionItemText>();

    GDItem item = GM.DB.FindDataByType<GDItem>(_harvestable.ResourceID);
    UISectionItemIconText icon = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
    icon.SetDescriptor(item.DisplayName);
    icon.SetLeftIcon(item.SpriteIcon);
    int i = 0;

    foreach (KeyValuePair<Enums.ESurfaceResDepth, int> resAmount in _harvestable.ResourceAmounts)
    {
      // A separator goes before the first row and after every row. With two depths this gives
      // separator, row, separator, row, separator.
      if (i == 0)
      {
        _parentWin.AddSeparator(this);
      }
      UISectionItemText text = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
      text.SetDescriptor(ExtString.Translate("uisecsurfharvestable.resource.label", resAmount.Key.ToString(), resAmount.Value.ToString()));

      _amountLabels.Add(resAmount.Key, text);
      _parentWin.AddSeparator(this);
      i += 1;
    }

    _harvestable.CBResourceAmountChanged += OnResourceAmountsChanged;
  }

  public override void Destroy()
  {
    base.Destroy();
    _harvestable.CBResourceAmountChanged -= OnResourceAmountsChanged;
  }

  private void OnResourceAmountsChanged(Enums.ESurfaceResDepth depth, int amount)
  {
    // A change for a depth that had no row at build time is ignored.
    if (_amountLabels.ContainsKey(depth))
    {
      _amountLabels[depth].SetDescriptor(ExtString.Translate("uisecsurfharvestable.resource.label", depth.ToString(), amount.ToString()));
    }
  }
}
