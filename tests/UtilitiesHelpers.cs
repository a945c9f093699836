// Player actions the utilities tests share: a new world with the debug build options on, looking at a place through
// the minimap, dragging over cells, placing objects from the build menu, mining and deconstructing.
using System.Linq;
using System.Reflection;
using MF.Core;
using UnityEngine;
using Xunit;

namespace MercuryFallen.Tests
{
    public static class Utilities
    {
        public const string Hud = "Canvas/ui_gamehud(Clone)/";
        public const string Story = "Canvas/UIWinContainer/ui_storyplayer2(Clone)/";
        public const string DebugOptions = WorldHelpers.Debug + "UISectionV2(Clone)[0]/Container/UISectionItemToggle(Clone)";

        // A new world with the intro closed and, in the F3 debug window, "Enable Debug", "Ignore Required Research",
        // "Auto Build", "Auto Deconstruct" and "Auto Mine" switched on: what the player places, marks for deconstruction
        // or mining is done at once, without colonists.
        public static void NewWorldAutoBuild()
        {
            Game.NewWorld();
            Build.CloseIntro();
            Game.Do("key F3");
            foreach (int option in new[] { 0, 1, 4, 5, 6 })
                Game.Do("click " + DebugOptions + "[" + option + "]");
            // The second F3 closes the debug window before play goes on.
            Game.Do("key F3");
        }

        // Runs the game at the speed (SpeedPause, SpeedNormal, SpeedFast, SpeedHyper).
        public static void Speed(string speed)
        {
            Game.Do("click " + Hud + "TopBar/GameSpeed/" + speed);
        }

        // A new world with the debug build options on, the supply canister opened (its loot on the floor and counted)
        // and a colonist woken with the job roles given; the game is paused.
        public static EColonist NewWorldWithColonist(params string[] jobRoles)
        {
            NewWorldAutoBuild();
            Speed("SpeedNormal");
            Eco.OpenCanister(Eco.Find<EStructure>("start_supply_cannister"));
            Game.Do("click " + Eco.Win + "ui_wincanistercontents(Clone)/OkButton");
            Game.Do("frames 30");
            EColonist colonist = Eco.WakeColonist();
            // The roles are padded with "None" and cut to exactly three, so ("Engineer") becomes
            // Engineer, None, None and a fourth role given is dropped.
            Eco.SetJobRoles(jobRoles.Concat(new[] { "None", "None" }).Take(3).ToArray());
            return colonist;
        }

        // The debug options' Explore All: every cell of the facility shown (debug already on, unlike Build.ExploreAll).
        public static void ExploreAll()
        {
            Game.Do("key F3");
            Game.Do("click " + Eco.PathOf(Eco.Win + "ui_debugoptionsV2(Clone)/", "button \"Explore All\""));
            Game.Do("key F3");
        }

        // Runs the game at hyper speed until done holds (at most steps times 30 frames, about 60 s by default), then pauses it.
        public static void RunUntil(System.Func<bool> done, int steps = 120)
        {
            Speed("SpeedHyper");
            for (int i = 0; i < steps && !done(); i++) Game.Do("frames 30");
            // These 10 frames run even when done held before the first step.
            Game.Do("frames 10");
            Speed("SpeedPause");
        }

        // Whether the colonist stands at least two cells from the entity (not in the way of a click on it).
        public static bool Away(EColonist colonist, GameEntity entity)
        {
            return Vector3.Distance(colonist.Transform.Position, entity.Transform.Position) >= 2f;
        }

        // Clicks a button of a section of the entity's window (the entity clicked in the world first).
        public static void ClickSectionButton(GameEntity entity, string section, string button)
        {
            Eco.ClickEntity(entity);
            Game.Do("click " + Eco.PathOf(Eco.EntitySection(section), "button \"" + button + "\""));
        }

        public static FaciltyData Facility { get { return GM.WorldMgr.GetFacility(); } }

        public const string EntityWindow = "Canvas/UIWinContainer/ui_entitywindowV2(Clone)/";

        public static Cell CellAt(int x, int y)
        {
            return Facility[x, y];
        }

        public static Cell Offset(Cell cell, int dx, int dy)
        {
            return Facility[cell.GridPosition.x + dx, cell.GridPosition.y + dy];
        }

