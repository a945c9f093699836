// Utilities and farming: power, generators, resources, rooms, decor, zones, crops, fish, algae, traps,
// run through the HUD, the build menu and the mouse as a player does (objects are built at once with the debug
// option "Auto Build", so no colonist is needed to build them).
using System.Linq;
using MF.Core;
using Xunit;
using static MercuryFallen.Tests.Utilities;

namespace MercuryFallen.Tests
{
    public class UtilitiesTests
    {
        // Conduits placed in a row form a network; taking one out of the middle splits it; the power overlay shows.
        [Fact]
        public void PowerNetworkJoinsAndSplitsAsConduitsArePlacedAndRemoved()
        {
            NewWorldAutoBuild();
            Cell area = OpenArea(3, 2);
            Cell left = Offset(area, 0, 1), middle = Offset(area, 1, 1), right = Offset(area, 2, 1);
            int networks = GM.PowerMgr.NumNetworks;

            Place("uisc_power", "power_conduit", left, right);

            Assert.Equal(networks + 1, GM.PowerMgr.NumNetworks);
            PowerNetwork network = GM.PowerMgr.GetNetworkAtCell(left);
            Assert.Equal(3, network.NumConnectors);
            Assert.Same(network, GM.PowerMgr.GetNetworkAtCell(right));

            Deconstruct("DeconPower", middle, middle);

            Assert.Null(middle.FindGameEntity("power_conduit"));
            Assert.Equal(networks + 2, GM.PowerMgr.NumNetworks);
            Assert.NotSame(GM.PowerMgr.GetNetworkAtCell(left), GM.PowerMgr.GetNetworkAtCell(right));
            Assert.Equal(1, GM.PowerMgr.GetNetworkAtCell(left).NumConnectors);

            // A loop: a second row joins the two ends and the middle closes it; taking the middle out again leaves
            // one network (a neighbour already reached is not flood-filled into a network of its own).
            Place("uisc_power", "power_conduit", Offset(area, 0, 0), Offset(area, 2, 0));
            Place("uisc_power", "power_conduit", middle, middle);
            Assert.Equal(6, GM.PowerMgr.GetNetworkAtCell(left).NumConnectors);
            Deconstruct("DeconPower", middle, middle);
            Assert.Equal(networks + 1, GM.PowerMgr.NumNetworks);
            network = GM.PowerMgr.GetNetworkAtCell(left);
            Assert.Equal(5, network.NumConnectors);
            Assert.Same(network, GM.PowerMgr.GetNetworkAtCell(right));
            Assert.Same(network, GM.PowerMgr.GetNetworkAtCell(Offset(area, 1, 0)));

            Game.Do("click " + Hud + "Minimap/OverlayToggles/OverlayPower");
            Assert.Equal(CameraManager.CameraMode.Power, GM.CameraMgr.Mode);
            Assert.EndsWith("toggle on", Game.Line(Hud + "Minimap/OverlayToggles/OverlayPower"));
        }

        // A geothermal generator on a thermal vent powers a lamp through a conduit; the HUD meter and the lamp's
        // window show the power; without the generator the lamp loses its power and shows the "no power" icon.
        [Fact]
        public void GeothermalGeneratorOnAVentPowersALampThroughAConduit()
        {
            NewWorldAutoBuild();
            Cell vent = Vent();
            Cell next = Offset(vent, 1, 0);

            Place("uisc_power", "geothermal_generator", vent, vent);
            Place("uisc_living", "lamp", next, next);
            Place("uisc_power", "power_conduit", vent, next);
            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedNormal");
            Game.Do("frames 30");

            CElectricConsumer lamp = next.FindGameEntity("lamp").FindComponent<CElectricConsumer>();
            Assert.True(lamp.HasNeededPower);
            Assert.Equal(500, GM.PowerMgr.GetNetworkAtCell(vent).TotalOutput);
            Assert.Contains("\"5W / 500W\"", Game.Line(Hud + "TopBar/Meters/PowerMeter/InnerText"));
            Click(next);
            Assert.Contains(Game.Screen(), l => l.StartsWith(EntityWindow) && l.EndsWith("text \"Using 5W of 5W\""));
            // the generator's window shows its output and lets go of the generator when closed
            CElectricCreator generator = vent.FindGameEntity("geothermal_generator").FindComponent<CElectricCreator>();
            Game.Do("key Escape");
            Game.Do("frames 20");
            Click(vent);
            Assert.Contains(Game.Screen(), l => l.StartsWith(EntityWindow) && l.EndsWith("text \"Output: 500W\""));
            Game.Do("key Escape");
            Game.Do("frames 20");
            Assert.Null(generator.CBOutputAmountChanged);

            Deconstruct("DeconStructure", vent, vent);
            Game.Do("frames 90");

            Assert.Null(vent.FindGameEntity("geothermal_generator"));
            Assert.False(lamp.HasNeededPower);
            Assert.Contains("IconPower", HoverIcons(next.FindGameEntity("lamp")));
            Assert.Contains("\"0W / 0W\"", Game.Line(Hud + "TopBar/Meters/PowerMeter/InnerText"));
        }

