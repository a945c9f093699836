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
            Mesh mesh = GameObject.Find("PlanetMap/Map Chunk " + (tile.X / size) + "-" + (tile.Y / size)).GetComponent<MeshFilter>().mesh;
            return mesh.colors[GM.PlanetMap.Renderer.TileToMeshIndex(tile) * 7];
        }

        // Job 55: the planet map window shows the surface around the facility once it has an elevator; hovering tells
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
            Assert.False(GM.PlanetMapCamera.InputEnabled);
            Assert.NotNull(Game.Line(Planet.Win + "ui_tipwindow(Clone)/HeaderLabel: text \"The Planet\""));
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

            Color biomeColor = TileColor(land);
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
            Game.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1}",
                Mathf.Lerp(corners[0].x, corners[2].x, 0.25f), Mathf.Lerp(corners[0].y, corners[2].y, 0.5f)));
            Game.Do("mousedown 0");
            Game.Do("mouseup 0");
            Assert.Equal(map.MapPhysicalWidth / 4f, GM.PlanetMapCamera.ViewPosition.x, 1);
            Assert.Equal((int)map.MapPhysicalHeight / 2f, GM.PlanetMapCamera.ViewPosition.z, 1);
            Game.Do("key D");
            Assert.True(GM.PlanetMapCamera.ViewPosition.x > map.MapPhysicalWidth / 4f + 0.5f);
        }

        private static PlanetMapTile Nearest(PlanetMapTile from, System.Func<PlanetMapTile, bool> match)
        {
            return GM.PlanetMap.TilesList.Where(match).OrderBy(t => t.DistanceTo(from)).First();
        }

        // Job 56: the planet map's build menu places surface structures: not on water or mountains, a mining platform
        // only where there is ore; a radar platform looks around its tile.
        [Fact]
        public void SurfaceStructuresArePlacedFromTheBuildMenuOnTilesThatAllowThem()
        {
            Planet.NewWorld("mercury");
            Planet.DebugOptions("Auto Build");
            Planet.BuildElevator();
            Planet.OpenMap();
            PlanetMap map = GM.PlanetMap;
            string menu = Planet.Map + "BuildMenu/";

            Game.Do("click " + Planet.Map + "BuildMenuButton");
            Assert.NotNull(Game.Line(menu + "Header: text \"Surface Structures\""));
            // The mining and the radar platform; the vehicle bay, solar array and power pole wait for research.
            Assert.Equal(2, Game.Screen().Count(l => l.StartsWith(menu + "ListContent/BuildObjectListItem(Clone)[")));

            Game.Do("click " + menu + "ListContent/BuildObjectListItem(Clone)[1]");
            Assert.Equal(ConstructionManager.EBuildMode.BuildStructure, GM.ConstructionMgr.Mode);
            PlanetMapTile blocked = Nearest(map.FacilityTile, t => t.IsWater || t.IsMountain);
            Planet.CenterOn(blocked);
            Planet.Click(blocked);
            Assert.False(map.SurfaceOutpostAtTile(blocked));
            Assert.Equal(ConstructionManager.EBuildMode.BuildStructure, GM.ConstructionMgr.Mode);

            PlanetMapTile land = Nearest(map.FacilityTile, t => !t.IsWater && !t.IsMountain && t.Entities.Count == 0 && t.DistanceTo(map.FacilityTile) > 2);
            Assert.Contains(map.GetTilesInRange(land, 8), t => !t.Explored);
            Planet.CenterOn(land);
            Planet.Click(land);
            Assert.Equal(ConstructionManager.EBuildMode.None, GM.ConstructionMgr.Mode);
            ESurfaceOutpost radar = map.SurfaceOutposts.Values.Single();
            Assert.Equal("remote_radar_platform", radar.Name);
            Assert.Same(land, radar.ActiveTile);
            Assert.All(map.GetTilesInRange(land, 8), t => Assert.True(t.Explored));
            Planet.MouseOver(land);
            Assert.Equal(new[] { "text \"Radar Platform\"" }, Planet.HoverInfo());

            Game.Do("click " + Planet.Map + "BuildMenuButton");
            Game.Do("click " + menu + "ListContent/BuildObjectListItem(Clone)[0]");
            PlanetMapTile bare = Nearest(land, t => !t.IsWater && !t.IsMountain && t.Entities.Count == 0);
            Planet.Click(bare);
            Assert.False(map.SurfaceOutpostAtTile(bare));
            ESurfaceResource ore = GM.WorldMgr.FindFacilityEntities<ESurfaceResource>().OrderBy(r => r.ActiveTile.DistanceTo(land)).First();
            Planet.CenterOn(ore.ActiveTile);
            Planet.Click(ore.ActiveTile);
            Assert.IsType<EMiningPlatform>(map.SurfaceOutposts.Values.Single(o => o.ActiveTile == ore.ActiveTile));
        }
    }
}
