/*
 * Shows a water trap's status, efficiency and bait amount, together with its collected inventory,
 * in one section. Build binds to the CWaterTrap in _dataObject once and attaches a bait-amount
 * handler. That handler rewrites only the bait label and shows or hides it depending on whether a
 * bait item is set. Status and efficiency are computed only during Build.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

    class UISectionWaterTrap : UISectionContainer
    {
        CWaterTrap _waterTrap;

        UISectionItemText _statusLabel;
        UISectionItemText _efficiencyLabel;
        UISectionItemText _baitAmountLabel;

        public override void Build()
        {
            base.Build();

            if (_waterTrap == null)
            {
                _waterTrap = _dataObject as CWaterTrap;
                _waterTrap.CBBaitAmountChanged += OnBaitAmountChanged;
            }

            _statusLabel = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
            UpdateStatusLabel();

            _efficiencyLabel = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
            // EfficiencyPercent is scaled by 100 and rounded before it is passed to the translated
            // label: 0.874 gives 87.
            _efficiencyLabel.SetDescriptor(ExtString.Translate("uisecbaittrap.efficiency.label", Mathf.RoundToInt(_waterTrap.EfficiencyPercent * 100)));
            _efficiencyLabel.TooltipData.Type = ToolTipType.WordWrap;
            _efficiencyLabel.TooltipData.Text = ExtString.Translate("uisecbaittrap.efficiency.tt");

            _baitAmountLabel = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
            // BaitAmount is scaled the same way; the label stays hidden when the trap has no bait
            // item.
            _baitAmountLabel.SetDescriptor(ExtString.Translate("uisecbaittrap.baitinfo.label", Mathf.RoundToInt(_waterTrap.BaitAmount * 100)));
            _baitAmountLabel.TooltipData.Type = ToolTipType.WordWrap;
            _baitAmountLabel.TooltipData.Text = ExtString.Translate("uisecbaittrap.baitinfo.tt");
            if(_waterTrap.BaitItem == null)
            {
                _baitAmountLabel.Hide();
            }

            UISectionItemInventory trapInventory = _parentWin.AddItem(UISectionItemType.Inventory, this) as UISectionItemInventory;
            trapInventory.SetInventory(_waterTrap.TrapInventory);
            trapInventory.SetDescriptor(ExtString.Translate("uisecbaittrap.collectedinv.label"));
        }

        public override void Destroy()
        {
            base.Destroy();
            // The null check covers a Destroy that was not preceded by a Build that bound the
            // trap.
            if(_waterTrap != null)
                _waterTrap.CBBaitAmountChanged -= OnBaitAmountChanged;
        }

        private void UpdateStatusLabel()
        {
            // Offline takes priority. A missing parent entity, or one that GenUtil reports as not
            // operational, shows offline even when the trap is full; otherwise the status is full,
            // and failing that, working.
            if(_waterTrap.ParentAsEntity == null || !GenUtil.IsEntityOperational(_waterTrap.ParentAsEntity))
            {
                _statusLabel.SetDescriptor(ExtString.Translate("uisecbaittrap.status.label", ExtString.Translate("uisecbaittrap.status.offline.label")));
            }
            else if (_waterTrap.TrapFull)
            {
                _statusLabel.SetDescriptor(ExtString.Translate("uisecbaittrap.status.label", ExtString.Translate("uisecbaittrap.status.full.label")));
            }
            else
            {
                _statusLabel.SetDescriptor(ExtString.Translate("uisecbaittrap.status.label", ExtString.Translate("uisecbaittrap.status.working.label")));
            }
        }

        private void OnBaitAmountChanged(CWaterTrap trap, float baitAmount)
        {
            // The event's baitAmount argument is not used; the value is read from the trap itself.
            _baitAmountLabel.SetDescriptor(ExtString.Translate("uisecbaittrap.baitinfo.label", Mathf.RoundToInt(_waterTrap.BaitAmount * 100)));
            if(_waterTrap.BaitItem == null)
            {
                _baitAmountLabel.Hide();
            }
            else
            {
                _baitAmountLabel.Show();
            }
        }
    }
