/*
 * Fills the build menu's info panel for one GameData by adding text, icon, separator and grid
 * items to the parent window in a fixed order. Unresearched items show only a title, description
 * and the list of required research. Others show their stats, then a Requires block with the
 * floor, resource consumption and construction items. Each block appears only when the matching
 * component or property exists, so the panel's length depends on the data.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIHUDBuildItemInfoSection : UISectionContainer
{
	private UISectionItemButton _buildBtn;

	public UIHUDBuildItemInfoSection()
	{
	}

	public override void Build()
	{
		base.Build();

		GameData gd = _dataObject as GameData;
		// SetData(null) from the build menu lands here and leaves the section with nothing but
		// what base.Build added.
		if (gd == null) { return; }

		HideHeader();

		// Description - Title
		UISectionItemText descText = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		descText.SetDescriptor(gd.DisplayName);
		descText.Text.fontSize = 16;
		descText.Text.fontStyle = TMPro.FontStyles.Bold;

		_parentWin.AddItem(UISectionItemType.Separator, this);

		// Tag: Cap Of 1
		CBuildable cbuild = gd.FindComponent<CBuildable>();
		// cbuild is reused further down for the construction cost grid.
		if(cbuild != null && cbuild.MaxAllowedPlaced)
		{
			_parentWin.AddItem(UISectionItemType.Text, this)
				.SetDescriptor("Maximum Placed");
		}

		// Description
		UISectionItemText desc = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		desc.SetDescriptor(gd.Description);
		desc.Text.fontStyle = TMPro.FontStyles.Italic;

		// While research is pending this branch replaces every stat, requirement and cost row, so
		// those rows appear only once research is complete.
		if (gd.NeedsResearchComplete)
		{
			UISectionItemText reqResearchText = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
			reqResearchText.SetDescriptor(ExtString.Translate("iusecbuildinfo.req_research.label"));
			reqResearchText.SetColor(Color.red);

			foreach (var research in gd.RequiredResearch)
			{
				UISectionItem resText = _parentWin.AddItem(UISectionItemType.Text, this);
				resText.SetDescriptor(research.DisplayName);
			}
		}
		else
		{
			// Decor
			CDecorProvider decorComp = gd.FindComponent<CDecorProvider>();
			// A zero bonus adds no row; otherwise the bonus is scaled to a percentage, so 0.15 is
			// passed to the translator as 15.
			if (decorComp != null && decorComp.DecorBonus != 0f)
			{
				UISectionItemIconText decor = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
				decor.SetDescriptor(ExtString.Translate("iusecbuildinfo.decor.label", decorComp.DecorBonus * 100f));
				decor.SetLeftIcon(Singleton<GameManager>.Instance.UIMgr.GetSprite("StructCat", "IconCatFurniture"));
				decor.HideRightcon();
			}

			// Currency Cap
			List<CCurrencyCapProvider> currCaps = gd.FindComponents<CCurrencyCapProvider>();
			if (currCaps != null && currCaps.Count > 0)
			{
				foreach (var currCap in currCaps)
				{
					// A cap whose currency id is not found is skipped without adding a row.
					GDCurrency curr = MF.Core.GM.DB.FindDataByType<GDCurrency>(currCap.CurrencyId, false);
					if (curr == null) { continue; }

					UISectionItemIconText currCapText = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
					currCapText.SetDescriptor(ExtString.Translate("iusecbuildinfo.currencycap.label", curr.DisplayName, currCap.Amount));
					currCapText.SetLeftIcon(curr.SpriteIcon);
				}
			}

			// Colonist Cap
			List<CColonistCapProvider> colonistCaps = gd.FindComponents<CColonistCapProvider>();
			if (colonistCaps != null && colonistCaps.Count > 0)
			{
				foreach (var currCap in colonistCaps)
				{
					GDColonistGroup curr = MF.Core.GM.DB.FindDataByType<GDColonistGroup>(currCap.ColonistGroupId, false);
					if (curr == null) { continue; }

					UISectionItemIconText colCapText = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
					colCapText.SetDescriptor(ExtString.Translate("iusecbuildinfo.colonistcap.label", curr.DisplayName, currCap.Amount));
					colCapText.SetLeftIcon(curr.SpriteIcon);
				}
			}

			// Inventory
			if (gd is EStorageContainer)
			{
				// Only storage containers are checked; a container without a CInventory adds no
				// capacity row.
				CInventory inventoryComp = gd.FindComponent<CInventory>();

				if (inventoryComp != null)
				{
					UISectionItemIconText invText = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
					invText.SetDescriptor(ExtString.Translate("iusecbuildinfo.invcapacity.label", inventoryComp.MaxItems));
					invText.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconVehicleCargo"));
				}
			}

			// Creators
			List<CElectricCreator> creatorComps = gd.FindComponents<CElectricCreator>();
			if (creatorComps.Count > 0)
			{
				// One row per creator component, so an item with two generators lists two power
				// lines.
				foreach (var comp in creatorComps)
				{
					UISectionItemIconText creator = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
					var sName = ExtString.Translate("uirestype.power.name");
					var sUnit = ExtString.Translate("uirestype.power.unit");
					creator.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconPower"));
					creator.HideRightcon();

					creator.SetDescriptor(string.Format("{0} +{1}", sName, ExtNumber.PowerToWattageFormat(comp.MaxOutputAmount), sUnit));
				}
			}

			// Electric Storage
			List<CElectricStorage> electStoreComps = gd.FindComponents<CElectricStorage>();
			if (electStoreComps.Count > 0)
			{
				foreach (var comp in electStoreComps)
				{
					UISectionItemIconText electStoreText = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
					var sName = ExtString.Translate("uirestype.powerstorage.name");
					var sUnit = ExtString.Translate("uirestype.power.unit");
					electStoreText.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconPower"));
					electStoreText.HideRightcon();

					// Storage rows show the maximum stored amount without the plus sign used for
					// creators.
					electStoreText.SetDescriptor(string.Format("{0} {1}", sName, ExtNumber.PowerToWattageFormat(comp.MaxStorageAmount), sUnit));
				}
			}

			// Resource Gens
			List<CResourceGen> resourceGens = gd.FindComponents<CResourceGen>();
			if (resourceGens.Count > 0)
			{
				foreach (var comp in resourceGens)
				{
					UISectionItemIconText resGenText = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
					// The lookup keys come from the lowercased enum name: a resource type named
					// Oxygen uses uirestype.oxygen.name and uirestype.oxygen.unit.
					var sName = Singleton<GameManager>.Instance.LanguageMgr.GameString($"uirestype.{comp.ResourceType.ToString().ToLower()}.name");
					var sUnit = Singleton<GameManager>.Instance.LanguageMgr.GameString($"uirestype.{comp.ResourceType.ToString().ToLower()}.unit");
					resGenText.SetLeftIcon(comp.SpriteIcon);
					resGenText.HideRightcon();

					// With those strings and a MaxResourceOutput of 2, the row reads "<name>
					// +2<unit>/s".
					resGenText.SetDescriptor(string.Format("{0} +{1}{2}/s", sName, comp.MaxResourceOutput, sUnit));
				}
			}

			// Beds
			if (gd is EBed)
			{
				EBed bed = gd as EBed;
				// Hours to fill 100 energy: with EnergyRefillRate 0.5 and HourLengthInRealSeconds
				// 60, 100 / 30 ≈ 3.33 rounds to 3.
				int numHoursToSleep = Mathf.RoundToInt(100f / (bed.EnergyRefillRate * MF.Core.GM.TimeMgr.HourLengthInRealSeconds));

				UISectionItemIconText sleepTimeText = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
				sleepTimeText.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconSleepZ"));
				sleepTimeText.SetDescriptor(ExtString.Translate("uisecbuildinfo.sleeptime.label", numHoursToSleep));
			}

			// Entity
			if (gd is GameEntity)
			{
				GameEntity entity = gd as GameEntity;
				UISectionItemIconText sizeText = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
				sizeText.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconSize"));
				// Size is shown as its x and y values through the translated label.
				sizeText.SetDescriptor(ExtString.Translate("iusecbuildinfo.sizeinfo.label", entity.Size.x, entity.Size.y));
			}

			// Separator
			_parentWin.AddItem(UISectionItemType.Separator, this);

			// Requires
			UISectionItemText reqText = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
			reqText.Text.fontStyle = TMPro.FontStyles.Bold;
			reqText.Text.fontSize = 14;
			// The Requires label is added even if no floor, consumption or cost row follows it.
			reqText.SetDescriptor(ExtString.Translate("iusecbuildinfo.requires.label"));

			string floorName = gd.GetPropertyValue<string>("required_floor");
			if (!string.IsNullOrEmpty(floorName))
			{
				// required_floor names an EFloor; an empty value or a name not found adds no row.
				GameData floorGD = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<EFloor>(floorName, false);
				if (floorGD != null)
				{
					UISectionItemIconText reqIcon = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
					reqIcon.SetLeftIcon(floorGD.SpriteIcon);
					reqIcon.HideRightcon();
					reqIcon.SetDescriptor(floorGD.DisplayName);
				}
			}

			// Resource Consumption
			UISectionItem resCostHeader = null;

			// Electricity Consumption
			List<CElectricConsumer> electComps = gd.FindComponents<CElectricConsumer>();
			// The consumption header is created lazily and kept in resCostHeader so that it
			// appears once when both electric and resource consumers exist.
			if (electComps != null && electComps.Count > 0)
			{
				resCostHeader = _parentWin.AddItem(UISectionItemType.Text, this);
				resCostHeader.SetDescriptor(ExtString.Translate("iusecbuildinfo.resconsumption.label"));

				foreach (var electComp in electComps)
				{
					UISectionItemIconText text = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
					var sName = ExtString.Translate("uirestype.power.name");
					var sUnit = ExtString.Translate("uirestype.power.unit");
					text.SetLeftIcon(electComp.SpriteIcon);
					text.HideRightcon();

					text.SetDescriptor(string.Format("{0} {1}{2}/s", sName, electComp.MaxConsumptionAmount, sUnit));
				}
			}

			// Resource Consumption
			List<CResourceConsumer> resourceComps = gd.FindComponents<CResourceConsumer>();
			if (resourceComps.Count > 0)
			{
				// Added here only when no electric consumer already created it.
				if (resCostHeader == null)
				{
					resCostHeader = _parentWin.AddItem(UISectionItemType.Text, this);
					resCostHeader.SetDescriptor(ExtString.Translate("iusecbuildinfo.resconsumption.label"));
				}

				foreach (var comp in resourceComps)
				{
					// The header is already in place at this point, so an item whose consumers are
					// all zero still shows the header with no rows beneath it.
					if (comp.ResourceConsumption <= 0) { continue; }

					UISectionItemIconText resConsText = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
					var sName = Singleton<GameManager>.Instance.LanguageMgr.GameString($"uirestype.{comp.ResourceType.ToString().ToLower()}.name");
					var sUnit = Singleton<GameManager>.Instance.LanguageMgr.GameString($"uirestype.{comp.ResourceType.ToString().ToLower()}.unit");
					resConsText.SetLeftIcon(comp.SpriteIcon);
					resConsText.HideRightcon();

					resConsText.SetDescriptor(string.Format("{0} {1}{2}/s", sName, comp.ResourceConsumption, sUnit));
				}
			}

			// Construction Items
			if (cbuild != null && !cbuild.RequiredResources.Empty)
			{
				UISectionItemGrid itemQtyGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
				itemQtyGrid.SetDescriptor(string.Empty);

				foreach (var item in cbuild.RequiredResources.Items)
				{
					GDItem dataItem = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(item.Key, false);
					if (dataItem != null)
					{
						// Added with no section and then placed into the grid by AddGridItem
						// below, so the cost icons sit in the grid rather than in the section's
						// list.
						UISectionItemEntityItemQty itemQty = _parentWin.AddItem(UISectionItemType.EntityItemQty, null) as UISectionItemEntityItemQty;
						itemQty.SetIcon(dataItem.SpriteIcon);
						itemQty.SetDescriptor(item.Value.ToString());
						itemQty.button.interactable = false;
						itemQty.TooltipData.Text = dataItem.TooltipText;
						itemQty.ShowOutline();

						// An item whose quantity exists in the world gets the has-item outline and
						// full colour; otherwise the icon is dimmed by multiplying the colour by
						// 0.75, which lowers alpha to 0.75 as well.
						if (Singleton<GameManager>.Instance.InventoryMgr.ItemExistsInWorld(item.Key, item.Value))
						{
							itemQty.SetOutlineColor(GColors.HasItemOutlineColor);
							itemQty.IconSprite.color = Color.white;
						}
						else
						{
							itemQty.SetOutlineColor(GColors.HasNotItemOutlineColor);
							itemQty.IconSprite.color = Color.white * 0.75f;
						}

						itemQtyGrid.AddGridItem(itemQty);
					}
				}
			}
		}
	}

	public override void Destroy()
	{
		base.Destroy();

		// The handler is removed only when a button reference exists.
		if (_buildBtn != null)
		{
			_buildBtn.OnButtonClick -= OnBuildButtonClicked;
		}
	}

	private void OnBuildButtonClicked(UISectionItemButton btn)
	{
		// Assumes the parent window is a UIHUDBuildItemInfo, which forwards the request to its
		// build menu.
		UIHUDBuildItemInfo ctrl = _parentWin as UIHUDBuildItemInfo;
		ctrl.BuildActiveEntity();
	}
}
