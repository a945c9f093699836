using System.Linq;
using MercuryFallen.Host;
using MF.Core;
using UnityEngine;
using Xunit;

namespace MercuryFallen.Tests
{
    public class PlanetTests
    {
        private static Color TileColor(PlanetMapTile tile)
        {
            int size = GM.PlanetMap.Renderer.ChunkSize;
            // The chunk comes from integer division of the tile's coordinates, so with a chunk
            // size of 16, tile (35, 4) is read from "Map Chunk 2-0".
            Mesh mesh = GameObject.Find("PlanetMap/Map Chunk " + (tile.X / size) + "-" + (tile.Y / size)).GetComponent<MeshFilter>().mesh;
            // The tile's colour is taken from its own chunk's mesh colours, at the tile's mesh
            // index times seven.
            return mesh.colors[GM.PlanetMap.Renderer.TileToMeshIndex(tile) * 7];
        }

        // The planet map window shows the surface around the facility once it has an elevator; hovering tells
        // what is under the mouse, a click selects it, the display modes recolour the hexes with a legend, the minimap
        // and the keys move the view.
        [Fact]
        public void PlanetMapShowsHoverInfoSelectionDisplayModesAndMinimap()
        {
            Planet.NewWorld("mercury");
            PlanetMap map = GM.PlanetMap;

            // No elevator yet: the surface is out of sight.
            Planet.OpenMap();
            Assert.True(GM.PlanetMapUI.VisibilityOfflineGO.activeInHierarchy);
            Assert.Equal(new[] { "mouseworld: no main camera" }, GameHost.Run("mouseworld 0 0 0"));   // none while the map shows
            Assert.False(GM.PlanetMapCamera.InputEnabled);
            Assert.NotNull(Game.Line(Planet.Win + "ui_tipwindow(Clone)/HeaderLabel: text \"The Planet\""));
            // The map is closed before the elevator is built and opened again afterwards, so the
            // offline view can be compared with the surface view.
            Game.Do("click " + Planet.Win + "ui_tipwindow(Clone)/CloseBtn");
            Game.Do("click Canvas/ui_gamehud(Clone)/LeftButtons/PlanetMapButton");
            GameHost.Frames(100);

            Planet.DebugOptions("Auto Build");
            Assert.NotNull(Planet.BuildElevator());
            Planet.OpenMap();
            Assert.False(GM.PlanetMapUI.VisibilityOfflineGO.activeInHierarchy);

            string dropdown = Planet.LeftPanel + "UISectionV2(Clone)[0]/Container/SectionItemDropdown(Clone)/Dropdown";
            Assert.StartsWith(dropdown + ": dropdown \"Normal\"", Game.Line(dropdown));
            Assert.Contains("Build a vehicle bay first.", Game.Line(Planet.LeftPanel + "UISectionV2(Clone)[1]/Container/SectionItemText(Clone)"));

            // The camera starts over the facility.
            Planet.MouseOver(map.FacilityTile);
            Assert.Same(map.FacilityTile, GM.PlanetMapUI.TileUnderMouse);
            Assert.Equal(new[] { "text \"Facility\"" }, Planet.HoverInfo());

            // A land tile beside it, explored from the start; its biome is not known before a scan.
            PlanetMapTile land = map.FacilityTile.Neighbors.First(t => t != null && !t.IsWater && t.Entities.Count == 0);
            Assert.True(land.Explored);
            Planet.MouseOver(land);
            Assert.Same(land, GM.PlanetMapUI.TileUnderMouse);
            Assert.Equal(new[] { "text \"Unknown Biome\"", "text \"Explore or scan to learn more.\"" }, Planet.HoverInfo());

            Planet.Click(map.FacilityTile);
            Assert.Same(map.FacilityEntity, GM.SelectionMgr.SelectedEntity);
            GameHost.Frames(5);
            Assert.NotNull(Game.Line(Planet.Win + "ui_entitywindowV2(Clone)/Header/Title: text \"Facility\""));

            // The biome colour is recorded first, so the test can show that heat mode changes the
            // hex and that biome mode brings back exactly the same colour.
            Color biomeColor = TileColor(land);
            // Dropdown index 3 is Heat and index 0 is Biome, as the mode checks that follow
            // confirm.
            Game.Do("choose " + dropdown + " 3");
            Assert.Equal(EMapMode.Heat, map.MapMode);
            Assert.NotNull(Game.Line(Planet.LeftPanel + "UISectionV2(Clone)[0]/Container/UISectionItemGradientMeter(Clone)/LabelRight: text \"High\""));
            Assert.NotEqual(biomeColor, TileColor(land));
            Game.Do("choose " + dropdown + " 0");
            Assert.Equal(EMapMode.Biome, map.MapMode);
            Assert.Equal(biomeColor, TileColor(land));

            // A click on the minimap a quarter of the way across, half way up, centres the view there.
            Vector3[] corners = new Vector3[4];
            ((RectTransform)GM.PlanetMapUI.transform.Find("Minimap/MinimapImage")).GetWorldCorners(corners);
            // InvariantCulture keeps a dot as the decimal separator in the "mouse" command
            // whatever the machine's locale. GetWorldCorners gives bottom-left at [0] and
            // top-right at [2], so with corners from x 100 to 300 the click lands at x 150.
            Game.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1}",
                Mathf.Lerp(corners[0].x, corners[2].x, 0.25f), Mathf.Lerp(corners[0].y, corners[2].y, 0.5f)));
            Game.Do("mousedown 0");
            Game.Do("mouseup 0");
            Assert.Equal(map.MapPhysicalWidth / 4f, GM.PlanetMapCamera.ViewPosition.x, 1);
            // The height is cut to a whole number before halving, so a height of 86.6 is expected
            // as 43; both checks allow a difference of about a tenth of a unit.
            Assert.Equal((int)map.MapPhysicalHeight / 2f, GM.PlanetMapCamera.ViewPosition.z, 1);
            Game.Do("key D");
            Assert.True(GM.PlanetMapCamera.ViewPosition.x > map.MapPhysicalWidth / 4f + 0.5f);
        }

        private static PlanetMapTile Nearest(PlanetMapTile from, System.Func<PlanetMapTile, bool> match)
        {
            // OrderBy is stable, so tiles at the same distance go to the one listed first in
            // TilesList; First throws when no tile matches.
            return GM.PlanetMap.TilesList.Where(match).OrderBy(t => t.DistanceTo(from)).First();
        }

        // The planet map's build menu places surface structures: not on water or mountains, a mining platform
        // only where there is ore; a radar platform looks around its tile.
        [Fact]
        public void SurfaceStructuresArePlacedFromTheBuildMenuOnTilesThatAllowThem()
        {
            Planet.NewWorld("artifact");
            Planet.DebugOptions("Auto Build");
            Planet.BuildElevator();
            Planet.OpenMap();
            PlanetMap map = GM.PlanetMap;
            string menu = Planet.Map + "BuildMenu/";

            Game.Do("click " + Planet.Map + "BuildMenuButton");
            Assert.NotNull(Game.Line(menu + "Header: text \"Surface Structures\""));
            // The mining and the radar platform; the vehicle bay, solar array and power pole wait for research.
            Assert.Equal(2, Game.Screen().Count(l => l.StartsWith(menu + "ListContent/BuildObjectListItem(Clone)[")));

            // Item 1 is the radar platform, as the outpost's name checked below shows.
            Game.Do("click " + menu + "ListContent/BuildObjectListItem(Clone)[1]");
            Assert.Equal(ConstructionManager.EBuildMode.BuildStructure, GM.ConstructionMgr.Mode);
            PlanetMapTile blocked = Nearest(map.FacilityTile, t => t.IsWater || t.IsMountain);
            Planet.CenterOn(blocked);
            // Clicking a blocked tile places nothing and leaves build mode on, so the next click
            // can still place the radar.
            Planet.Click(blocked);
            Assert.False(map.SurfaceOutpostAtTile(blocked));
            Assert.Equal(ConstructionManager.EBuildMode.BuildStructure, GM.ConstructionMgr.Mode);

            PlanetMapTile land = Nearest(map.FacilityTile, t => !t.IsWater && !t.IsMountain && t.Entities.Count == 0 && t.DistanceTo(map.FacilityTile) > 2);
            // At least one tile in range must still be unexplored before the radar is placed, or
            // the check that every tile is explored afterwards would prove nothing.
            Assert.Contains(map.GetTilesInRange(land, 8), t => !t.Explored);
            Planet.CenterOn(land);
            Planet.Click(land);
            // A successful placement ends build mode.
            Assert.Equal(ConstructionManager.EBuildMode.None, GM.ConstructionMgr.Mode);
            ESurfaceOutpost radar = map.SurfaceOutposts.Values.Single();
            Assert.Equal("remote_radar_platform", radar.Name);
            Assert.Same(land, radar.ActiveTile);
            Assert.All(map.GetTilesInRange(land, 8), t => Assert.True(t.Explored));
            Planet.MouseOver(land);
            Assert.Equal(new[] { "text \"Radar Platform\"" }, Planet.HoverInfo());

            Game.Do("click " + Planet.Map + "BuildMenuButton");
            // Item 0 is the mining platform: it is refused on bare land and accepted on ore.
            Game.Do("click " + menu + "ListContent/BuildObjectListItem(Clone)[0]");
            PlanetMapTile bare = Nearest(land, t => !t.IsWater && !t.IsMountain && t.Entities.Count == 0);
            Planet.Click(bare);
            Assert.False(map.SurfaceOutpostAtTile(bare));
            // Only ore on explored tiles is considered, nearest to the radar, since that area was
            // uncovered.
            ESurfaceResource ore = GM.WorldMgr.FindFacilityEntities<ESurfaceResource>().Where(r => r.ActiveTile.Explored).OrderBy(r => r.ActiveTile.DistanceTo(land)).First();
            Planet.CenterOn(ore.ActiveTile);
            Planet.Click(ore.ActiveTile);
            Assert.IsType<EMiningPlatform>(map.SurfaceOutposts.Values.Single(o => o.ActiveTile == ore.ActiveTile));
        }

        // The vehicle bay (built next to the facility) assembles vehicles: the chosen vehicle waits for a
        // technician to bring its materials (or is called off); the debug build makes it at once; taking a docked
        // vehicle apart gives its materials back.
        [Fact]
        public void VehicleBayAssemblesTheChosenVehicle()
        {
            Planet.NewWorld("mercury");
            // Ignoring research opens all five surface structures, against two in the previous
            // test.
            Planet.DebugOptions("Ignore Required Research", "Auto Build");
            Planet.BuildElevator();
            Planet.OpenMap();
            PlanetMap map = GM.PlanetMap;

            Game.Do("click " + Planet.Map + "BuildMenuButton");
            Assert.Equal(5, Game.Screen().Count(l => l.StartsWith(Planet.Map + "BuildMenu/ListContent/BuildObjectListItem(Clone)[")));
            Game.Do("click " + Planet.Map + "BuildMenu/ListContent/BuildObjectListItem(Clone)[0]");
            // A tile two away from the facility is refused for the bay, while a neighbour is
            // accepted.
            PlanetMapTile away = Nearest(map.FacilityTile, t => !t.IsWater && !t.IsMountain && t.Entities.Count == 0 && t.DistanceTo(map.FacilityTile) == 2);
            Planet.Click(away);
            Assert.False(map.SurfaceOutpostAtTile(away));
            PlanetMapTile beside = map.FacilityTile.Neighbors.First(t => t != null && !t.IsWater && !t.IsMountain && t.Entities.Count == 0);
            Planet.Click(beside);
            ESurfaceOutpost bay = map.GetSurfaceOutpost("sf_vehiclebay");
            Assert.Same(beside, bay.ActiveTile);

            Planet.Click(beside);
            GameHost.Frames(5);
            string section = Planet.EntityWindow("Vehicle Bay") + "/TabContents/TabContent_tab_info/SectionContent/UISectionV2(Clone)[1]/";
            Assert.NotNull(Game.Line(section + "Header: button \"Vehicle Assembly\""));
            Assert.Equal(new[] { "Rover", "Ore Harvester", "Outpost Builder" }, Planet.Options(section + "Container/SectionItemDropdown(Clone)/Dropdown"));
            Game.Do("choose " + section + "Container/SectionItemDropdown(Clone)/Dropdown 1");
            // The Ore Harvester's quantity of 40 is the same amount of steel that comes back when
            // it is taken apart.
            Assert.NotNull(Game.Line(section + "Container/UISectionItemGrid(Clone)/Grid/UISectionItemEntityItemQty(Clone)[0]: button \"40\""));
            Game.Do("click " + section + "Container/SectionItemButton(Clone)");
            CVehicleAssembly assembly = bay.FindComponent<CVehicleAssembly>();
            Assert.Equal("rcp_vehicle_miner", assembly.ActiveRecipe.Name);
            Assert.False(assembly.HasMaterials);
            Assert.NotNull(Game.Line(section + "Container/SectionItemText(Clone): text \"Waiting for a Technician to bring the materials.\""));
            // The section, rebuilt for the order, still collapses and opens from its header.
            Game.Do("click " + section + "Header");
            Assert.Null(Game.Line(section + "Container/SectionItemText(Clone): text \"Waiting for a Technician to bring the materials.\""));
            Game.Do("click " + section + "Header");
            // With an order active, the same button calls the order off.
            Game.Do("click " + section + "Container/SectionItemButton(Clone)");
            Assert.Null(assembly.ActiveRecipe);
            Assert.Empty(map.CreatedVehicles);

            // The section shows the call-off once the window opens again.
            Planet.Click(beside, 1);
            // Debug is enabled before the window opens again, so the next order is built at once.
            Planet.DebugOptions("Enable Debug");
            Planet.Click(beside);
            GameHost.Frames(5);
            // The window was closed, so the section path is built again.
            section = Planet.EntityWindow("Vehicle Bay") + "/TabContents/TabContent_tab_info/SectionContent/UISectionV2(Clone)[1]/";
            Game.Do("choose " + section + "Container/SectionItemDropdown(Clone)/Dropdown 1");
            Game.Do("click " + section + "Container/SectionItemButton(Clone)");
            GDVehicle vehicle = map.CreatedVehicles.Single();
            Assert.Equal("pmvd_miner", vehicle.Name);
            Assert.True(map.IsVehicleInBay(vehicle));
            string item = Planet.LeftPanel + "UISectionV2(Clone)[1]/Container/UISectionItemVehicle(Clone)/";
            Assert.NotNull(Game.Line(item + "Name: text \"Ore Harvester\""));
            Assert.NotNull(Game.Line(item + "ActionInfo/Text: text \"Docked\""));

            // The steel is counted before deconstruction; the refund shows only after some frames
            // pass.
            int steel = GM.InventoryMgr.ItemQuantityInWorld("res_steel");
            Game.Do("click " + item + "DeconstructBtn");
            Game.Do("click " + Shell.OkCancel + "OkBtn");
            Assert.Empty(map.CreatedVehicles);
            GameHost.Frames(5);
            Assert.Equal(steel + 40, GM.InventoryMgr.ItemQuantityInWorld("res_steel"));
        }

        // A docked vehicle's equipment slot in the map's vehicle list opens the equipment chooser; the battery
        // picked waits in the slot (the vehicle can't embark) until a technician, done with the start room's repairs,
        // brings it from the elevator and installs it, raising the power store; removing it gives the battery back.
        [Fact]
        public void VehicleEquipmentIsPickedInTheVehicleListAndInstalledByATechnician()
        {
            Planet.NewWorld("mercury");
            Planet.DebugOptions("Ignore Required Research", "Auto Build");
            Planet.BuildElevator();
            GDColonist technician = ColonistHelpers.WakeColonist();
            Build.MakeJobRole(technician, "prof_technician");
            Planet.SpawnItems("Equipment", "Vehicle Battery", "Spawn 1x");
            Planet.DebugOptions("Enable Debug");
            string item = Planet.AssembledVehicle("Rover");
            GDVehicle rover = GM.PlanetMap.CreatedVehicles.Single();
            // The base maximum is recorded so that the battery's +250 and its removal can both be
            // checked against it.
            float power = rover.Attributes["va_powerstore"].Max;

            Game.Do("click " + item + "/Equipment/UISectionItemVehicleEquipmentSlot(Clone)[1]");
            GameHost.Frames(5);
            // The chooser's button reading "1" is the single spawned battery.
            string battery = Game.PathOf(Planet.Win + "ModalBackground(Clone)/ui_equipmentchooserV2(Clone)/", "button \"1\"");
            Game.Do("click " + battery);
            CEquipment equipment = rover.Equipment;
            Assert.Equal("eq_vehiclebattery", equipment.EquipmentToBeInstalledInSlot(1).Name);
            Assert.Null(Game.Line(item + "/EmbarkBtn"));
            Assert.NotNull(Game.Line(item + "/Equipment/UISectionItemVehicleEquipmentSlot(Clone)[1]/IconContainer/Icon: image eq_vehiclebattery"));

            Game.Do("click " + ColonistHelpers.Hud + "TopBar/GameSpeed/SpeedHyper");
            // The loop stops as soon as the battery is installed, with a limit of 9000 frames at
            // hyper speed.
            for (int i = 0; i < 300 && equipment.EquipmentInSlot(1) == null; i++) GameHost.Frames(30);
            Assert.Equal("eq_vehiclebattery", equipment.EquipmentInSlot(1).Name);
            Assert.Equal(power + 250, rover.Attributes["va_powerstore"].Max);
            Assert.NotNull(Game.Line(item + "/EmbarkBtn"));

            Game.Do("click " + item + "/Equipment/UISectionItemVehicleEquipmentSlot(Clone)[1]");
            Game.Do("click " + Shell.OkCancel + "OkBtn");
            Assert.Null(equipment.EquipmentInSlot(1));
            Assert.Equal(power, rover.Attributes["va_powerstore"].Max);
            // Exactly one battery exists in the world again once it is removed.
            Assert.Equal(1, GM.InventoryMgr.ItemQuantityInWorld("eq_vehiclebattery"));
            Assert.Null(Game.Line(item + "/Equipment/UISectionItemVehicleEquipmentSlot(Clone)[1]/IconContainer/Icon"));
        }

        // A docked vehicle embarks from the vehicle list: the expedition window takes its passenger and supplies,
        // the vehicle comes out beside the facility and the hauler boards it; docking brings both back.
        [Fact]
        public void VehicleEmbarksWithItsCrewAndDocksBack()
        {
            Planet.NewWorld("mercury");
            GDColonist crew;
            ESurfaceVehicle vehicle = Planet.CrewedVehicle("Rover", out crew);
            PlanetMap map = GM.PlanetMap;

            // The vehicle comes out on the facility's first neighbour.
            Assert.Same(map.FacilityTile.Neighbors[0], vehicle.ActiveTile);
            Assert.False(map.IsVehicleInBay(vehicle.VehicleData));
            CVehiclePassengers passengers = vehicle.FindComponent<CVehiclePassengers>();
            Assert.Same(crew, passengers.Passengers[0].Parent);
            Assert.True(passengers.Passengers[0].IsBoarded());
            Assert.False(crew.IsInFacility);
            Assert.Equal(1, vehicle.Inventory.ItemInventory.ItemQuantity("food_ration"));
            string expedition = Planet.LeftPanel + "UISectionV2(Clone)[2]/Container/UISectionItemExpedition(Clone)/";
            // One passenger out of three seats.
            Assert.NotNull(Game.Line(expedition + "Passengers: text \"1/3 " + crew.ColonistName + "\""));
            string item = Planet.LeftPanel + "UISectionV2(Clone)[1]/Container/UISectionItemVehicle(Clone)/";
            // An embarked vehicle offers no Embark button.
            Assert.Null(Game.Line(item + "EmbarkBtn"));

            // The GDVehicle is kept because docking removes the surface vehicle from
            // SurfaceVehicles, and the bay check after docking needs the data object.
            GDVehicle data = vehicle.VehicleData;
            Game.Do("click " + item + "VehicleBtn");
            Assert.Same(vehicle, GM.SelectionMgr.SelectedEntity);
            Game.Do("click " + Build.IconOwner(Planet.Map + "VehicleActionBar/ActionButtons/", "IconDock"));
            GameHost.Frames(5);
            Assert.Empty(map.SurfaceVehicles);
            Assert.True(map.IsVehicleInBay(data));
            Assert.True(crew.IsInFacility);
            Assert.NotNull(Game.Line(item + "ActionInfo/Text: text \"Docked\""));
        }

        // A crewed rover drives where the player clicks (Move), scans the biome there (Biome Scan:
        // the notice opens the results), then explores the point of interest the player picks (Explore: the tile
        // clicked, the right button ends the choice): it drives there, the POI's story plays with a risky choice whose
        // result (success or failure) is told, the POI is gone and the rover heads home.
        [Fact]
        public void RoverDrivesScansTheBiomeThenExploresAPointOfInterest()
        {
            Planet.NewWorld("hermes");
            GDColonist crew;
            ESurfaceVehicle vehicle = Planet.CrewedVehicle("Rover", out crew);
            string actions = Planet.Map + "VehicleActionBar/ActionButtons/";
            string vehicleBtn = Planet.LeftPanel + "UISectionV2(Clone)[1]/Container/UISectionItemVehicle(Clone)/VehicleBtn";

            Game.Do("click " + vehicleBtn);
            // The target is exactly three tiles away, so the move involves real driving.
            PlanetMapTile target = Nearest(vehicle.ActiveTile, t => !t.IsWater && !t.IsMountain && t.Entities.Count == 0 && t.DistanceTo(vehicle.ActiveTile) == 3);
            Game.Do("click " + Build.IconOwner(actions, "IconMove"));
            Planet.Click(target);
            for (int i = 0; i < 100 && vehicle.ActiveTile != target; i++) GameHost.Frames(30);
            Assert.Same(target, vehicle.ActiveTile);

            // The rover's Biome Scan tells the tile's biome (and finds one of its discoveries).
            Assert.True(target.Biome.AvailableToScan());
            Game.Do("click " + Build.IconOwner(actions, "IconScan"));
            Assert.IsType<CVehicleActionBiomeScan>(vehicle.CurrentAction);
            for (int i = 0; i < 100 && vehicle.CurrentAction != null; i++) GameHost.Frames(30);
            // The notice is found by its text line, and dropping "/Text" from that path gives the
            // notice itself, which is what gets clicked.
            Game.Do("click " + ColonistHelpers.PathOf("Canvas/ui_gamehud(Clone)/NoticePanel/", "/Text: text \"A biome scan is complete.\"").Replace("/Text", ""));
            GameHost.Frames(5);
            Assert.NotNull(Game.Line(Planet.Win + "ui_wincanistercontents(Clone)/Header: text \"Scan Results: " + target.Biome.DisplayName + "\""));
            Game.Do("click " + Planet.Win + "ui_wincanistercontents(Clone)/OkButton");

            // The points of interest were spawned by their data: so many of each, on the biomes allowed (the
            // signal's Lua condition holds in a new game).
            var spawned = GM.WorldMgr.FindFacilityEntities<ESurfacePOI>().Select(p => new { p.FindComponent<CPOIData>().Data.Name, Biome = p.ActiveTile.Biome.Name }).ToList();
            Assert.Equal(new[] { "poi_cache", "poi_cache", "poi_signal", "poi_wreckage", "poi_wreckage", "poi_wreckage" }, spawned.Select(p => p.Name).OrderBy(n => n));
            Assert.DoesNotContain(spawned, p => p.Biome == "biome_ocean" || p.Biome == "biome_lake");
            Assert.All(spawned.Where(p => p.Name == "poi_cache"), p => Assert.Contains(p.Biome, new[] { "biome_plains", "biome_desert", "biome_tundra" }));

            // The minimap's click deselects: the view is moved first, then the rover picked from the vehicle list.
            ESurfacePOI poi = GM.WorldMgr.FindFacilityEntities<ESurfacePOI>().OrderBy(p => p.ActiveTile.DistanceTo(target)).First();
            Planet.CenterOn(poi.ActiveTile);
            Game.Do("click " + vehicleBtn);
            Game.Do("click " + Build.IconOwner(actions, "IconExplore"));
            Planet.Click(poi.ActiveTile);
            // The second click ends the choice of destinations.
            Planet.Click(poi.ActiveTile, 1);
            string story = Planet.Win + "ui_storyplayer2(Clone)/";
            // The test waits for the story window, which appears only once the rover has arrived.
            for (int i = 0; i < 100 && Game.Line(story) == null; i++) GameHost.Frames(30);
            Assert.Same(poi.ActiveTile, vehicle.ActiveTile);
            Assert.NotNull(Game.Line(story + "Header: text \"Crash Site\""));
            string choices = story + "BottomSection/SectionContent/UISection(Clone)/Container/UISectionItemStoryChoiceBtn(Clone)";
            Game.Do("click " + choices + "[0]");
            GameHost.Frames(5);
            Assert.Contains(Game.Line(story + "TopSection/SectionContent/UISection(Clone)/Container/SectionItemText(Clone)"),
                new[] { story + "TopSection/SectionContent/UISection(Clone)/Container/SectionItemText(Clone): text \"The team pries loose plates and wiring.\"",
                        story + "TopSection/SectionContent/UISection(Clone)/Container/SectionItemText(Clone): text \"The wreck shifts and the team backs off empty handed.\"" });
            // A critical result tells one more line before the last choice.
            for (int i = 0; i < 3 && Game.Line(choices) != null; i++) Game.Do("click " + choices);
            GameHost.Frames(60);
            Assert.DoesNotContain(poi, GM.WorldMgr.FindFacilityEntities<ESurfacePOI>());
            // After the visit the rover is docking, which means it is heading home.
            Assert.IsType<CVehicleActionDock>(vehicle.CurrentAction);
        }

        // An ore harvester mines the surface deposit the player clicks (Mine Tile): it drives there,
        // digs the deposit out down to the depth it reaches (the spent deposit is gone), then brings the ore home to the
        // facility through the bay.
        [Fact]
        public void OreHarvesterMinesAResourceTileAndBringsTheOreHome()
        {
            Planet.NewWorld("mercury");
            GDColonist crew;
            ESurfaceVehicle vehicle = Planet.CrewedVehicle("Ore Harvester", out crew);
            ESurfaceResource ore = GM.WorldMgr.FindFacilityEntities<ESurfaceResource>().OrderBy(r => r.ActiveTile.DistanceTo(vehicle.ActiveTile)).First();
            CSurfaceHarvestable deposit = ore.Harvestable;
            // The deposit must hold something within the harvester's reach, or the mining checks
            // would prove nothing.
            Enums.ESurfaceResDepth depth = vehicle.FindComponent<CVehicleActionMineTile>().MaxHarvestDepth;
            float amount = deposit.ResourceAmountUpToDepth(depth);
            Assert.True(amount > 0);

            Planet.CenterOn(ore.ActiveTile);
            Game.Do("click " + Planet.LeftPanel + "UISectionV2(Clone)[1]/Container/UISectionItemVehicle(Clone)/VehicleBtn");
            // The fifth action button is checked to be Mine by its icon before it is clicked.
            string mineTile = Planet.Map + "VehicleActionBar/ActionButtons/ActionButtonTemplate(Clone)[4]";
            Assert.NotNull(Game.Line(mineTile + "/Icon: image IconMine"));
            Game.Do("click " + mineTile);
            Planet.Click(ore.ActiveTile);
            for (int i = 0; i < 100 && vehicle.CurrentAction != null; i++) GameHost.Frames(30);
            Assert.Null(vehicle.CurrentAction);
            Assert.Equal(0, deposit.ResourceAmountUpToDepth(depth));
            Assert.True(vehicle.Inventory.ItemInventory.Empty);
            // The world quantity matches the amount cut to a whole number, so 37.6 would be
            // expected as 37.
            Assert.Equal((int)amount, GM.InventoryMgr.ItemQuantityInWorld(deposit.ResourceID));
            Assert.DoesNotContain(ore, GM.WorldMgr.FindFacilityEntities<ESurfaceResource>());
        }

        // With a map table built, the planet map's Expeditions "+" puts together an expedition on foot: the
        // points of interest picked on the map, a passenger and rations; the party packs, sets off and the POI's story
        // plays on arrival; leaving ends the visit and sends the party home.
        [Fact]
        public void ExpeditionOnFootVisitsThePointsOfInterestPicked()
        {
            Planet.NewWorld("basalt");
            Planet.DebugOptions("Ignore Required Research", "Auto Build");
            Planet.BuildElevator();
            // The expedition panel's "+" needs a map table.
            Assert.NotNull(Planet.BuildInFacility("uisc_science", "map_table"));
            GDColonist crew = Planet.WakeHauler();
            Planet.SpawnItems("Food", "Ration Pack", "Spawn 10x");
            Planet.OpenMap();
            PlanetMap map = GM.PlanetMap;
            Game.Do("click " + Planet.LeftPanel + "UISectionV2(Clone)[2]/Container/SectionItemButton(Clone)");
            GameHost.Frames(5);

            string destinations = Planet.Expedition + "ItemList/SectionContent/UISectionV2(Clone)[0]/Container/";
            ESurfacePOI poi = GM.WorldMgr.FindFacilityEntities<ESurfacePOI>().OrderBy(p => p.ActiveTile.DistanceTo(map.FacilityTile)).First();
            Game.Do("click " + destinations + "SectionItemButton(Clone)");
            Planet.CenterOn(poi.ActiveTile);
            Planet.Click(poi.ActiveTile);
            Planet.Click(poi.ActiveTile, 1);
            GameHost.Frames(5);
            Assert.NotNull(Game.Line(destinations + "SectionItemIconText(Clone)[0]/Text: text \"Crash Site\""));
            Game.Do("click " + Planet.Expedition + "Details/SectionContent/UISectionV2(Clone)/Container/SectionItemButton(Clone)");
            Game.Do("click " + Planet.Win + "ModalBackground(Clone)/ui_wincolonistselector(Clone)/SectionContent/UISectionV2(Clone)/Container/UISectionItemColonistSelectItem(Clone)");
            Game.Do("click " + Planet.Win + "ModalBackground(Clone)/ui_wincolonistselector(Clone)/Buttons/ApplyButton");
            string ration = ColonistHelpers.PathOf(Planet.Expedition, "/Label: text \"Ration Pack\"").Replace("/Label", "");
            // Two increments give the two rations checked on arrival.
            Game.Do("click " + ration + "/IncrementBtn");
            Game.Do("click " + ration + "/IncrementBtn");
            Game.Do("click " + Planet.Expedition + "EmbarkButton");

            ESurfaceVehicle party = map.SurfaceVehicles.Single();
            Assert.Equal("pm_expedition", party.Name);
            Game.Do("click " + ColonistHelpers.Hud + "TopBar/GameSpeed/SpeedHyper");
            string story = Planet.Win + "ui_storyplayer2(Clone)/";
            for (int i = 0; i < 200 && Game.Line(story) == null; i++) GameHost.Frames(30);
            Assert.Same(poi.ActiveTile, party.ActiveTile);
            Assert.Same(crew, party.FindComponent<CVehiclePassengers>().Passengers[0].Parent);
            Assert.Equal(2, party.Inventory.ItemInventory.ItemQuantity("food_ration"));
            Assert.NotNull(Game.Line(story + "Header: text \"Crash Site\""));
            // Choice 1 leaves the POI, which ends the visit and sends the party home.
            Game.Do("click " + story + "BottomSection/SectionContent/UISection(Clone)/Container/UISectionItemStoryChoiceBtn(Clone)[1]");
            GameHost.Frames(60);
            Assert.DoesNotContain(poi, GM.WorldMgr.FindFacilityEntities<ESurfacePOI>());
            Assert.IsType<CVehicleActionDock>(party.CurrentAction);
        }

        // A surface power link built in the facility joins the power grid of a solar array placed next to the
        // facility on the surface: by day the array's power shows on the HUD's power meter.
        [Fact]
        public void SolarArrayOnTheSurfacePowersTheFacilityThroughTheLink()
        {
            Planet.NewWorld("mercury");
            Planet.DebugOptions("Ignore Required Research", "Auto Build");
            Planet.BuildElevator();
            EStructure link = Planet.BuildInFacility("uisc_power", "surface_power_link");
            Assert.NotNull(link);
            Planet.OpenMap();
            PlanetMap map = GM.PlanetMap;
            Game.Do("click " + Planet.Map + "BuildMenuButton");
            Game.Do("click " + Build.IconOwner(Planet.Map + "BuildMenu/ListContent/", "sf_solar_array"));
            PlanetMapTile beside = map.FacilityTile.Neighbors.First(t => t != null && !t.IsWater && !t.IsMountain && t.Entities.Count == 0);
            Planet.Click(beside);
            ESurfaceOutpost solar = map.GetSurfaceOutpost("sf_solar_array");
            Assert.Same(beside, solar.ActiveTile);
            Assert.NotNull(link.FindComponent<CElectricFacilityToSurfaceConnector>().PowerNetwork);
            Assert.Same(link.FindComponent<CElectricFacilityToSurfaceConnector>().PowerNetwork, solar.FindComponent<CElectricSurfaceConnector>().PowerNetwork);

            string meter = "Canvas/ui_gamehud(Clone)/TopBar/Meters/PowerMeter/InnerText: text ";
            // Before any time passes, the meter reads 0W / 0W.
            Assert.NotNull(Game.Line(meter + "\"0W / 0W\""));
            Game.Do("click " + ColonistHelpers.Hud + "TopBar/GameSpeed/SpeedHyper");
            // The loop waits until the time of day reaches its half, which bounds the wait at 6000
            // frames.
            for (int i = 0; i < 100 && GM.TimeMgr.CurrentTimeOfDayPercent < 0.5f; i++) GameHost.Frames(60);
            // The meter must show the array's output as 590 to 600 W, for example "0W / 597W".
            Assert.Matches("\"0W / (59\\d|600)W\"$", Game.Line(meter));
        }

        // The build menu's object (its category and entity icons) dragged from one cell to another.
        private static void Place(string category, string entity, Cell from, Cell to)
        {
            Build.PickBuildItem(category, entity);
            Utilities.Drag(from, to);
            Game.Do("mousedown 1");
            Game.Do("mouseup 1");
        }

        // A comm station in the facility, powered by a solar array on the surface through the surface
        // power link and a conduit, with a scientist at it, scans the surface for sub-surface resources tile by tile
        // from the facility outwards; its window tells the scan.
        [Fact]
        public void CommStationScientistScansTheSurfaceForResources()
        {
            Utilities.NewWorldAutoBuild();
            Planet.BuildElevator();
            EColonist scientist = Eco.WakeColonist();
            Eco.SetJobRoles("Scientist", "None", "None");

            // A free row of floor the scientist walks to, with rock or walls below: the comm station placed on it (the
            // next row tried when something beside it takes the click), the link and the conduit under the station,
            // then the row below, where the station's seat is, mined out.
            System.Func<Cell, bool> free = c => c != null && c.IsWalkable() && c.GetCellLayer(Enums.ECellLayer.Structure).EntityCount == 0
                && c.GetCellLayer(Enums.ECellLayer.Item).EntityCount == 0 && scientist.NavAgent.IsPathPossible(c.WorldPosition, false);
            System.Func<Cell, bool> plain = c => c != null && c.GetCellLayer(Enums.ECellLayer.Item).EntityCount == 0 && c.FindGameEntity("floor_water") == null
                && c.GetCellLayer(Enums.ECellLayer.Structure).Entities.All(e => e is EWall || e.FindComponent<CMineable>() != null);
            Cell link = null;
            // A row qualifies when five cells from the candidate rightwards are free and reachable
            // and the five below hold only rock or walls. The link goes at offset 0, the conduit
            // covers 1 to 4 and the station sits at 2. Only the ten rows nearest the scientist are
            // tried.
            foreach (Cell c in Utilities.Facility.CellsFlat.Where(c => Enumerable.Range(0, 5).All(i => free(Utilities.Offset(c, i, 0)) && plain(Utilities.Offset(c, i, -1))))
                         .OrderBy(c => Vector3.Distance(c.WorldPosition, scientist.Transform.Position)).Take(10).ToList())
            {
                Place("uisc_science", "comm_station", Utilities.Offset(c, 2, 0), Utilities.Offset(c, 2, 0));
                // A placement can be refused without any error, so the station is looked up on its
                // cell; if it isn't there, the next row is tried.
                if (Utilities.Offset(c, 2, 0).FindGameEntity("comm_station") == null) continue;
                link = c;
                break;
            }
            Place("uisc_power", "surface_power_link", link, link);
            Place("uisc_power", "power_conduit", Utilities.Offset(link, 1, 0), Utilities.Offset(link, 4, 0));
            // The row below may hold walls as well as rock, so mining alone doesn't clear it and
            // the deconstruction has to follow.
            Utilities.Mine(Utilities.Offset(link, 0, -1), Utilities.Offset(link, 4, -1));
            Utilities.Deconstruct("DeconStructure", Utilities.Offset(link, 0, -1), Utilities.Offset(link, 4, -1));
            GameEntity comm = Utilities.Offset(link, 2, 0).FindGameEntity("comm_station");
            Assert.NotNull(comm);

            Planet.OpenMap();
            PlanetMap map = GM.PlanetMap;
            Game.Do("click " + Planet.Map + "BuildMenuButton");
            Game.Do("click " + Build.IconOwner(Planet.Map + "BuildMenu/ListContent/", "sf_solar_array"));
            Planet.Click(map.FacilityTile.Neighbors.First(t => t != null && !t.IsWater && !t.IsMountain && t.Entities.Count == 0));
            Game.Do("click " + ColonistHelpers.Hud + "LeftButtons/PlanetMapButton");
            PMResourceScanController scan = GM.PlanetMap.ResourceScanController;
            Game.Do("click " + ColonistHelpers.Hud + "TopBar/GameSpeed/SpeedHyper");
            for (int i = 0; i < 150 && !scan.IsScannedFor(Enums.ESurfaceResDepth.SubSurface, GM.PlanetMap.FacilityTile); i++) GameHost.Frames(60);
            Assert.True(scan.IsScannedFor(Enums.ESurfaceResDepth.SubSurface, GM.PlanetMap.FacilityTile));
            // Only the sub-surface depth is scanned so far, not the deep one.
            Assert.False(scan.IsScannedFor(Enums.ESurfaceResDepth.Deep, GM.PlanetMap.FacilityTile));
            // The scan has moved from the facility tile to one of its neighbours, that is,
            // outwards.
            Assert.NotSame(GM.PlanetMap.FacilityTile, scan.ActiveScanTile);
            Assert.True(GM.PlanetMap.FacilityTile.Neighbors.Contains(scan.ActiveScanTile));
            Utilities.Click(Utilities.Offset(link, 2, 0));
            string section = Utilities.EntityWindow + "TabContents/TabContent_tab_info/SectionContent/UISectionV2(Clone)[1]/";
            Assert.NotNull(Game.Line(section + "Header: button \"Surface Scan\""));
            Assert.NotNull(Game.Line(section + "Container/SectionItemText(Clone)[2]: text \"Scanning\""));
            Assert.NotNull(Game.Line(section + "Container/SectionItemText(Clone)[3]: text \"Scanning " + scan.ActiveScanTile.GPSCoordinates + "\""));
        }

        // Auto-explore: the rover's Explore Automatically scans the biome where it stands, then drives out to
        // unexplored land on its own, which its sight uncovers, until the player clicks the action again.
        [Fact]
        public void RoverExploresOnItsOwn()
        {
            Planet.NewWorld("mercury");
            GDColonist crew;
            ESurfaceVehicle vehicle = Planet.CrewedVehicle("Rover", out crew);
            PlanetMap map = GM.PlanetMap;
            // Explored tiles are counted first, so the run must uncover fifty more.
            int explored = map.TilesList.Count(t => t.Explored);
            PlanetMapTile start = vehicle.ActiveTile;
            Assert.True(start.Biome.AvailableToScan());
            Game.Do("click " + Planet.LeftPanel + "UISectionV2(Clone)[1]/Container/UISectionItemVehicle(Clone)/VehicleBtn");
            string auto = Build.IconOwner(Planet.Map + "VehicleActionBar/ActionButtons/", "IconAutoExplore");
            Game.Do("click " + auto);
            Assert.IsType<CVehicleAutoExplore>(vehicle.CurrentAction);
            for (int i = 0; i < 60 && map.TilesList.Count(t => t.Explored) < explored + 50; i++) GameHost.Frames(30);
            Assert.NotNull(ColonistHelpers.PathOf("Canvas/ui_gamehud(Clone)/NoticePanel/", "/Text: text \"A biome scan is complete.\""));
            Assert.True(map.TilesList.Count(t => t.Explored) >= explored + 50);
            // Being more than three tiles from the start shows the rover drove off on its own.
            Assert.True(vehicle.ActiveTile.DistanceTo(start) > 3);

            Game.Do("click " + auto);
            Assert.Null(vehicle.CurrentAction);
            PlanetMapTile stop = vehicle.ActiveTile;
            // After the stop the rover may finish at most a single tile's step.
            GameHost.Frames(300);
            Assert.True(vehicle.ActiveTile.DistanceTo(stop) <= 1);
        }

        // Investigate: a rover driven onto a point of interest (Move) investigates it there (Investigate): the
        // POI's story plays at once.
        [Fact]
        public void RoverInvestigatesThePointOfInterestItStandsOn()
        {
            Planet.NewWorld("hermes");
            GDColonist crew;
            ESurfaceVehicle vehicle = Planet.CrewedVehicle("Rover", out crew);
            string actions = Planet.Map + "VehicleActionBar/ActionButtons/";
            string vehicleBtn = Planet.LeftPanel + "UISectionV2(Clone)[1]/Container/UISectionItemVehicle(Clone)/VehicleBtn";
            ESurfacePOI poi = GM.WorldMgr.FindFacilityEntities<ESurfacePOI>().OrderBy(p => p.ActiveTile.DistanceTo(vehicle.ActiveTile)).First();
            Planet.CenterOn(poi.ActiveTile);
            Game.Do("click " + vehicleBtn);
            string investigate = Build.IconOwner(actions, "IconInvestigate");
            // Investigate while the rover is off the POI starts no action.
            Game.Do("click " + investigate);
            Assert.Null(vehicle.CurrentAction);
            Game.Do("click " + Build.IconOwner(actions, "IconMove"));
            Planet.Click(poi.ActiveTile);
            for (int i = 0; i < 100 && vehicle.ActiveTile != poi.ActiveTile; i++) GameHost.Frames(30);
            Assert.Same(poi.ActiveTile, vehicle.ActiveTile);
            GameHost.Frames(60);
            Game.Do("click " + investigate);
            GameHost.Frames(5);
            Assert.NotNull(Game.Line(Planet.Win + "ui_storyplayer2(Clone)/Header: text \"Crash Site\""));
        }
    }
}