        // A coal generator placed while the technician repairs the start's damaged doors asks for coal at once; she
        // brings it from the supply canister's coal once she is free and the generator powers up; a second coal generator
        // placed later is fuelled too.
        [Fact]
        public void TechnicianFuelsCoalGeneratorsPlacedWhileSheIsBusy()
        {
            EColonist technician = NewWorldWithColonist("Technician");
            Cell first = Offset(OpenArea(3, 3, explored: true), 1, 1);
            Place("uisc_power", "power_generator", first, first);
            CElectricCreatorSolidFuel generator = first.FindGameEntity("power_generator").FindComponent<CElectricCreatorSolidFuel>();
            Speed("SpeedHyper");
            Game.Do("frames 30");
            Assert.NotNull(generator.HaulItemsRequest);
            Assert.Equal("action_RepairObject", technician.AIController.GOAPAgent.CurrentAction.Action.Name);

            RunUntil(() => generator.FuelStored > 0, 240);
            Assert.InRange(generator.FuelStored, 90f, 100f);
            Assert.Equal(300, generator.OutputAmount());
            Click(first);
            Assert.Contains(Game.Screen(), l => l.StartsWith(EntityWindow) && l.EndsWith("text \"Output: 300W\""));

            Cell second = Offset(OpenArea(3, 3, explored: true), 1, 1);
            Place("uisc_power", "power_generator", second, second);
            CElectricCreatorSolidFuel other = second.FindGameEntity("power_generator").FindComponent<CElectricCreatorSolidFuel>();
            RunUntil(() => other.FuelStored > 0);
            Assert.Equal(300, other.OutputAmount());
        }

        // Storage: a battery on the network stores what the generator makes beyond what is used, and keeps a
        // water pump running once the generator is gone, until it runs empty.
        [Fact]
        public void BatteryStoresSurplusPowerAndRunsTheNetworkWithoutAGenerator()
        {
            NewWorldAutoBuild();
            Cell vent = Vent(3);
            Cell pumpCell = Offset(vent, 1, 0), batteryCell = Offset(vent, 2, 0);

            Place("uisc_power", "geothermal_generator", vent, vent);
            Place("uisc_water", "water_pump", pumpCell, pumpCell);
            Place("uisc_power", "battery", batteryCell, batteryCell);
            Place("uisc_power", "power_conduit", vent, batteryCell);
            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedNormal");
            Game.Do("frames 60");

            CElectricStorage battery = batteryCell.FindGameEntity("battery").FindComponent<CElectricStorage>();
            CElectricConsumer pump = pumpCell.FindGameEntity("water_pump").FindComponent<CElectricConsumer>();
            Assert.Equal(2000, battery.CurrentStoreAmount);
            Assert.Contains("\"40W / 2,500W\"", Game.Line(Hud + "TopBar/Meters/PowerMeter/InnerText"));

            Deconstruct("DeconStructure", vent, vent);
            Game.Do("frames 30");

            Assert.True(pump.HasNeededPower);
            Assert.InRange(battery.CurrentStoreAmount, 1, 1960);

            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedHyper");
            for (int i = 0; i < 100 && battery.CurrentStoreAmount > 0; i++) Game.Do("frames 10");
            Game.Do("frames 60");

            Assert.Equal(0, battery.CurrentStoreAmount);
            Assert.False(pump.HasNeededPower);
            Assert.Contains("IconPower", HoverIcons(pumpCell.FindGameEntity("water_pump")));
        }

