/*
 * Shows a vehicle assembly in one of three layouts, chosen from the CVehicleAssembly bound as the
 * section's data. With no active recipe, it offers a dropdown of vehicle recipes, a description,
 * an ingredient grid and a create button. While constructing, it shows a progress bar and a cancel
 * button. Otherwise, it names the job role for the recipe's materials and shows the ingredient
 * grid and a cancel button. A materials delivery, or construction stopping or finishing, calls
 * Refresh, while progress events update the bar in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

    public class UISectionVehicleAssembly : UISectionContainer
    {
        /// <summary>
        /// _vehicleList and _vehicleDesc are assigned only in the no-active-recipe layout.
        /// UpdateVehicleInfo, OnCreateVehicleBtnClicked and the no-recipe path of
        /// UpdateMaterialGrid read them, so they depend on that layout having been built.
        /// </summary>
        UISectionItemDropdown _vehicleList = null;
        UISectionItemGrid _materialsGrid;
        UISectionItemText _vehicleDesc;
        UISectionItemGrid _vehicleDetails;
        UISectionItemProgress _vehicleProgress;
        CVehicleAssembly _vehicleAssembly;

        public override void Build()
        {
            base.Build();
            // The assembly is bound from _dataObject on the first Build only, so the
            // materials-delivered handler is attached once across rebuilds.
            if (_vehicleAssembly == null)
            {
                _vehicleAssembly = _dataObject as CVehicleAssembly;
                _vehicleAssembly.CBMaterialsDelivered += OnMaterialsDelivered;
            }

            // UpdateVehicleList must run before UpdateVehicleInfo, because the description and
            // grid read the dropdown's selected option.
            if (_vehicleAssembly.ActiveRecipe == null)
            {
                _vehicleList = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
                _vehicleList.SetDescriptor(ExtString.Translate("uisecvehicleass.type.label"));
                _vehicleList.DropDown.onValueChanged.AddListener(OnVehicleListChoice);
                _vehicleDesc = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
                _vehicleDesc.SetDescriptor(string.Empty);
                _materialsGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
                _materialsGrid.ShowProgress(false);
                _materialsGrid.SetDescriptor(ExtString.Translate("uisecvehicleass.materials.label"));
                UISectionItemButton btn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
                btn.SetDescriptor(ExtString.Translate("uisecvehicleass.create.button"));
                btn.OnButtonClick += OnCreateVehicleBtnClicked;
                UpdateVehicleList();
                UpdateVehicleInfo();
            }
            else if(_vehicleAssembly.Constructing)
            {
                // This layout applies when a recipe is active and Constructing is set.
                _parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor(ExtString.Translate("uisecvehicleass.constructinfo.label", _vehicleAssembly.ActiveRecipe.DisplayName));
                _vehicleProgress = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
                _vehicleProgress.SetProgress(_vehicleAssembly.ProgressPercent);
                // ProgressPercent is treated as a fraction: 0.426 × 100 = 42.6, which the N0
                // format shows as "43%".
                _vehicleProgress.SetInnerText(string.Format("{0:N0}%", _vehicleAssembly.ProgressPercent * 100.0f));
                _vehicleProgress.SetDescriptor(string.Empty);

                UISectionItemButton btnCancel = (_parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton);
                btnCancel.SetDescriptor(ExtString.Translate("uigen.cancel"));
                btnCancel.OnButtonClick += OnCancelCreateClicked;

                // These construction handlers are attached in this layout and removed in
                // OnConstructionStopped.
                _vehicleAssembly.CBConstructionProgress += OnConstructionProgress;
                _vehicleAssembly.CBConstructionFinished += OnConstructionStopped;
                _vehicleAssembly.CBConstructionStopped += OnConstructionStopped;
            }
            else
            {
                // The recipe is active but not constructing: the label names the job role looked
                // up by the recipe's ProfessionID, and the grid shows the active recipe's
                // ingredients.
                GDJobRole role = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDJobRole>(_vehicleAssembly.ActiveRecipe.ProfessionID, false);
                _parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor(ExtString.Translate("uisecrobotass.rdy_mats.label", role.DisplayName));
                _materialsGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
                _materialsGrid.ShowProgress(false);
                _materialsGrid.SetDescriptor(ExtString.Translate("uisecvehicleass.materials.label"));
                UpdateMaterialGrid();

                UISectionItemButton btnCancel = (_parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton);
                btnCancel.SetDescriptor(ExtString.Translate("uigen.cancel"));
                btnCancel.OnButtonClick += OnCancelCreateClicked;
            }
        }

        /// <summary>
        /// Nothing is rebuilt here directly; the section changes only when a subscribed assembly
        /// event calls Refresh.
        /// </summary>
        private void OnCancelCreateClicked(UISectionItemButton btn)
        {
            _vehicleAssembly.CancelConstruction();
        }

        /// <summary>
        /// Removing handlers that were never added, such as the construction ones outside the
        /// constructing layout, has no effect on C# delegates.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            _vehicleAssembly.CBConstructionProgress -= OnConstructionProgress;
            _vehicleAssembly.CBMaterialsDelivered -= OnMaterialsDelivered;
            _vehicleAssembly.CBConstructionFinished -= OnConstructionStopped;
            _vehicleAssembly.CBConstructionStopped -= OnConstructionStopped;
        }

        void OnMaterialsDelivered(CVehicleAssembly vehicleAssembler)
        {
            Refresh();
        }

        /// <summary>
        /// The index is ignored; UpdateVehicleInfo reads the selection back from the dropdown.
        /// </summary>
        private void OnVehicleListChoice(int idx)
        {
            UpdateVehicleInfo();
        }

        private void OnCreateVehicleBtnClicked(UISectionItemButton btn)
        {
            // The selected option's data holds the recipe Name, as stored by UpdateVehicleList.
            GDRecipe recipe = MF.Core.GM.DB.FindDataByType<GDRecipe>(_vehicleList.GetSelectedOption().data, false);

            // With debug on, the recipe's output vehicle is instanced and added to the planet map
            // at once, and no assembly is started. Otherwise assembly starts and Refresh is called
            // so the layout can follow the new recipe state.
            if (MF.Core.GM.DebugMgr.DebugOn)
            {
                GDVehicle vehicle = MF.Core.GM.DB.GetInstanceOf(recipe.OutputItemID, -1, true) as GDVehicle;
                if (vehicle != null)
                {
                    MF.Core.GM.PlanetMap.AddVehicleData(vehicle);
                }
            }
            else
            {
                _vehicleAssembly.StartAssembly(recipe.Name);
                Refresh();
            }
        }

        void UpdateVehicleInfo()
        {
            // If the dropdown is empty because no recipe passed the filter, the description and
            // grid are left untouched, since there is no option to look up.
            if (_vehicleList.OptionsCount == 0)
                return;

            GDRecipe recipe = MF.Core.GM.DB.FindDataByType<GDRecipe>(_vehicleList.GetSelectedOption().data, false);
            GDVehicle vehicle = MF.Core.GM.DB.FindDataByType<GDVehicle>(recipe.OutputItemID, false);
            _vehicleDesc.SetDescriptor(vehicle.Description);
            UpdateMaterialGrid();
        }

        void UpdateMaterialGrid()
        {
            Inventory invSource = null;
            // Without an active recipe, the ingredients come from the dropdown's selected recipe,
            // which needs the selection layout; with one, they come from the active recipe.
            if (_vehicleAssembly.ActiveRecipe == null)
            {
                GDRecipe recipe = MF.Core.GM.DB.FindDataByType<GDRecipe>(_vehicleList.GetSelectedOption().data, false);
                invSource = recipe.IngredientsInventory;
            }
            else
            {
                invSource = _vehicleAssembly.ActiveRecipe.IngredientsInventory;
            }

            // The grid is cleared first, so repeated calls, such as one per dropdown change,
            // replace the tiles instead of appending to them.
            _materialsGrid.ClearItems();
            foreach (KeyValuePair<string, int> pair in invSource.Items)
            {
                GDItem itemCmp = MF.Core.GM.DB.FindDataByType<GDItem>(pair.Key, false);
                // Ingredient keys that match no GDItem are skipped without a tile.
                if (itemCmp != null)
                {
                    // The tile is created with a null section and then placed in the grid, with
                    // its button disabled so it is display-only.
                    UISectionItemEntityItemQty qtyItem = _parentWin.AddItem(UISectionItemType.EntityItemQty, null) as UISectionItemEntityItemQty;
                    qtyItem.SetDescriptor(pair.Value.ToString());
                    qtyItem.SetIcon(itemCmp.SpriteIcon);
                    qtyItem.button.interactable = false;
                    qtyItem.TooltipData.Type = ToolTipType.WordWrap;
                    qtyItem.TooltipData.Text = itemCmp.TooltipText;
                    qtyItem.UpdateAvailabilityOutline(pair.Key, pair.Value);
                    qtyItem.ShowOutline();
                    _materialsGrid.AddGridItem(qtyItem);
                }
            }
        }

        private void UpdateVehicleList()
        {
            _vehicleList.ClearOptions();
            List<GDRecipe> recipes = MF.Core.GM.DB.FindGameDataByTag<GDRecipe>("vehicle_recipe");
            foreach (GDRecipe r in recipes)
            {
                // Recipes tagged "vehicle_recipe" that still need research are left out. Each
                // remaining option shows the output vehicle's name and icon and stores the recipe
                // Name as its data.
                if (r.NeedsResearchComplete)
                {
                    continue;
                }

                GDVehicle vehicle = MF.Core.GM.DB.FindDataByType<GDVehicle>(r.OutputItemID, false);
                _vehicleList.AddOption(vehicle.DisplayName, vehicle.SpriteIcon, r.Name);
            }
        }

        /// <summary>
        /// Lists the vehicle's attributes as icon-text tiles; if the vehicle has no CAttributes
        /// component or list, the grid is only cleared.
        /// </summary>
        public void UpdateVehicleDetails(GDVehicle vehicle)
        {
            _vehicleDetails.ClearItems();
            CAttributes attComp = vehicle.FindComponent<CAttributes>();
            if (attComp == null || attComp.List == null)
                return;

            // The values are applied and each attribute is updated with 1.0 before
            // CurrentValueFormatStr is read for the tile.
            vehicle.ApplyAttributeValues(attComp.List);
            foreach (GDAttribute attribute in attComp.List.Values)
            {
                attribute.Update(1.0f);
                UISectionItemIconText infoItem = _parentWin.AddItem(UISectionItemType.IconText, null) as UISectionItemIconText;
                infoItem.SetLeftIcon(attribute.SpriteIcon);

                // Attributes with at least one effector get their value wrapped in a green color
                // tag.
                if (attribute.Effectors.Count == 0)
                    infoItem.SetDescriptor(attribute.DisplayName + "\n" + attribute.CurrentValueFormatStr);
                else
                    infoItem.SetDescriptor(attribute.DisplayName + "\n<color=green>" + attribute.CurrentValueFormatStr + "</color>");

                infoItem.TooltipData.Type = ToolTipType.WordWrap;
                infoItem.TooltipData.Text = attribute.TooltipText;
                _vehicleDetails.AddGridItem(infoItem);
            }
        }

        /// <summary>
        /// The bar updates in place without a rebuild; a progress of 0.5 shows "50%".
        /// </summary>
        void OnConstructionProgress(CVehicleAssembly vehicleAssembly, float progress)
        {
            _vehicleProgress.SetProgress(progress);
            _vehicleProgress.SetInnerText(string.Format("{0:N0}%", progress * 100));
        }

        /// <summary>
        /// This handler serves both finished and stopped. It detaches the construction handlers
        /// first, then calls Refresh so the section can rebuild for the assembly's new state.
        /// </summary>
        void OnConstructionStopped(CVehicleAssembly vehicleAssembly)
        {
            _vehicleAssembly.CBConstructionProgress -= OnConstructionProgress;
            _vehicleAssembly.CBConstructionFinished -= OnConstructionStopped;
            _vehicleAssembly.CBConstructionStopped -= OnConstructionStopped;
            Refresh();
        }
    }
