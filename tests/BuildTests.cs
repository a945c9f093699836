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
    }
}