        // A powered water pump sends water along water conduits to an oxygen generator; the HUD meters show
        // the water made and used.
        [Fact]
        public void WaterPumpFeedsAnOxygenGeneratorThroughWaterConduits()
        {
            NewWorldAutoBuild();
            Cell vent = Vent(3);
            Cell pump = Offset(vent, 1, 0), oxygen = Offset(vent, 2, 0);

            Place("uisc_power", "geothermal_generator", vent, vent);
            Place("uisc_water", "water_pump", pump, pump);
            Place("uisc_water", "oxygen_generator", oxygen, oxygen);
            Place("uisc_power", "power_conduit", vent, oxygen);
            Place("uisc_water", "water_conduit", pump, oxygen);
            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedHyper");
            Game.Do("frames 120");

            CResourceConsumer water = oxygen.FindGameEntity("oxygen_generator").FindComponent<CResourceConsumer>();
            Assert.Same(pump.FindGameEntity("water_pump").FindComponent<CResourceGen>(), water.Provider);
            Assert.Contains("\"90W / 500W\"", Game.Line(Hud + "TopBar/Meters/PowerMeter/InnerText"));
            Assert.Contains("\"100L / 400L\"", Game.Line(Hud + "TopBar/Meters/WaterMeter/InnerText"));
            Click(oxygen);
            Assert.Contains(Game.Screen(), l => l.StartsWith(EntityWindow) && l.EndsWith("text \"Supplied by Water Pump\""));
            Assert.Contains(Game.Screen(), l => l.StartsWith(EntityWindow) && l.EndsWith("text \"Using 50W of 50W\""));
        }

        // Walls built around a floored patch make a room whose type comes from its floor; a wall across it
        // splits it in two; the room overlay shows the rooms and a click on the floor opens the room's window.
        [Fact]
        public void WallsAroundAFloorMakeARoomThatAWallAcrossSplits()
        {
            NewWorldAutoBuild();
            Cell area = OpenArea(8, 7);
            Cell inside = Offset(area, 2, 2), top = Offset(area, 2, 4);

            BuildRoom(area, "rm_floor_kitchen");

            GDRoom room = GM.RoomMgr.GetRoomAtCell(inside);
            Assert.NotNull(room);
            Assert.Equal(12, room.CellCount);
            Assert.Same(room, GM.RoomMgr.GetRoomAtCell(top));
            Assert.Equal("rm_floor_kitchen", room.FloorNameID);
            Assert.True(room.Valid);

            Game.Do("click " + Hud + "Minimap/OverlayToggles/OverlayRoomAreas");
            Assert.Equal(CameraManager.CameraMode.RoomAreas, GM.CameraMgr.Mode);
            Assert.True(room.Visible);
            Game.Do("click " + Hud + "Minimap/OverlayToggles/OverlayRoomAreas");
            Click(top);
            Assert.EndsWith("text \"Small Kitchen\"", Game.Line(EntityWindow + "Header/Title"));

            Place("uisc_structure", "wall_metal", Offset(area, 2, 3), Offset(area, 5, 3));
            Game.Do("frames 60");

            GDRoom lower = GM.RoomMgr.GetRoomAtCell(inside), upper = GM.RoomMgr.GetRoomAtCell(top);
            Assert.NotNull(lower);
            Assert.NotNull(upper);
            Assert.NotSame(lower, upper);
            Assert.Equal(4, lower.CellCount);
            Assert.Equal(4, upper.CellCount);
            Assert.DoesNotContain(room, GM.RoomMgr.Rooms);
        }

        // A lamp (a decor provider) in a plain room raises the room's decor; the decor overlay shows the mood
        // layer.
        [Fact]
        public void ALampRaisesTheDecorOfItsRoom()
        {
            NewWorldAutoBuild();
            Cell area = OpenArea(8, 7);
            Cell top = Offset(area, 2, 4), lampCell = Offset(area, 4, 4);
            BuildRoom(area, "rm_floor_bedroom");
            GDRoom room = GM.RoomMgr.GetRoomAtCell(top);
            Assert.Equal(GDRoom.EDecorLevel.Zero, room.DecorLevel);

            Place("uisc_living", "lamp", lampCell, lampCell);
            Game.Do("frames 10");

            Assert.True(lampCell.DecorLevelBase > 0f);
            Assert.Equal(GDRoom.EDecorLevel.Pos1, room.DecorLevel);
            Assert.Equal(room.DecorAverage, top.DecorLevel);
            Click(top);
            Assert.Contains(Game.Screen(), l => l.StartsWith(EntityWindow) && l.EndsWith("text \"Decor: Nice\""));

            int moodVis = UnityEngine.LayerMask.NameToLayer("MoodVis");
            Assert.Equal(0, GM.FacilityCamera.MainCamera.cullingMask & (1 << moodVis));
            Game.Do("click " + Hud + "Minimap/OverlayToggles/OverlayDecor");
            Assert.Equal(CameraManager.CameraMode.Decor, GM.CameraMgr.Mode);
            Assert.NotEqual(0, GM.FacilityCamera.MainCamera.cullingMask & (1 << moodVis));
        }