        // A thermal vent away from the map's edges, with the rock around it and the cells east of it (width cells in
        // all) mined out.
        public static Cell Vent(int width = 2)
        {
            // The first vent in CellsFlat order whose mined block stays off the edges; First
            // throws when no vent fits. With Size.x 50 and width 2, x runs from 3 to 45, so the
            // block reaches at most column 47.
            Cell vent = Facility.CellsFlat.First(c => c.FindGameEntity("floor_thermalvent") != null
                && c.GridPosition.x > 2 && c.GridPosition.y > 2 && c.GridPosition.x < Facility.Size.x - width - 2 && c.GridPosition.y < Facility.Size.y - 3);
            // The block runs from one cell below and left of the vent to column vent + width and
            // one row above, so the vent's own cell is included.
            Mine(Offset(vent, -1, -1), Offset(vent, width, 1));
            return vent;
        }

        // The names of the sprites of the hover icons shown over an entity.
        public static string[] HoverIcons(GameEntity entity)
        {
            return Object.FindObjectsOfType<UIEntityHoverIconGroup>().Where(g => g.EntityToTrack == entity)
                .SelectMany(g => g.GetComponentsInChildren<UnityEngine.UI.Image>()).Select(i => i.sprite.name).ToArray();
        }

        // Nothing but floor (and rock, if mineRock) on the cell: no wall, object, item, conduit or water.
        static bool Clear(Cell c, bool mineRock)
        {
            // A null cell (off the map), water or a vent never counts as clear.
            if (c == null || c.FindGameEntity("floor_water") != null || c.FindGameEntity("floor_thermalvent") != null) return false;
            foreach (Enums.ECellLayer layer in new[] { Enums.ECellLayer.Item, Enums.ECellLayer.PowerConduit, Enums.ECellLayer.WaterConduit })
                if (c.GetCellLayer(layer).EntityCount > 0) return false;
            CellLayer structure = c.GetCellLayer(Enums.ECellLayer.Structure);
            // With no structure, the cell is clear only when walkable.
            if (structure.EntityCount == 0) return c.IsWalkable();
            return mineRock && structure.Entities.All(e => e.FindComponent<CMineable>() != null);
        }

        // The lower left cell of a w x h block of clear floor away from the map's edges (a block of rock, mined out
        // with Auto Mine, when no open block is found); only where the player has explored, if explored.
        public static Cell OpenArea(int w, int h, bool explored = false)
        {
            // Open floor is searched over the whole map before any rock is mined, so a test mines
            // only when it has to.
            foreach (bool mineRock in new[] { false, true })
            {
                // The block stays two cells from each edge: its top row y + h - 1 is at most
                // Size.y - 4.
                for (int y = 2; y < Facility.Size.y - h - 2; y++)
                {
                    for (int x = 2; x < Facility.Size.x - w - 2; x++)
                    {
                        bool clear = true;
                        for (int i = 0; i < w && clear; i++)
                            for (int j = 0; j < h && clear; j++)
                                clear = Clear(CellAt(x + i, y + j), mineRock) && (!explored || GM.WorldMgr.IsExplored(CellAt(x + i, y + j)));
                        if (!clear) continue;
                        if (mineRock) Mine(CellAt(x, y), CellAt(x + w - 1, y + h - 1));
                        return CellAt(x, y);
                    }
                }
            }
            // Null when even mining rock gives no block (or none is explored, with explored).
            return null;
        }

        // Clicks the facility minimap where the cell lies, which centres the camera on it.
        public static void LookAt(Cell cell)
        {
            UIMiniMap map = Object.FindObjectsOfType<UIMiniMap>().First(m => m.Type == EMiniMapType.FacilityMap);
            Vector3[] corners = new Vector3[4];
            map.MinimapImage.rectTransform.GetWorldCorners(corners);
            IntVec2 size = Facility.Size;
            // Corner 0 is the bottom left and corner 2 the top right of the minimap image. A cell
            // at x 25 on a map 100 wide is clicked a quarter of the way across.
            float x = Mathf.Lerp(corners[0].x, corners[2].x, cell.GridPosition.x / (float)size.x);
            float y = Mathf.Lerp(corners[0].y, corners[2].y, cell.GridPosition.y / (float)size.y);
            // The invariant culture keeps the decimal point a '.' whatever the machine's locale.
            Game.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1}", x, y));
            Game.Do("mousedown 0");
            Game.Do("mouseup 0");
            Vector3 view = GM.FacilityCamera.ViewPosition;
            // The camera's world z stands for the grid y, as in the "mouseworld x 0 y" commands.
            // On failure, the message lists the UI objects hit at the clicked point.
            Assert.True(Mathf.Abs(view.x - cell.GridPosition.x) < 2f && Mathf.Abs(view.z - cell.GridPosition.y) < 2f, "the camera looks at " + cell.GridPosition + " from " + view + " mouse " + x + "," + y + " hits " + string.Join(",", Hits(new Vector2(x, y))));
        }

