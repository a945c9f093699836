// The Build group's jobs, driven through the host as a player does.
using System.Linq;
using MercuryFallen.Host;
using Xunit;

namespace MercuryFallen.Tests
{
    public class BuildTests
    {
        // The HUD's build menu, a wall picked and dragged along a row of open cells: one wall blueprint per cell.
        [Fact]
        public void BuildMenuDragPlacesARowOfWalls()
        {
            Build.NewGame();
            // Four open cells in a row from the start cell, so the drag covers exactly four.
            Cell start = Build.FindCell(c => Enumerable.Range(0, 4).All(i => Build.Open(Build.At(c.GridPosition.x + i, c.GridPosition.y))));
            Cell end = Build.At(start.GridPosition.x + 3, start.GridPosition.y);

            Build.PickBuildItem("uisc_structure", "wall_metal");
            Build.Drag(start, end);

            var walls = Build.Queued("wall_metal");
            // A drag from x to x + 3 places one wall on each of the 4 cells.
            Assert.Equal(4, walls.Count);
            // Each wall is on its own cell and in that cell's structure layer.
            for (int i = 0; i < 4; i++)
                Assert.Contains(walls, w => w.PrimaryCell == Build.At(start.GridPosition.x + i, start.GridPosition.y) && Build.Structures(w.PrimaryCell).Contains(w));
        }
    
        // Placement rules: nothing is placed on a cell taken by rock, nor a kitchen stove outside a kitchen;
        // on a kitchen floor the stove is placed.
        [Fact]
        public void PlacementIsRefusedOnTakenCellsAndOutsideTheRequiredRoom()
        {
            Build.NewGame();
            // Rock is recognised by the cs_ name prefix.
            Cell rock = Build.FindCell(c => Build.Structures(c).Any(e => e.Name.StartsWith("cs_")));
            Build.PickBuildItem("uisc_structure", "wall_metal");
            Build.Click(rock);
            Assert.Empty(Build.Queued("wall_metal"));
            // The right click ends this placement before the next pick.
            Build.Click(rock, 1);

            // Open and with nothing in its floor layer, so the cell is not yet a kitchen.
            Cell bare = Build.FindCell(c => Build.Open(c) && c.GetCellLayer(Enums.ECellLayer.Floor).EntityCount == 0);
            Build.PickBuildItem("uisc_food", "kitchen_stove");
            Build.Click(bare);
            Assert.Empty(Build.Queued("kitchen_stove"));
            Build.Click(bare, 1);

            // A kitchen floor placed on the same cell, then the stove tried again.
            Build.PickBuildItem("uisc_floors", "rm_floor_kitchen");
            Build.Click(bare);
            Build.Click(bare, 1);
            // The floor is only queued, not built.
            Assert.Single(Build.Queued("rm_floor_kitchen"));
            Build.PickBuildItem("uisc_food", "kitchen_stove");
            Build.Click(bare);
            // Now the stove is placed on the bare cell, though its kitchen floor is still only
            // queued.
            Assert.Equal(bare, Assert.Single(Build.Queued("kitchen_stove")).PrimaryCell);
        }
    