        // Zones painted from the build menu: a room zone grows when cells next to it are painted and shrinks
        // when cells are painted out with Ctrl held; filling a floored room with walls and a door (and a lamp), a click
        // on it opens its window with its size and room, decor, light and efficiency; a crop zone is a zone of its own,
        // its cells waiting for planting, and its window chooses its crop.
        [Fact]
        public void PaintedZoneCellsJoinTheirZoneAndCtrlPaintsThemOut()
        {
            NewWorldAutoBuild();
            Cell area = OpenArea(8, 7);
            BuildRoom(area, "rm_floor_bedroom");
            Deconstruct("DeconStructure", Offset(area, 3, 1), Offset(area, 3, 1));
            Place("uisc_structure", "door_single", Offset(area, 3, 1), Offset(area, 3, 1));
            int zones = GM.ZonesMgr.Zones.Count;

            Place("uisc_zones", "zone_room", Offset(area, 2, 2), Offset(area, 4, 3), keepPlacing: true);
            Assert.Equal(CameraManager.CameraMode.Zones, GM.CameraMgr.Mode);
            GDZone room = GM.ZonesMgr.Zones.Last();
            Assert.IsType<GDZoneRoom>(room);
            Assert.Equal(6, room.Cells.Count);
            Assert.True(room.Visible);
            Game.Do("mousedown 1");
            Game.Do("mouseup 1");
            Assert.False(room.Visible);

            Place("uisc_zones", "zone_room", Offset(area, 5, 2), Offset(area, 5, 3));
            Assert.Equal(zones + 1, GM.ZonesMgr.Zones.Count);
            Assert.Equal(8, room.Cells.Count);

            Game.Do("keydown LeftControl");
            Place("uisc_zones", "zone_room", Offset(area, 2, 2), Offset(area, 2, 3));
            Game.Do("keyup LeftControl");
            Assert.Equal(6, room.Cells.Count);
            Assert.DoesNotContain(Offset(area, 2, 2), room.Cells);

            Place("uisc_living", "lamp", Offset(area, 4, 4), Offset(area, 4, 4));
            Place("uisc_zones", "zone_room", Offset(area, 2, 2), Offset(area, 5, 4));
            Assert.Equal(12, room.Cells.Count);
            Click(Offset(area, 3, 3));
            string section = Eco.EntitySection("Small Room");
            foreach (string line in new[] { "Decor: 20%", "Light Level: 0%", "Efficiency: 10%" })
                Assert.Contains(Game.Screen(), l => l.StartsWith(section) && l.EndsWith("text \"" + line + "\""));

            Place("uisc_zones", "zone_crops", Offset(area, 7, 2), Offset(area, 7, 3));
            Assert.Equal(zones + 2, GM.ZonesMgr.Zones.Count);
            GDZonePlantCrop crops = Assert.IsType<GDZonePlantCrop>(GM.ZonesMgr.Zones.Last());
            Assert.Equal(2, crops.NumCellsNeedPlanting());
            Click(Offset(area, 7, 2));
            Game.Do("click " + Eco.EntitySection("Crop") + "UISectionItemPlantCropGrowthInfo(Clone)/CropSelectBtn");
            Game.Do("click " + Eco.PathOf(Eco.Win + "ModalBackground(Clone)/ui_itemchooser(Clone)/", "image seed_potato").Replace("/Icon", ""));
            Assert.Equal("crop_potato", crops.FindComponent<CCropGrower>().CurrentCrop.Name);
        }

