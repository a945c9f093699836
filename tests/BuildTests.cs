// The Build group's jobs (jobs.md section 2, jobs 25-32 and 73-78), driven through the host as a player does.
using System.Linq;
using MercuryFallen.Host;
using Xunit;

namespace MercuryFallen.Tests
{
    public class BuildTests
    {
        // Job 25: the HUD's build menu, a wall picked and dragged along a row of open cells: one wall blueprint per cell.
        [Fact]
        public void BuildMenuDragPlacesARowOfWalls()
        {
            Build.NewGame();
            Cell start = Build.FindCell(c => Enumerable.Range(0, 4).All(i => Build.Open(Build.At(c.GridPosition.x + i, c.GridPosition.y))));
            Cell end = Build.At(start.GridPosition.x + 3, start.GridPosition.y);

            Build.PickBuildItem("uisc_structure", "wall_metal");
            Build.Drag(start, end);

            var walls = Build.Queued("wall_metal");
            Assert.Equal(4, walls.Count);
            for (int i = 0; i < 4; i++)
                Assert.Contains(walls, w => w.PrimaryCell == Build.At(start.GridPosition.x + i, start.GridPosition.y) && Build.Structures(w.PrimaryCell).Contains(w));
        }
    
        // Job 25's placement rules: nothing is placed on a cell taken by rock, nor a kitchen stove outside a kitchen;
        // on a kitchen floor the stove is placed.
        [Fact]
        public void PlacementIsRefusedOnTakenCellsAndOutsideTheRequiredRoom()
        {
            Build.NewGame();
            Cell rock = Build.FindCell(c => Build.Structures(c).Any(e => e.Name.StartsWith("cs_")));
            Build.PickBuildItem("uisc_structure", "wall_metal");
            Build.Click(rock);
            Assert.Empty(Build.Queued("wall_metal"));
            Build.Click(rock, 1);

            Cell bare = Build.FindCell(c => Build.Open(c) && c.GetCellLayer(Enums.ECellLayer.Floor).EntityCount == 0);
            Build.PickBuildItem("uisc_food", "kitchen_stove");
            Build.Click(bare);
            Assert.Empty(Build.Queued("kitchen_stove"));
            Build.Click(bare, 1);

            Build.PickBuildItem("uisc_floors", "rm_floor_kitchen");
            Build.Click(bare);
            Build.Click(bare, 1);
            Assert.Single(Build.Queued("rm_floor_kitchen"));
            Build.PickBuildItem("uisc_food", "kitchen_stove");
            Build.Click(bare);
            Assert.Equal(bare, Assert.Single(Build.Queued("kitchen_stove")).PrimaryCell);
        }
    
        // Job 25, rotation: a bed (1x2) does not fit where the cell beyond its foot is rock; the rotate key (ink_rotobject,
        // shown while placing) turns it along the row, where it fits.
        [Fact]
        public void RotateKeyTurnsTheFootprintOfTheObjectBeingPlaced()
        {
            Build.NewGame();
            Cell spot = Build.FindCell(c => Build.Open(c) && Build.Open(Build.At(c.GridPosition.x + 1, c.GridPosition.y))
                && !Build.Open(Build.At(c.GridPosition.x, c.GridPosition.y + 1)));
            Build.PickBuildItem("uisc_living", "bed_basic");
            Assert.Equal(Build.HUD + "ConstructionControlInfo/RotateControlInfo: text \"R\"", Game.Line(Build.HUD + "ConstructionControlInfo/"));
            Build.Click(spot);
            Assert.Empty(Build.Queued("bed_basic"));

            Game.Do("key R");
            Build.Click(spot);
            GameEntity bed = Assert.Single(Build.Queued("bed_basic"));
            Assert.Equal(Enums.EFacingDirection.East, bed.FacingDirection);
            Assert.Contains(Build.At(spot.GridPosition.x + 1, spot.GridPosition.y), bed.Footprint.Keys);
        }
    
        // Job 32: a click on an entity opens its info window (info tab); its enable button turns the entity off; a click
        // on another entity swaps the window (the closed one ends with its close animation, none piles up); Escape
        // closes it.
        [Fact]
        public void EntityWindowShowsTheClickedEntityAndClosesWithoutPilingUp()
        {
            Build.NewGame();
            const string win = Build.Win + "ui_entitywindowV2(Clone)/";
            Cell elevator = Build.FindCell(c => Build.Structures(c).Any(e => e.Name == "elevator"));
            Build.Click(elevator);
            Assert.Equal(win + "Header/Title: text \"Elevator\"", Game.Line(win + "Header/Title"));
            Assert.NotNull(Game.Line(win + "TabButtons/TabButton_tab_info: button"));

            GameEntity lift = Build.Structures(elevator).First(e => e.Name == "elevator");
            Game.Do("click " + win + "Header/EnableButton");
            Assert.False(lift.Enabled);

            Cell other = Build.FindCell(c => Build.Structures(c).Any(e => e.Name != "elevator" && e.Name != "wall_metal" && !e.Name.StartsWith("cs_")));
            Build.Click(other);
            GameHost.Frames(30);
            Assert.Single(Build.EntityWindows());
            Assert.NotEqual(win + "Header/Title: text \"Elevator\"", Game.Line(win + "Header/Title"));

            Game.Do("key Escape");
            GameHost.Frames(30);
            Assert.Empty(Build.EntityWindows());
            Assert.Null(Game.Line(win));
        }
    }
}