        static System.Collections.Generic.IEnumerable<string> Hits(Vector2 p)
        {
            var es = UnityEngine.EventSystems.EventSystem.current;
            var res = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();
            es.RaycastAll(new UnityEngine.EventSystems.PointerEventData(es) { position = p }, res);
            // The parent's name is empty for a root object.
            return res.Select(r => r.gameObject.name + "<" + r.gameObject.transform.parent?.name);
        }

        // Presses the left button over one cell and lets go over another (a click when they are the same).
        public static void Drag(Cell from, Cell to)
        {
            LookAt(from);
            Game.Do("mouseworld " + from.GridPosition.x + " 0 " + from.GridPosition.y);
            Game.Do("mousedown 0");
            Game.Do("mouseworld " + to.GridPosition.x + " 0 " + to.GridPosition.y);
            Game.Do("mouseup 0");
        }

        // A left click on what the cell shows (selecting an entity opens its window).
        public static void Click(Cell cell)
        {
            Drag(cell, cell);
            Game.Do("frames 2");
        }

        // Picks the object from its build category and drags it from one cell to another; a right click ends placing
        // (unless keepPlacing).
        public static void Place(string category, string entity, Cell from, Cell to, bool keepPlacing = false)
        {
            // The button's sibling index is used as the path's [n] index. First throws when no
            // button has the category.
            int index = Object.FindObjectsOfType<UIHUDButton>().First(b => b.Category != null && b.Category.Name == category).transform.GetSiblingIndex();
            Game.Do("click " + Hud + "BottomBar/BuildButtons/BuildCategoryButton(Clone)[" + index + "]");
            // _gameData is a private field read by reflection; this breaks if the field is
            // renamed.
            FieldInfo data = typeof(UIHUDBuildObjectListItem).GetField("_gameData", BindingFlags.NonPublic | BindingFlags.Instance);
            int item = Object.FindObjectsOfType<UIHUDBuildObjectListItem>().First(i => ((GameData)data.GetValue(i)).Name == entity).transform.GetSiblingIndex();
            Game.Do("click " + Hud + "BuildMenu/ListContent/BuildObjectListItem(Clone)[" + item + "]");
            // An object placed alone goes to the cell of the entity under the mouse: a colonist walking in front of the
            // cell would take it, so the player waits until none is there.
            LookAt(to);
            Game.Do("mouseworld " + to.GridPosition.x + " 0 " + to.GridPosition.y);
            // The wait gives up after 30 checks of 5 frames each (150 frames) and places the
            // object anyway.
            for (int i = 0; i < 30 && GM.MouseController.EntityUnderMouse is EColonist; i++) Game.Do("frames 5");
            Drag(from, to);
            if (keepPlacing) return;
            // A right click leaves placing mode, so the next click does not place another.
            Game.Do("mousedown 1");
            Game.Do("mouseup 1");
        }

        // A room of 4 x 3 cells floored with the given floor, walled around, in the block of 8 x 7 cells from area:
        // inside from (2, 2) to (5, 4), walls from (1, 1) to (6, 5); placed far row first and the floor before the
        // walls, so no wall stands between the camera and the cell the mouse points at.
        public static void BuildRoom(Cell area, string floor)
        {
            Place("uisc_floors", floor, Offset(area, 2, 2), Offset(area, 5, 4));
            Place("uisc_structure", "wall_metal", Offset(area, 1, 5), Offset(area, 6, 5));
            Place("uisc_structure", "wall_metal", Offset(area, 1, 2), Offset(area, 1, 4));
            Place("uisc_structure", "wall_metal", Offset(area, 6, 2), Offset(area, 6, 4));
            Place("uisc_structure", "wall_metal", Offset(area, 1, 1), Offset(area, 6, 1));
            Game.Do("frames 60");
        }

        // Marks the rock of the cells for mining (mined at once with Auto Mine).
        public static void Mine(Cell from, Cell to)
        {
            Game.Do("click " + Hud + "BottomBar/MineButton");
            Drag(from, to);
            // The second click on the button leaves mining mode.
            Game.Do("click " + Hud + "BottomBar/MineButton");
        }

        // Marks what lies on a layer of the cells for deconstruction (filter toggle DeconStructure, DeconFloor,
        // DeconPower or DeconWater; removed at once with Auto Deconstruct).
        public static void Deconstruct(string filter, Cell from, Cell to)
        {
            Game.Do("click " + Hud + "BottomBar/DeconstructButton");
            // DeconStructure is left as it is; any other filter is clicked on before dragging.
            if (filter != "DeconStructure") Game.Do("click " + Hud + "DeconstructFilter/Toggles/" + filter);
            Drag(from, to);
            Game.Do("click " + Hud + "BottomBar/DeconstructButton");
        }
    }
}