        // A crop field chosen to grow potatoes in its window is planted by a botanist with a seed from the supply
        // canister; fertilized and grown to full (the debug button), it is harvested onto the floor, as its toggle asks, and starts over; a
        // decorative planter shows the plant chosen for it; a wild plant marked for harvest is picked.
        [Fact]
        public void BotanistPlantsAndHarvestsTheCropChosenForAField()
        {
            EColonist botanist = NewWorldWithColonist("Botanist");
            Cell cell = Offset(OpenArea(3, 3, explored: true), 1, 1);
            Place("uisc_food", "crop_field", cell, cell);
            GameEntity field = cell.FindGameEntity("crop_field");
            CCropGrower grower = field.FindComponent<CCropGrower>();
            Eco.ClickEntity(field);
            Game.Do("click " + Eco.EntitySection("Crop") + "UISectionItemPlantCropGrowthInfo(Clone)/CropSelectBtn");
            Game.Do("click " + Eco.PathOf(Eco.Win + "ModalBackground(Clone)/ui_itemchooser(Clone)/", "image seed_potato").Replace("/Icon", ""));
            Assert.Equal("crop_potato", grower.CurrentCrop.Name);
            Assert.Contains(Game.Screen(), l => l.StartsWith(Eco.NewestEntityWin()) && l.EndsWith("text \"Waiting for a Botanist to plant Potatoes.\""));

            RunUntil(() => grower.CurrentCrop.Active && Away(botanist, field));
            Assert.True(grower.CurrentCrop.Active, "the botanist planted the field");
            Assert.Equal(5, GM.InventoryMgr.ItemQuantityInWorld("seed_potato"));

            // Fertilizer (spawned at a new elevator from the debug window) chosen for the field is brought by the botanist.
            Planet.BuildElevator();
            Planet.SpawnItems("Resources", "Fertilizer", "Spawn 1x");
            GDCropPlant potato = (GDCropPlant)grower.CurrentCrop;
            Eco.ClickEntity(field);
            Game.Do("click " + Eco.EntitySection("Crop") + "UISectionItemPlantCropGrowthInfo(Clone)/FertilizerSelectBtn");
            Game.Do("click " + Eco.PathOf(Eco.Win + "ModalBackground(Clone)/ui_itemchooser(Clone)/", "image res_fertilizer").Replace("/Icon", ""));
            Assert.Equal("res_fertilizer", potato.AssignedNutrientItem.Name);
            RunUntil(() => potato.NutrientItemApplied != null && Away(botanist, field));
            Game.Do("mousedown 1");
            Game.Do("mouseup 1");
            Eco.ClickEntity(field);
            Assert.Contains(Game.Screen(), l => l.StartsWith(Eco.EntitySection("Crop")) && l.EndsWith("text \"Growth speed 150%\""));

            ClickSectionButton(field, "Crop", "Grow to full");
            Assert.True(grower.ReadyForHarvest());
            Assert.EndsWith("text \"100%\"", Game.Line(Eco.EntitySection("Crop") + "UISectionItemPlantCropGrowthInfo(Clone)/GrowthProgress/Slider/InnerText"));
            Assert.EndsWith("image IconSickle", Game.Line(Eco.EntitySection("Crop") + "UISectionItemPlantCropGrowthInfo(Clone)/StateInfo/StateIcon"));
            Game.Do("click " + Eco.EntitySection("Crop") + "UISectionItemToggle(Clone)");
            Assert.True(grower.DropHarvestOnGround);

            RunUntil(() => GM.InventoryMgr.ItemQuantityInWorld("food_potato") > 0);
            Assert.True(grower.GrowProgressPercent < 1f, "the field was harvested");
            Assert.Equal("crop_potato", grower.CurrentCrop.Name);
            Assert.InRange(GM.InventoryMgr.ItemQuantityInWorld("food_potato"), 4, 6);
            Assert.Contains(field.BorderCells, c => GM.InventoryMgr.InventoriesOnGround.TryGetValue(c, out CInventory floor) && floor.ItemInventory.HasItem("food_potato"));

            // A decorative planter shows the plant chosen in its window.
            Cell pot = Offset(OpenArea(3, 3, explored: true), 1, 1);
            Place("uisc_living", "decor_planter", pot, pot);
            GameEntity planter = pot.FindGameEntity("decor_planter");
            Eco.ClickEntity(planter);
            Game.Do("choose " + Eco.EntitySection("Planter") + "SectionItemDropdown(Clone)/Dropdown 1");
            Assert.Equal("plant_potato", planter.FindComponent<CPlanter>().CurrentPlant.Name);
            Assert.NotNull(planter.GameObjectComp.GameObject.transform.Find("plantspot_01/plant_potato"));
            Game.Do("mousedown 1");
            Game.Do("mouseup 1");
            Eco.ClickEntity(planter);
            Assert.EndsWith("text \"Planted: Potato Plant\"", Game.Line(Eco.EntitySection("Planter") + "SectionItemText(Clone)"));
            Assert.Contains("dropdown \"Potatoes\"", Game.Line(Eco.EntitySection("Planter") + "SectionItemDropdown(Clone)/Dropdown"));

            // A wild fungus marked in harvest mode (H, the mining filter's Harvest toggle, a drag over it) is picked by the botanist.
            GameEntity fungus = GM.WorldMgr.Entities.Values.Where(e => e.Name == "cs_harvestable_arrowhead_fungus" && GM.WorldMgr.IsExplored(e.PrimaryCell)
                && CNavAgent.IsPathPossible(botanist.Transform.Position, e.PrimaryCell.WorldPosition, 0)).First();
            Game.Do("key H");
            Game.Do("click " + Hud + "MiningFilter/Toggles/Harvest");
            Drag(fungus.PrimaryCell, fungus.PrimaryCell);
            Game.Do("click " + Hud + "BottomBar/MineButton");
            Assert.True(GM.SelectionMgr.IsEntitySelectedFor(fungus, SelectionManager.EMultiSelectType.HarvestPlant));
            RunUntil(() => fungus.Destroyed);
            Assert.True(fungus.Destroyed, "the botanist harvested the wild fungus");
            Assert.True(botanist.ColonistData.Inventory.ItemInventory.ItemQuantity("food_fungus") >= 2);
        }

