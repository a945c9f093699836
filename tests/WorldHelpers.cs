// Helpers for the World group's tests: the new-game window's options and the debug window, driven as a player does.
using System.Collections.Generic;
using System.Linq;
using MercuryFallen.Host;
using MF.Core;
using UnityEngine;
using Xunit;

namespace MercuryFallen.Tests
{
    /// <summary>
    /// Paths here are UI object paths as reported by the game's screen listing. Clicks go through
    /// Game.Do as a player would give them.
    /// </summary>
    public static class WorldHelpers
    {
        public const string DebugWin = "Canvas/UIWinContainer/ui_debugoptionsV2(Clone)/";
        // The sections of the debug window's options tab (the tab it opens on).
        public const string Debug = DebugWin + "TabContents/TabContent_tab_debug_options/SectionContent/";
        public const string NewGameSection = Game.NewGame + "SidePanel/SectionContent/UISectionV2(Clone)/Container/";
        public const string SeedInput = NewGameSection + "UISectionItemHGroup(Clone)/UISectionItemInput(Clone)/InputField";

        // F3 opens the debug options; "Enable Debug" is the first toggle of its build options; F3 closes it again.
        public static void EnableDebug()
        {
            Game.Do("key F3");
            // The first toggle of the first section in the options tab.
            Game.Do("click " + Debug + "UISectionV2(Clone)[0]/Container/UISectionItemToggle(Clone)[0]");
            // F3 closes the window again before DebugOn is checked.
            Game.Do("key F3");
            Assert.True(GM.DebugMgr.DebugOn);
        }

        // Opens the tab of the open debug window (options, info, spawners) with its tab button; returns the path of its sections.
        public static string DebugTab(string tab)
        {
            Game.Do("click " + DebugWin + "TabButtons/TabButton_tab_debug_" + tab);
            return DebugWin + "TabContents/TabContent_tab_debug_" + tab + "/SectionContent/";
        }

        // The Container of the section whose header shows the title, in that tab of the open debug window (opened first).
        public static string DebugSection(string tab, string title)
        {
            string tabPath = DebugTab(tab);
            string header = Game.Screen().FirstOrDefault(l => l.StartsWith(tabPath) && l.EndsWith("/Header: button \"" + title + "\""));
            Assert.True(header != null, "no debug section " + title + " in tab " + tab);
            // A header line such as ".../UISectionV2(Clone)[2]/Header: button \"X\"" turns into
            // ".../UISectionV2(Clone)[2]/Container/".
            return header.Substring(0, header.LastIndexOf("/Header: ")) + "/Container/";
        }

        // The new-game drop-downs in order: map size, the generator (only with debug on), scenario.
        public static string Dropdown(int index)
        {
            return NewGameSection + "SectionItemDropdown(Clone)[" + index + "]/Dropdown";
        }

        // From the main menu (or the open new-game window): opens the new-game window, picks the options (-1 leaves one as it is), types the seed and
        // starts; runs frames until the world is in GameWorld mode.
        public static void StartNewGame(string seed, int size = -1, int scenario = -1, int generator = -1)
        {
            if (Game.Line(Game.NewGame) == null) Game.Do("click " + Game.MainMenu + "NewGameBtn");
            // Debug mode is read before choosing, because with debug on the generator drop-down
            // takes index 1 and scenario moves to index 2.
            bool debug = GM.DebugMgr.DebugOn;
            if (size >= 0) Game.Do("choose " + Dropdown(0) + " " + size);
            // A generator index is only meant for a game with debug on.
            if (generator >= 0) Game.Do("choose " + Dropdown(1) + " " + generator);
            if (scenario >= 0) Game.Do("choose " + Dropdown(debug ? 2 : 1) + " " + scenario);
            Game.Do("type " + SeedInput + " " + seed);
            Game.Do("click " + Game.NewGame + "StartGameButton");
            // The loop is bounded at 4000 single frames, so a game that never starts fails the
            // assertion below instead of hanging.
            for (int i = 0; i < 4000 && GM.GameMgr.Mode != GameMode.GameWorld; i++) GameHost.Frames(1);
            Assert.Equal(GameMode.GameWorld, GM.GameMgr.Mode);
        }

        // Reads the intro text and the intro story to their end and closes the tip window, as a player does before playing.
        public static void DismissIntro()
        {
            Game.CloseIntro();
        }