        // With the supply canister opened (steel in store) and a woken colonist made a builder in its window,
        // two placed walls get their steel hauled and are built, and leave the construction queue.
        [Fact]
        public void BuilderHaulsTheMaterialsAndBuildsPlacedWalls()
        {
            ColonistHelpers.NewWorldReady();
            Build.OpenSupplyCanister();
            GDColonist colonist = ColonistHelpers.WakeColonist();
            // Paused so nothing is built while the builder is set up and the walls placed.
            Game.Do("click " + Build.HUD + "TopBar/GameSpeed/SpeedPause");
            Build.MakeBuilder(colonist);

            Cell start = Build.FindCell(c => Enumerable.Range(0, 2).All(i => Build.Open(Build.At(c.GridPosition.x + i, c.GridPosition.y))));
            Build.PickBuildItem("uisc_structure", "wall_metal");
            Build.Drag(start, Build.At(start.GridPosition.x + 1, start.GridPosition.y));
            Build.Click(start, 1);
            var walls = Build.Queued("wall_metal");
            Assert.Equal(2, walls.Count);

            Game.Do("click " + Build.HUD + "TopBar/GameSpeed/SpeedHyper");
            // At most 80 rounds of 50 frames (4,000 frames) at hyper speed; the loop stops once
            // the queue is empty.
            for (int i = 0; i < 80 && Build.Queued("wall_metal").Count > 0; i++) GameHost.Frames(50);
            Assert.All(walls, w => Assert.True(w.BuildInfo.IsDoneWork()));
            // A built wall makes its cell no longer walkable.
            Assert.All(walls, w => Assert.False(w.PrimaryCell.IsWalkable()));
            Assert.Empty(Build.Queued("wall_metal"));
            // 36 is the steel left in the world once both walls are built from the canister's
            // stock.
            Assert.Equal(36, MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_steel"));
        }

        // The construction queue window lists what waits to be built in order; an item's buttons (shown while
        // the pointer is on it) move it to the top or cancel it; Cancel All, confirmed, empties the queue.
        [Fact]
        public void ConstructionQueueWindowReordersAndCancels()
        {
            Build.NewGame();
            Cell start = Build.FindCell(c => Enumerable.Range(0, 3).All(i => Build.Open(Build.At(c.GridPosition.x + i, c.GridPosition.y))));
            Build.PickBuildItem("uisc_structure", "wall_metal");
            Build.Drag(start, Build.At(start.GridPosition.x + 2, start.GridPosition.y));
            Build.Click(start, 1);
            Build.PickBuildItem("uisc_structure", "support_pillar");
            Build.Click(Build.FindCell(Build.Open));
            Build.Click(start, 1);

            Game.Do("click " + Build.HUD + "BottomBar/BuildQueueButton");
            const string win = Build.Win + "ui_winconstructionqueue(Clone)/";
            const string list = win + "SectionContent/UISectionV2(Clone)/Container/UISectionItemReorderableList(Clone)/ListContainer/";
            // Three walls and one pillar make 4 queued; the pillar was placed last, so it is item
            // [3], labelled 4.
            Assert.Equal(win + "QueueCount: text \"4 queued\"", Game.Line(win + "QueueCount"));
            string pillar = list + "UIReorderableListItem(Clone)[3]/UISectionItemBuildQueueItem(Clone)/";
            Assert.Equal(pillar + "Label: text \"4. Support Pillar\"", Game.Line(pillar + "Label"));

            // The click on the label puts the pointer on the item, which shows its buttons.
            Game.Do("click " + pillar + "Label");
            Game.Do("click " + pillar + "Buttons/MoveToTopBtn");
            Assert.Equal("support_pillar", MF.Core.GM.ConstructionMgr.EntitiesToBeBuild[0].ParentAsEntity.Name);
            string first = list + "UIReorderableListItem(Clone)[0]/UISectionItemBuildQueueItem(Clone)/";
            Assert.Equal(first + "Label: text \"1. Support Pillar\"", Game.Line(first + "Label"));

            // After the move the walls are items [1] to [3]; item [1] is cancelled.
            string wall = list + "UIReorderableListItem(Clone)[1]/UISectionItemBuildQueueItem(Clone)/";
            Game.Do("click " + wall + "Label");
            Game.Do("click " + wall + "Buttons/DeconstructBtn");
            // One of three walls cancelled leaves 2 walls and 3 items in all.
            Assert.Equal(2, Build.Queued("wall_metal").Count);
            Assert.Equal(win + "QueueCount: text \"3 queued\"", Game.Line(win + "QueueCount"));

            Game.Do("click " + win + "CancelAllButton");
            // Cancel All asks first; only OK in the confirm window empties the queue.
            Game.Do("click " + Build.Win + "ModalBackground(Clone)/ui_winokcancel(Clone)/OkBtn");
            Assert.Empty(MF.Core.GM.ConstructionMgr.EntitiesToBeBuild);
            // Cancelled walls leave nothing in the structure layers of their cells.
            Assert.All(Enumerable.Range(0, 3), i => Assert.Empty(Build.Structures(Build.At(start.GridPosition.x + i, start.GridPosition.y))));
        }

        // Rotation: a bed (1x2) does not fit where the cell beyond its foot is rock; the rotate key (ink_rotobject,
        // shown while placing) turns it along the row, where it fits.
        [Fact]
        public void RotateKeyTurnsTheFootprintOfTheObjectBeingPlaced()
        {
            Build.NewGame();
            // The cell at x + 1 is open and the one at y + 1 is not, so the bed fits only when
            // turned along the row.
            Cell spot = Build.FindCell(c => Build.Open(c) && Build.Open(Build.At(c.GridPosition.x + 1, c.GridPosition.y))
                && !Build.Open(Build.At(c.GridPosition.x, c.GridPosition.y + 1)));
            Build.PickBuildItem("uisc_living", "bed_basic");
            Assert.Equal(Build.HUD + "ConstructionControlInfo/RotateControlInfo: text \"R\"", Game.Line(Build.HUD + "ConstructionControlInfo/"));
            Build.Click(spot);
            // Unturned, the bed needs the cell at y + 1 and is refused.
            Assert.Empty(Build.Queued("bed_basic"));

            Game.Do("key R");
            Build.Click(spot);
            GameEntity bed = Assert.Single(Build.Queued("bed_basic"));
            // One press of R turns the bed to face East, its footprint now taking the cell at x +
            // 1.
            Assert.Equal(Enums.EFacingDirection.East, bed.FacingDirection);
            Assert.Contains(Build.At(spot.GridPosition.x + 1, spot.GridPosition.y), bed.Footprint.Keys);
        }
    
        // A click on an entity opens its info window (info tab); its enable button turns the entity off; a click
        // on another entity swaps the window (the closed one ends with its close animation, none piles up); Escape
        // closes it.
        [Fact]
        public void EntityWindowShowsTheClickedEntityAndClosesWithoutPilingUp()
        {
            Build.NewGame();
            const string win = Build.Win + "ui_entitywindowV2(Clone)/";
            Cell first = Build.FindCell(c => Build.Structures(c).Any(Build.Machine));
            GameEntity machine = Build.Structures(first).First(Build.Machine);
            Build.Click(first);
            Assert.Equal(win + "Header/Title: text \"" + machine.DisplayName + "\"", Game.Line(win + "Header/Title"));
            Assert.NotNull(Game.Line(win + "TabButtons/TabButton_tab_info: button"));

            // The header's enable button turns the machine off.
            Game.Do("click " + win + "Header/EnableButton");
            Assert.False(machine.Enabled);

            Cell other = Build.FindCell(c => Build.Structures(c).Any(e => Build.Machine(e) && e != machine));
            Build.Click(other);
            // 30 frames let the old window's close animation finish, so only one window is left.
            GameHost.Frames(30);
            Assert.Single(Build.EntityWindows());
            Assert.NotEqual(win + "Header/Title: text \"" + machine.DisplayName + "\"", Game.Line(win + "Header/Title"));

            Game.Do("key Escape");
            GameHost.Frames(30);
            Assert.Empty(Build.EntityWindows());
            // Line gives null once nothing under the window's path is shown.
            Assert.Null(Game.Line(win));
        }
    
        // Rock marked with the HUD's mine button (mining filter on rock), here an ore seam's, is mined out by a colonist
        // made a miner: the cell opens up, the mark is gone and the ore is dropped.
        [Fact]
        public void MinerMinesTheRockMarkedForMining()
        {
            ColonistHelpers.NewWorldReady();
            GDColonist colonist = ColonistHelpers.WakeColonist();
            Game.Do("click " + Build.HUD + "TopBar/GameSpeed/SpeedPause");
            Build.MakeJobRole(colonist, "prof_miner");
            Build.ExploreAll();
            CNavAgent nav = colonist.ColonistEntity.FindComponent<CNavAgent>();
            // An ore seam's rock next to a walkable cell the colonist can path to, so the miner
            // can reach it.
            Cell cell = Build.FindCell(c => Build.Structures(c).Any(e => e.Name == "cs_ironore" || e.Name == "cs_coalore" || e.Name == "cs_copperore")
                && c.NeighborsCardinal.Any(n => n != null && n.IsWalkable() && nav.IsPathPossible(n.WorldPosition)));
            GameEntity rock = Build.Structures(cell).Single();
            string ore = rock.FindComponent<CMineable>().ResourceDroppedID;
            int ores = MF.Core.GM.InventoryMgr.ItemQuantityInWorld(ore);

            Game.Do("click " + Build.HUD + "BottomBar/MineButton");
            // The mine button opens the mining filter with the structure toggle on, so the click
            // marks rock.
            Assert.Equal(Build.HUD + "MiningFilter/Toggles/MineStructure: toggle on", Game.Line(Build.HUD + "MiningFilter/Toggles/MineStructure"));
            Build.Click(cell);
            Assert.True(MF.Core.GM.SelectionMgr.IsEntitySelectedFor(rock, SelectionManager.EMultiSelectType.Mining));
            // Clicked again to leave mining mode before the game runs.
            Game.Do("click " + Build.HUD + "BottomBar/MineButton");

            Game.Do("click " + Build.HUD + "TopBar/GameSpeed/SpeedHyper");
            // At most 40 rounds of 50 frames (2,000 frames) at hyper speed.
            for (int i = 0; i < 40 && !rock.Destroyed; i++) GameHost.Frames(50);
            Assert.True(rock.Destroyed);
            Assert.True(cell.IsWalkable());
            // Mining the rock also removes its mark.
            Assert.Empty(MF.Core.GM.SelectionMgr.GetSelectedEntities(SelectionManager.EMultiSelectType.Mining));
            // This rock drops 3 of its ore into the world.
            Assert.Equal(ores + 3, MF.Core.GM.InventoryMgr.ItemQuantityInWorld(ore));
        }
    
        // Deep mining: the default facility holds iron, coal and copper seams; one laid bare (its rock mined with
        // Auto Mine) is marked for deep mining with the mining filter's floor toggle (SelectionManager filters the ground
        // layer), and a deep driller robot made a miner works it, the iron ore coming out.
        [Fact]
        public void MiningFilterOnFloorMarksABareOreSeamForDeepMining()
        {
            Utilities.NewWorldAutoBuild();
            Utilities.ExploreAll();
            Assert.All(new[] { "floor_ironore", "floor_coal", "floor_copperore" }, id => Assert.NotEmpty(WorldHelpers.FacilityEntities(id)));
            // At least 4 cells from each edge, so the block mined around the seam stays inside the
            // facility.
            Cell seam = Utilities.Facility.CellsFlat.First(c => c.GridPosition.x > 3 && c.GridPosition.y > 3 && c.GridPosition.x < Utilities.Facility.Size.x - 4
                && c.GridPosition.y < Utilities.Facility.Size.y - 4 && c.GetCellLayer(Enums.ECellLayer.Ground).Entities.Any(e => e.Name == "floor_ironore"));
            GameEntity ore = seam.GetCellLayer(Enums.ECellLayer.Ground).Entities.Single();
            // Mine clears the 3 by 4 block from (-1, -2) to (1, 1) around the seam, which opens
            // the seam cell.
            Utilities.Mine(Utilities.Offset(seam, -1, -2), Utilities.Offset(seam, 1, 1));
            Assert.True(seam.IsWalkable());

            Game.Do("click " + Build.HUD + "BottomBar/MineButton");
            // The floor toggle marks ground-layer entities, here the seam, for deep mining instead
            // of rock.
            Game.Do("click " + Build.HUD + "MiningFilter/Toggles/MineFloor");
            Utilities.Click(seam);
            Assert.True(MF.Core.GM.SelectionMgr.IsEntitySelectedFor(ore, SelectionManager.EMultiSelectType.DeepMining));
            Assert.True(ore.FindComponent<CMineable>().DeepMining);
            Game.Do("click " + Build.HUD + "BottomBar/MineButton");

            // the robot spawned as the robot assembler makes it (its recipe waits for the deep driller research)
            GDColonist robot = MF.Core.GM.ColonistMgr.SpawnColonist(Utilities.Offset(seam, 0, -1), EColonistSpawnSource.RobotAssembler, "bot_deepdriller");
            Build.MakeJobRole(robot, "prof_miner");
            int ironOre = MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_ironore");
            // The robot is checked while its work on the seam is under way, once progress has
            // reached 8.
            Utilities.RunUntil(() => ore.FindComponent<CMineable>().WorkProgress >= 8);
            // ?. gives null when the agent has no current action, so the assertion fails instead
            // of throwing.
            Assert.Equal("action_Mine", robot.ColonistEntity.FindComponent<CGOAPAgent>().CurrentAction?.Action.Name);
            Assert.True(MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_ironore") > ironOre);
        }
    
        // The deconstruct key (ink_toggledeconstructmode, Z) opens the deconstruct filter on structures, which marks
        // a debris wall; pressed again it turns the filter to floors, which marks only the floor under the inactive robot;
        // a colonist made a builder takes both down: the wall's steel is dropped, the robot stays.
        [Fact]
        public void BuilderDeconstructsWhatIsMarkedOnTheFilteredLayer()
        {
            ColonistHelpers.NewWorldReady();
            GDColonist colonist = ColonistHelpers.WakeColonist();
            Game.Do("click " + Build.HUD + "TopBar/GameSpeed/SpeedPause");
            Build.MakeBuilder(colonist);
            CNavAgent nav = colonist.ColonistEntity.FindComponent<CNavAgent>();
            Cell wallCell = Build.FindCell(c => Build.Structures(c).Any(e => e.Name == "wall_debris")
                && c.NeighborsCardinal.Any(n => n != null && n.IsWalkable() && nav.IsPathPossible(n.WorldPosition)));
            GameEntity wall = Build.Structures(wallCell).Single();
            Cell robotCell = Build.FindCell(c => Build.Structures(c).Any(e => e.Name == "inactive_robot"));
            GameEntity robot = Build.Structures(robotCell).Single();
            GameEntity floor = robotCell.GetCellLayer(Enums.ECellLayer.Floor).Entities.Single();

            // The first Z opens the deconstruct filter on structures; the second turns it to
            // floors.
            Game.Do("key Z");
            Build.Click(wallCell);
            Game.Do("key Z");
            Assert.Equal(Build.HUD + "DeconstructFilter/Toggles/DeconFloor: toggle on", Game.Line(Build.HUD + "DeconstructFilter/Toggles/DeconFloor"));
            Build.Click(robotCell);
            Game.Do("click " + Build.HUD + "BottomBar/DeconstructButton");
            var marked = MF.Core.GM.SelectionMgr.GetSelectedEntities(SelectionManager.EMultiSelectType.Deconstruction);
            // Marked in click order, wall then floor; the robot standing on the floor is not
            // marked.
            Assert.Equal(new[] { wall, floor }, marked);

            Game.Do("click " + Build.HUD + "TopBar/GameSpeed/SpeedHyper");
            // marked.Count is read each round and ends the loop once the marks are gone; at most
            // 3,000 frames.
            for (int i = 0; i < 60 && marked.Count > 0; i++) GameHost.Frames(50);
            Assert.True(wall.Destroyed && floor.Destroyed);
            Assert.True(wallCell.IsWalkable());
            Assert.False(robot.Destroyed);
            Assert.True(MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_steel") > 0);
        }
    
        // A research computer worn below its repair level (wear stands in for time) shows its durability in its
        // window and is repaired to full by a colonist made a technician; its Reliability section's Inspect Now puts it
        // on the list of objects due for inspection.
        [Fact]
        public void TechnicianRepairsAWornMachineAndInspectNowMakesItDue()
        {
            ColonistHelpers.NewWorldReady();
            GDColonist colonist = ColonistHelpers.WakeColonist();
            Game.Do("click " + Build.HUD + "TopBar/GameSpeed/SpeedPause");
            Build.MakeJobRole(colonist, "prof_technician");
            EStructure bench = (EStructure)ColonistHelpers.PlaceBuilt("research_bench", colonist);
            // Damage of 0.6 leaves durability shown as 39%, low enough to put the bench on the
            // repair list.
            bench.TakeDamagePercent(0.6f);
            Assert.Contains(bench, MF.Core.GM.WorldMgr.ObjectRepairList);

            ColonistHelpers.ClickEntity(bench);
            GameHost.Frames(5);
            Assert.Contains("text \"Durability 39%\"", Game.Line(Eco.EntitySection("Info") + "UISectionItemProgress2(Clone)/Slider/InnerText"));
            // Inspect Now is the Reliability section's button; its effect is checked at the end.
            Game.Do("click " + Eco.EntitySection("Reliability") + "SectionItemButton(Clone)");
            Game.Do("click " + Build.HUD + "TopBar/GameSpeed/SpeedHyper");
            // At most 40 rounds of 50 frames until durability is back at 1 (100%).
            for (int i = 0; i < 40 && bench.Durability.CurrentPercent < 1f; i++) GameHost.Frames(50);
            Assert.Equal(1f, bench.Durability.CurrentPercent);
            Assert.DoesNotContain(bench, MF.Core.GM.WorldMgr.ObjectRepairList);
            Assert.Contains("text \"Durability 100%\"", Game.Line(Eco.EntitySection("Info") + "UISectionItemProgress2(Clone)/Slider/InnerText"));
            Assert.Contains(bench, MF.Core.GM.WorldMgr.ObjectInspectList);
        }
    
        // Built at once with the debug option Auto Build: a lamp's Light Colour button opens the colour chooser,
        // a colour picked there lights the lamp in it; a hologram emitter's window picks the hologram and its colour; a
        // door between two walls is locked from its window (no longer walkable) and unlocked again.
        [Fact]
        public void LampColourHologramAndDoorLockAreSetFromTheirWindows()
        {
            Utilities.NewWorldAutoBuild();
            Game.Do("key Home");
            const string colours = Build.Win + "ui_wincolorchooser(Clone)/SectionContent/UISectionV2(Clone)/Container/UISectionItemGrid(Clone)/Grid/";

            Cell lampCell = Build.FindCell(c => Build.Open(c) && c.Neighbors.All(Build.Open));
            Build.PickBuildItem("uisc_living", "lamp");
            Build.Click(lampCell);
            Build.Click(lampCell, 1);
            CLightSource light = Build.Structures(lampCell).Single().FindComponent<CLightSource>();
            UnityEngine.Color before = light.LightColor;
            Eco.ClickEntity(light.ParentAsEntity);
            Game.Do("click " + Eco.EntitySection("Light Colour") + "UISectionItemColorButton(Clone)/ColorButton");
            // WaitFor holds until the chooser's fourth colour button ([3]) shows.
            Game.Do("click " + Eco.WaitFor(colours + "UISectionItemColorButton(Clone)[3]/ColorButton").Split(':')[0]);
            Assert.NotEqual(before, light.LightColor);
            // Picking a colour closes the chooser.
            Assert.Null(Game.Line(Build.Win + "ui_wincolorchooser"));
            Game.Do("key Escape");

            Cell holoCell = Build.FindCell(c => Build.Open(c) && c.Neighbors.All(Build.Open));
            Build.PickBuildItem("uisc_living", "hologram_emitter");
            Build.Click(holoCell);
            Build.Click(holoCell, 1);
            CHologramEmitter emitter = Build.Structures(holoCell).Single().FindComponent<CHologramEmitter>();
            Eco.ClickEntity(emitter.ParentAsEntity);
            // Option 1 of the hologram dropdown is holo_sun.
            Game.Do("choose " + Eco.EntitySection("Hologram") + "SectionItemDropdown(Clone)/Dropdown 1");
            Assert.Equal("holo_sun", emitter.HologramEntityId);
            Game.Do("click " + Eco.EntitySection("Hologram") + "UISectionItemColorButton(Clone)/ColorButton");
            Game.Do("click " + Eco.WaitFor(colours + "UISectionItemColorButton(Clone)[5]/ColorButton").Split(':')[0]);
            Assert.NotEqual(UnityEngine.Color.white, emitter.Color);
            Game.Do("key Escape");

            // Three open cells from x - 1 to x + 1: walls on both ends, the door in the middle.
            Cell doorCell = Build.FindCell(c => Enumerable.Range(-1, 3).All(i => Build.Open(Build.At(c.GridPosition.x + i, c.GridPosition.y))));
            Build.PickBuildItem("uisc_structure", "wall_metal");
            Build.Click(Build.At(doorCell.GridPosition.x - 1, doorCell.GridPosition.y));
            Build.Click(Build.At(doorCell.GridPosition.x + 1, doorCell.GridPosition.y));
            Build.Click(doorCell, 1);
            Build.PickBuildItem("uisc_structure", "door_single");
            Build.Click(doorCell);
            Build.Click(doorCell, 1);
            EDoor door = Assert.IsType<EDoor>(Build.Structures(doorCell).Single());
            Eco.ClickEntity(door);
            // The Door section's button locks the door; clicked again it unlocks, and while locked
            // its label reads Unlock.
            Game.Do("click " + Eco.EntitySection("Door") + "SectionItemButton(Clone)");
            Assert.True(door.Locked);
            Assert.False(doorCell.IsWalkable());
            Assert.EndsWith("button \"Unlock\"", Game.Line(Eco.EntitySection("Door") + "SectionItemButton(Clone)"));
            Game.Do("click " + Eco.EntitySection("Door") + "SectionItemButton(Clone)");
            Assert.False(door.Locked);
            Assert.True(doorCell.IsWalkable());
        }
    }
}