        // A fish tank powered by a solar panel (once the sun is up) is stocked by a biologist with the tilapia eggs chosen
        // in its window (eggs spawned at a new elevator from the debug window); grown to full, it is harvested onto the floor.
        [Fact]
        public void BiologistStocksAndHarvestsASolarPoweredFishTank()
        {
            NewWorldWithColonist("Biologist");
            Planet.BuildElevator();
            Planet.SpawnItems("Seeds", "Tilapia Eggs", "Spawn 1x");
            Cell area = OpenArea(4, 3, explored: true);
            Place("uisc_power", "solar_panel", Offset(area, 0, 1), Offset(area, 0, 1));
            Place("uisc_food", "fish_tank", Offset(area, 2, 1), Offset(area, 2, 1));
            Place("uisc_power", "power_conduit", Offset(area, 0, 1), Offset(area, 3, 1));
            GameEntity tank = Offset(area, 2, 1).FindGameEntity("fish_tank");
            CCropGrower grower = tank.FindComponent<CCropGrower>();
            Speed("SpeedNormal");
            Game.Do("frames 30");
            Speed("SpeedPause");
            Eco.ClickEntity(tank);
            Game.Do("click " + Eco.EntitySection("Fish") + "UISectionItemFishCropGrowthInfo(Clone)/CropSelectBtn");
            Game.Do("click " + Eco.PathOf(Eco.Win + "ModalBackground(Clone)/ui_itemchooser(Clone)/", "image seed_tilapia").Replace("/Icon", ""));
            Assert.Equal("crop_tilapia", grower.CurrentCrop.Name);
            Assert.Contains(Game.Screen(), l => l.StartsWith(Eco.NewestEntityWin()) && l.EndsWith("text \"Waiting for a Biologist to stock Tilapia.\""));

            RunUntil(() => grower.CurrentCrop.Active);
            Assert.True(grower.CurrentCrop.Active, "the biologist stocked the tank");
            Assert.True(GM.PowerMgr.GetNetworkAtCell(tank.PrimaryCell).TotalOutput >= 15);
            Assert.Equal(0, GM.InventoryMgr.ItemQuantityInWorld("seed_tilapia"));

            ClickSectionButton(tank, "Fish", "Grow to full");
            Assert.Contains(Game.Screen(), l => l.StartsWith(Eco.EntitySection("Fish")) && l.Contains("/SectionItemIconText(Clone)/Text: text \"Food: "));
            Game.Do("click " + Eco.EntitySection("Fish") + "UISectionItemToggle(Clone)");
            RunUntil(() => GM.InventoryMgr.ItemQuantityInWorld("food_fish") > 0);
            Assert.True(grower.GrowProgressPercent < 1f, "the tank was harvested");
            Assert.Equal(3, GM.InventoryMgr.ItemQuantityInWorld("food_fish"));
            Assert.Contains(tank.BorderCells, c => GM.InventoryMgr.InventoriesOnGround.TryGetValue(c, out CInventory floor) && floor.ItemInventory.HasItem("food_fish"));
        }