        // A left click at a point of the world (the view must show it).
        public static void ClickWorld(float x, float y, float z)
        {
            Game.Do("mouseworld " + F(x) + " " + F(y) + " " + F(z));
            Game.Do("mousedown 0");
            Game.Do("mouseup 0");
            GameHost.Frames(2);
        }

        // A left click on an entity of the facility (just below the top of its collider, above what stands in front),
        // which selects it.
        public static void ClickEntity(GameEntity entity)
        {
            Vector3 p = entity.Transform.Position;
            float top = entity.GameObjectComp.GameObject.GetComponentsInChildren<BoxCollider>()
                .Max(b => b.transform.TransformPoint(b.center + Vector3.up * b.size.y * 0.5f).y);
            // Aiming 0.1 below that top keeps the point on the collider.
            Game.Do("mouseworld " + F(p.x) + " " + F(top - 0.1f) + " " + F(p.z));
            // The mouse must report this very entity before the click is sent, or the click would
            // select something else.
            Assert.Same(entity, GM.MouseController.EntityUnderMouse);
            Game.Do("mousedown 0");
            Game.Do("mouseup 0");
            GameHost.Frames(2);
        }

        // Clicks the button with this label in the newest window that shows one.
        public static void ClickButton(string label)
        {
            // The last matching line belongs to the newest window.
            string line = Game.Screen().LastOrDefault(l => l.StartsWith("Canvas/UIWinContainer/") && l.EndsWith(": button \"" + label + "\""));
            Assert.NotNull(line);
            // Ordinal LastIndexOf cuts off ": button" and the label, leaving the button's object
            // path.
            Game.Do("click " + line.Substring(0, line.LastIndexOf(": button", System.StringComparison.Ordinal)));
        }

        // A left click on the HUD's facility minimap at the place of world point (x, 0, z) (the lower left corner of the
        // pixel of cell (x, z)).
        public static void ClickMinimap(int x, int z)
        {
            RectTransform image = GameObject.Find("Canvas/ui_gamehud(Clone)/Minimap/MinimapMask/MinimapImage").GetComponent<RectTransform>();
            Vector3[] corners = new Vector3[4];
            image.GetWorldCorners(corners);
            IntVec2 size = GM.WorldMgr.GetFacility().Size;
            // corners[0] is the lower left and corners[2] the upper right of the image. For a
            // 100-wide facility on a 200-unit-wide image, x = 10 lands 20 units right of the left
            // edge.
            Game.Do("mouse " + F(corners[0].x + x * (corners[2].x - corners[0].x) / size.x) + " " + F(corners[0].y + z * (corners[2].y - corners[0].y) / size.y));
            Game.Do("mousedown 0");
            Game.Do("mouseup 0");
            GameHost.Frames(2);
        }

        // Walk graph nodes whose walkability differs from their cell's.
        public static int WalkGraphMismatches()
        {
            FacilityGridGraph graph = (FacilityGridGraph)AstarPath.active.data.graphs[0];
            // Nodes are stored row by row: index = y * width + x.
            return GM.WorldMgr.GetFacility().CellsFlat.Count(c => graph.nodes[c.GridPosition.y * graph.width + c.GridPosition.x].Walkable != c.IsWalkable());
        }

        private static string F(float value)
        {
            // The invariant culture always writes "1.5", never "1,5", whatever the machine's
            // locale.
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        // How many cells hold an entity of each id (an entity covering several cells counts once per cell).
        public static Dictionary<string, int> EntityCounts()
        {
            var counts = new Dictionary<string, int>();
            foreach (Cell c in GM.WorldMgr.GetFacility().CellsFlat)
                foreach (CellLayer l in c.Layers)
                    foreach (GameEntity e in l.Entities)
                    {
                        // When the id is missing, n stays 0, so the first entity counts 1.
                        counts.TryGetValue(e.Name, out int n);
                        counts[e.Name] = n + 1;
                    }
            return counts;
        }

        // The facility's entities of an id, each once (from the cells they stand on).
        public static List<GameEntity> FacilityEntities(string id)
        {
            return GM.WorldMgr.GetFacility().CellsFlat.SelectMany(c => c.Layers).SelectMany(l => l.Entities)
                .Where(e => e.Name == id).Distinct().ToList();
        }

        public static List<T> Entities<T>(string id) where T : GameEntity
        {
            return GM.WorldMgr.FindFacilityEntities<T>(id);
        }
    }
}