        // An algae farm fed by a water pump and powered by solar panels grows the green algae chosen in its window from a
        // culture (spawned at a new elevator from the debug window), planted by a botanist; grown to full, it yields algae paste.
        [Fact]
        public void BotanistPlantsAndHarvestsAnAlgaeFarmWithWaterAndPower()
        {
            NewWorldWithColonist("Botanist");
            Planet.BuildElevator();
            Planet.SpawnItems("Seeds", "Algae Culture", "Spawn 1x");
            Cell area = OpenArea(3, 3, explored: true);
            Place("uisc_power", "solar_panel", Offset(area, 0, 2), Offset(area, 0, 2));
            Place("uisc_power", "solar_panel", Offset(area, 1, 2), Offset(area, 1, 2));
            Place("uisc_food", "algae_farm", Offset(area, 1, 1), Offset(area, 1, 1));
            Place("uisc_water", "water_pump", Offset(area, 0, 1), Offset(area, 0, 1));
            Place("uisc_power", "power_conduit", Offset(area, 0, 2), Offset(area, 1, 2));
            Place("uisc_power", "power_conduit", Offset(area, 0, 1), Offset(area, 2, 1));
            Place("uisc_power", "power_conduit", Offset(area, 0, 2), Offset(area, 0, 1));
            Place("uisc_water", "water_conduit", Offset(area, 0, 1), Offset(area, 2, 1));
            GameEntity farm = Offset(area, 1, 1).FindGameEntity("algae_farm");
            CCropGrower grower = farm.FindComponent<CCropGrower>();
            Speed("SpeedNormal");
            Game.Do("frames 30");
            Speed("SpeedPause");
            Eco.ClickEntity(farm);
            Game.Do("click " + Eco.EntitySection("Algae") + "UISectionItemPlantCropGrowthInfo(Clone)/CropSelectBtn");
            Game.Do("click " + Eco.PathOf(Eco.Win + "ModalBackground(Clone)/ui_itemchooser(Clone)/", "image seed_algae").Replace("/Icon", ""));
            Assert.Equal("crop_greenalgae", grower.CurrentCrop.Name);
            Assert.Contains(Game.Screen(), l => l.StartsWith(Eco.NewestEntityWin()) && l.EndsWith("text \"Waiting for a Botanist to plant Green Algae.\""));

            RunUntil(() => grower.CurrentCrop.Active);
            Assert.True(grower.CurrentCrop.Active, "the botanist planted the farm");
            Assert.Same(Offset(area, 0, 1).FindGameEntity("water_pump").FindComponent<CResourceGen>(), farm.FindComponent<CResourceConsumer>().Provider);

            ClickSectionButton(farm, "Algae", "Grow to full");
            Game.Do("click " + Eco.EntitySection("Algae") + "UISectionItemToggle(Clone)");
            RunUntil(() => GM.InventoryMgr.ItemQuantityInWorld("food_algae") > 0);
            Assert.True(grower.GrowProgressPercent < 1f, "the farm was harvested");
            Assert.Equal(3, GM.InventoryMgr.ItemQuantityInWorld("food_algae"));
        }

        // A crop bin offers only food and seeds in its allowed-items window; with all of them ticked, a hauler fills it
        // with the supply canister's food and seeds (not its steel), and the bin's model shows it part filled.
        [Fact]
        public void HaulerFillsACropBinWithFoodAndSeedsOnly()
        {
            NewWorldWithColonist("Hauler");
            Cell cell = Offset(OpenArea(3, 3, explored: true), 1, 1);
            Place("uisc_storage", "crop_bin", cell, cell);
            ECropBin bin = Assert.IsType<ECropBin>(cell.FindGameEntity("crop_bin"));
            CInventory storage = bin.FindComponent<CInventory>();
            const string Filter = Eco.Win + "ModalBackground(Clone)/ui_winitemfilterV2(Clone)/";
            ClickSectionButton(bin, "Inventory", "Allowed Items");
            Eco.WaitFor(Filter + "Buttons/ApplyButton");
            string[] groups = Game.Screen().Where(l => l.StartsWith(Filter) && l.Contains("/Header: button")).Select(l => l.Substring(l.IndexOf('"'))).ToArray();
            Assert.Equal(new[] { "\"Food\"", "\"Seeds\"" }, groups);
            Game.Do("click " + Filter + "Buttons/SelectAllButton");
            Game.Do("click " + Filter + "Buttons/ApplyButton");

            RunUntil(() => storage.ItemInventory.TotalNumItems >= 28);
            Assert.Equal(12, storage.ItemInventory.ItemQuantity("meal_simple"));
            Assert.Equal(10, storage.ItemInventory.ItemQuantity("food_ration"));
            Assert.Equal(6, storage.ItemInventory.ItemQuantity("seed_potato"));
            Assert.False(storage.ItemInventory.HasItem("res_steel"));
            Assert.True(bin.GameObjectComp.GameObject.transform.Find("mesh_cropfill_02").gameObject.activeSelf);
            Assert.False(bin.GameObjectComp.GameObject.transform.Find("mesh_cropfill_04").gameObject.activeSelf);
            Eco.ClickEntity(bin);
            Assert.EndsWith("text \"28/80\"", Game.Line(Eco.EntitySection("Inventory") + "UISectionItemProgress2(Clone)/Slider/InnerText"));
        }

        // A water trap placed on the water of the facility (only there) catches from its loot table, which its window
        // shows; a biologist gathers the catch from it, and baits it.
        [Fact]
        public void BiologistGathersTheCatchOfAWaterTrap()
        {
            EColonist biologist = NewWorldWithColonist("Biologist");
            Planet.BuildElevator();
            ExploreAll();
            Cell water = Facility.CellsFlat.First(c => c.FindGameEntity("floor_water") != null && Offset(c, 0, 1).IsWalkable()
                && CNavAgent.IsPathPossible(biologist.Transform.Position, Offset(c, 0, 1).WorldPosition, 0));
            Cell dry = Offset(water, 0, 1);
            Place("uisc_food", "water_trap", dry, dry);
            Assert.Null(dry.FindGameEntity("water_trap"));
            Place("uisc_food", "water_trap", water, water);
            GameEntity trapEntity = water.FindGameEntity("water_trap");
            CWaterTrap trap = trapEntity.FindComponent<CWaterTrap>();
            Eco.ClickEntity(trapEntity);
            Assert.Contains(Game.Screen(), l => l.StartsWith(Eco.EntitySection("Water Trap")) && l.EndsWith("text \"Status: working\""));

            RunUntil(() => !trap.TrapInventory.Empty);
            string caught = trap.TrapInventory.Items.Single().Key;
            Assert.Contains(caught, new[] { "food_fish", "res_organics", "res_biowaste" });
            Eco.ClickEntity(trapEntity);
            Assert.Contains(Game.Screen(), l => l.StartsWith(Eco.EntitySection("Water Trap") + "UISectionItemInventory(Clone)/ItemContainer/") && l.EndsWith("image " + caught));

            RunUntil(() => trap.TrapInventory.Empty);
            Assert.True(trap.TrapInventory.Empty);
            Assert.True(biologist.FindComponent<CGOAPAgent>().Inventory.ItemInventory.HasItem(caught), "the biologist carries the catch");

            // Bait (spawned at the elevator from the debug window) is carried to the trap, which then catches faster.
            Planet.SpawnItems("Resources", "Bait", "Spawn 1x");
            RunUntil(() => trap.HasBait);
            Assert.Equal("res_bait", trap.BaitItem.Name);
            Game.Do("mousedown 1");
            Game.Do("mouseup 1");
            Eco.ClickEntity(trapEntity);
            Assert.Contains(Game.Screen(), l => l.StartsWith(Eco.EntitySection("Water Trap")) && l.EndsWith("text \"Efficiency: 190%\""));
            Assert.Contains(Game.Screen(), l => l.StartsWith(Eco.EntitySection("Water Trap")) && l.Contains("text \"Bait: "));
        }
    }
}
