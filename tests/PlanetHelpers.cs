// Helpers for the planet group's tests: a new world from a seed, the planet map window, and the mouse over its tiles.
using System.Linq;
using MercuryFallen.Host;
using MF.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace MercuryFallen.Tests
{
    /// <summary>
    /// Inside this class "Screen" is UnityEngine.Screen; the game's UI listing is always called as
    /// Game.Screen.
    /// </summary>
    public static class Planet
    {
        public const string Win = "Canvas/UIWinContainer/";
        public const string Map = Win + "ui_facilitymanagement(Clone)/Mask/Sections/PlanetMap/";
        public const string LeftPanel = Map + "LeftPanel/SectionContent/";

        // A new game as a player starts one: the seed typed and the map generated from it, then the intro read
        // and its story clicked through, so the world runs with no window open.
        public static void NewWorld(string seed)
        {
            // The user-data path Boot returns is not kept.
            Game.Boot();
            Game.Do("click " + Game.MainMenu + "NewGameBtn");
            Game.Do("type " + Game.NewGame + "SidePanel/SectionContent/UISectionV2(Clone)/Container/UISectionItemHGroup(Clone)/UISectionItemInput(Clone)/InputField " + seed);
            // Unlike Game.NewWorld, this clicks the section's button after typing the seed and
            // before Start.
            Game.Do("click " + Game.NewGame + "SidePanel/SectionContent/UISectionV2(Clone)/Container/SectionItemButton(Clone)");
            Game.Do("click " + Game.NewGame + "StartGameButton");
            for (int i = 0; i < 3000 && GM.GameMgr.Mode != GameMode.GameWorld; i++) GameHost.Frames(1);
            Assert.Equal(GameMode.GameWorld, GM.GameMgr.Mode);
            Game.CloseIntro();
        }

        // The developer's debug options window (F3): the named toggles switched on, then the window closed.
        public static void DebugOptions(params string[] toggles)
        {
            Game.Do("key F3");
            foreach (string toggle in toggles)
            {
                // A click flips the toggle, so each named toggle must be off beforehand; First
                // throws if no toggle has that label.
                string line = Game.Screen().First(l => l.StartsWith(Win + "ui_debugoptionsV2(Clone)/") && l.Contains(": toggle \"" + toggle + "\""));
                Game.Do("click " + line.Substring(0, line.IndexOf(": ")));
            }
            // The same F3 key closes the window.
            Game.Do("key F3");
        }

        // The facility's elevator (the planet map's link to the surface), placed from the HUD's build menu on the
        // free spot nearest the middle of the screen; built at once when the debug options build automatically.
        public static EStructure BuildElevator()
        {
            Game.Do("key Home");
            Build.PickBuildItem("uisc_storage", "elevator");
            GameEntity elevator = (GameEntity)GM.DB.FindGameData("elevator");
            Camera cam = GM.CameraMgr.Main;
            // The middle of the game's screen in pixels (UnityEngine.Screen, not Game.Screen).
            Vector2 middle = new Vector2(Screen.width / 2f, Screen.height / 2f);
            // Cells behind the camera (z <= 0) are left out; the rest are ordered by squared pixel
            // distance from the middle.
            foreach (Cell c in GM.WorldMgr.GetFacility().CellsFlat.Where(c => cam.WorldToScreenPoint(c.WorldPosition).z > 0f)
                         .OrderBy(c => ((Vector2)cam.WorldToScreenPoint(c.WorldPosition) - middle).sqrMagnitude))
            {
                if (!elevator.IsValidPosition(c.WorldPosition)) continue;
                Build.MouseTo(c);
                // With the pointer over UI the click would reach the UI, not the cell.
                if (EventSystem.current.IsPointerOverGameObject()) continue;
                Game.Do("mousedown 0");
                Game.Do("mouseup 0");
                // A blueprint does not count; only a built elevator ends the search.
                if (GM.WorldMgr.FindFacilityEntities<EStructure>("elevator").Any(e => !e.IsBuildBlueprint)) break;
            }
            Game.Do("mousedown 1");
            Game.Do("mouseup 1");
            // Null when no tried cell gave a built elevator.
            return GM.WorldMgr.FindFacilityEntities<EStructure>("elevator").FirstOrDefault(e => !e.IsBuildBlueprint);
        }

        // A structure picked from the HUD's build menu (its category and entity icons), placed on the free spot nearest
        // the middle of the view (the view moved to one if none is in sight); built at once with the debug Auto Build.
        public static EStructure BuildInFacility(string category, string id)
        {
            Build.PickBuildItem(category, id);
            GameEntity structure = (GameEntity)GM.DB.FindGameData(id);
            var tried = new System.Collections.Generic.HashSet<Cell>();
            // At most 10 cells; the tried set keeps a cell that failed from being picked again.
            for (int i = 0; i < 10 && Built(id) == null; i++)
            {
                Cell cell = Build.FindCell(c => !tried.Contains(c) && structure.IsValidPosition(c.WorldPosition));
                tried.Add(cell);
                Build.Click(cell);
            }
            Game.Do("mousedown 1");
            Game.Do("mouseup 1");
            return Built(id);
        }

        private static EStructure Built(string id)
        {
            // Matches any structure in the world by Name, not only the facility's, and skips
            // blueprints.
            return GM.WorldMgr.Entities.Values.OfType<EStructure>().FirstOrDefault(e => e.Name == id && !e.IsBuildBlueprint);
        }

        // F3's Spawn Items: qty of the item (by its name in the list) dropped at the elevator.
        public static void SpawnItems(string type, string item, string qtyButton)
        {
            Game.Do("key F3");
            string section = WorldHelpers.DebugSection("spawners", "Spawn Items");
            // IndexOf gives -1 for a name not in the list, and -1 is sent as the choice.
            Game.Do("choose " + section + "SectionItemDropdown(Clone)[0]/Dropdown " + Options(section + "SectionItemDropdown(Clone)[0]/Dropdown").IndexOf(type));
            Game.Do("choose " + section + "SectionItemDropdown(Clone)[1]/Dropdown " + Options(section + "SectionItemDropdown(Clone)[1]/Dropdown").IndexOf(item));
            Game.Do("click " + ColonistHelpers.PathOf(section + "UISectionItemHGroup(Clone)/", "button \"" + qtyButton + "\""));
            Game.Do("key F3");
        }

        // The options of the dropdown on screen at that path.
        public static System.Collections.Generic.List<string> Options(string dropdown)
        {
            string line = Game.Line(dropdown + ": dropdown ");
            // E.g. "...: dropdown ... of [Food|Tools] ..." gives ["Food", "Tools"]; options are
            // taken to hold no ']' or '|'. A dropdown not on screen gives a null line and throws.
            return line.Substring(line.IndexOf(" of [") + 5).Split(']')[0].Split('|').ToList();
        }

        // A colonist woken from the capsule nearest the camera (its window's Open Capsule button), made a hauler first
        // (the colonists section's first job button), so that it packs an expedition's supplies and boards.
        public static GDColonist WakeHauler()
        {
            // Only capsules that can be opened count; First throws when there is none.
            GameEntity capsule = GM.WorldMgr.Entities.Values
                .Where(e => e.FindComponent<CStasisCapsule>() != null && e.FindComponent<CStasisCapsule>().CanOpenCapsule())
                .OrderBy(e => Vector3.Distance(e.Transform.Position, GM.FacilityCamera.ViewPosition)).First();
            ColonistHelpers.ClickEntity(capsule);
            Game.Do("click " + ColonistHelpers.PathOf(Win + "ui_entitywindowV2(Clone)", "button \"Open Capsule\""));
            Game.Do("click " + ColonistHelpers.Hud + "TopBar/GameSpeed/SpeedNormal");
            // Waits up to 120 × 5 frames; Single then needs exactly one colonist, so no colonist
            // may be awake before.
            for (int i = 0; i < 120 && GM.ColonistMgr.Colonists.Count == 0; i++) Game.Do("frames 5");
            GDColonist colonist = GM.ColonistMgr.Colonists.Single();

            Game.Do("click " + ColonistHelpers.Hud + "LeftButtons/ColonistsButton");
            GameHost.Frames(100);
            // The tip window may open over the list; it is closed only when shown.
            if (Game.Line(Win + "ui_tipwindow(Clone)/CloseBtn") != null) Game.Do("click " + Win + "ui_tipwindow(Clone)/CloseBtn");
            // The first card's first job button; with a single colonist that card is this one.
            Game.Do("click " + Win + "ui_facilitymanagement(Clone)/Mask/Sections/Colonists/ColonistList/ColonistCardTemplate(Clone)/Jobs/JobButton0");
            Game.Do("click " + ColonistHelpers.PathOf(Win + "ModalBackground(Clone)/ui_winjobroleselectV2(Clone)/", "toggle \"Hauler\""));
            Assert.True(colonist.JobRolesController.HasJobRole("prof_hauler"));
            // The second click on the button closes the colonists section.
            Game.Do("click " + ColonistHelpers.Hud + "LeftButtons/ColonistsButton");
            GameHost.Frames(100);
            return colonist;
        }

        // A vehicle of the bay (built next to the facility) out on the surface with a hauler aboard, as a player gets one:
        // the debug options (research ignored, building at once, the bay's Build making the vehicle at once), an
        // elevator, a colonist woken and made a hauler, rations at the elevator, the planet map's build menu, the bay's
        // Vehicle Assembly, then the vehicle list's Embark: the expedition window's passenger and supplies.
        public static ESurfaceVehicle CrewedVehicle(string vehicle, out GDColonist crew)
        {
            // Order matters: Auto Build before the elevator so it is built at once, the elevator
            // before the rations, which drop there, and Enable Debug before the bay's Build.
            DebugOptions("Ignore Required Research", "Auto Build");
            BuildElevator();
            crew = WakeHauler();
            SpawnItems("Food", "Ration Pack", "Spawn 10x");
            DebugOptions("Enable Debug");
            string item = AssembledVehicle(vehicle);
            PlanetMap map = GM.PlanetMap;
            Game.Do("click " + item + "/EmbarkBtn");
            Game.Do("click " + Expedition + "Details/SectionContent/UISectionV2(Clone)/Container/SectionItemButton(Clone)");
            Game.Do("click " + Win + "ModalBackground(Clone)/ui_wincolonistselector(Clone)/SectionContent/UISectionV2(Clone)/Container/UISectionItemColonistSelectItem(Clone)");
            Game.Do("click " + Win + "ModalBackground(Clone)/ui_wincolonistselector(Clone)/Buttons/ApplyButton");
            string ration = ColonistHelpers.PathOf(Expedition, "/Label: text \"Ration Pack\"").Replace("/Label", "");
            Game.Do("click " + ration + "/IncrementBtn");
            Game.Do("click " + Expedition + "EmbarkButton");

            // Single needs exactly one vehicle on the surface, so no other may be out before.
            ESurfaceVehicle entity = map.SurfaceVehicles.Single();
            CVehiclePassengers passengers = entity.FindComponent<CVehiclePassengers>();
            Game.Do("click " + ColonistHelpers.Hud + "TopBar/GameSpeed/SpeedHyper");
            // At hyper speed, up to 100 × 30 frames for boarding.
            for (int i = 0; i < 100 && !passengers.AllPassengersBoarded(); i++) GameHost.Frames(30);
            // On failure the message names the crew's current action, "-" with no colonist entity,
            // "nothing" with no action.
            Assert.True(passengers.AllPassengersBoarded(), "the crew did not board; doing: " + (crew.ColonistEntity == null ? "-" : crew.ColonistEntity.AIController.GOAPAgent.CurrentAction == null ? "nothing" : crew.ColonistEntity.AIController.GOAPAgent.CurrentAction.Action.Name));
            return entity;
        }

        // A vehicle made at once (debug options enabled) at a vehicle bay built beside the facility from the planet map's
        // build menu: the bay's Vehicle Assembly section, its vehicle chosen and Build clicked. Returns the path of the
        // vehicle's item in the map's vehicle list.
        public static string AssembledVehicle(string vehicle)
        {
            OpenMap();
            PlanetMap map = GM.PlanetMap;
            Game.Do("click " + Map + "BuildMenuButton");
            Game.Do("click " + Map + "BuildMenu/ListContent/BuildObjectListItem(Clone)[0]");
            // A land neighbour of the facility with nothing on it; First throws when every
            // neighbour is water, mountain, taken or missing.
            PlanetMapTile bayTile = map.FacilityTile.Neighbors.First(t => t != null && !t.IsWater && !t.IsMountain && t.Entities.Count == 0);
            Click(bayTile);
            // After two clicks on the tile the bay's window must be on screen for EntityWindow
            // below.
            Click(bayTile);
            GameHost.Frames(5);
            string assembly = EntityWindow("Vehicle Bay") + "/TabContents/TabContent_tab_info/SectionContent/UISectionV2(Clone)[1]/Container/";
            Game.Do("choose " + assembly + "SectionItemDropdown(Clone)/Dropdown " + Options(assembly + "SectionItemDropdown(Clone)/Dropdown").IndexOf(vehicle));
            Game.Do("click " + assembly + "SectionItemButton(Clone)");
            // The item's path is its Name label's path without "/Name".
            return ColonistHelpers.PathOf(LeftPanel + "UISectionV2(Clone)[1]/Container/", "/Name: text \"" + vehicle + "\"").Replace("/Name", "");
        }

        public const string Expedition = Win + "ui_wincreateexpedition(Clone)/";

        // The HUD's planet map button, and the window's slide-in.
        public static void OpenMap()
        {
            Game.Do("click Canvas/ui_gamehud(Clone)/LeftButtons/PlanetMapButton");
            GameHost.Frames(100);
            Assert.True(GM.UIMgr.GameHUD.UIFacilityManagement.IsOpenComplete);
        }

        // Where the tile shows on screen: the planet camera's image of it, placed in the map window's camera image.
        public static Vector2 ScreenOf(PlanetMapTile tile)
        {
            UIFacManagerSectionPlanetMap ui = GM.PlanetMapUI;
            Camera cam = ui.ImageCamera;
            // The tile's 2D coords are x and z on the ground plane (y = 0).
            Vector3 pixel = cam.WorldToScreenPoint(new Vector3(tile.WorldCoords.x, 0f, tile.WorldCoords.y));
            Vector3[] corners = new Vector3[4];
            ui.CameraImage.rectTransform.GetWorldCorners(corners);
            // Camera pixels scaled into the image's world rectangle (corners[0] bottom-left,
            // corners[2] top-right). E.g. pixelWidth 1000, image x from 100 to 600, pixel.x 500:
            // 100 + 500 × 500 / 1000 = 350.
            return new Vector2(corners[0].x + pixel.x * (corners[2].x - corners[0].x) / cam.pixelWidth,
                corners[0].y + pixel.y * (corners[2].y - corners[0].y) / cam.pixelHeight);
        }

        public static void MouseOver(PlanetMapTile tile)
        {
            Vector2 p = ScreenOf(tile);
            // The invariant culture keeps '.' as the decimal point whatever the machine's locale.
            Game.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1}", p.x, p.y));
        }

        public static void Click(PlanetMapTile tile, int button = 0)
        {
            MouseOver(tile);
            Game.Do("mousedown " + button);
            Game.Do("mouseup " + button);
        }

        // Centres the view on the tile as a player does: a click on the minimap where the tile is.
        public static void CenterOn(PlanetMapTile tile)
        {
            Vector3[] corners = new Vector3[4];
            ((RectTransform)GM.PlanetMapUI.transform.Find("Minimap/MinimapImage")).GetWorldCorners(corners);
            UIMiniMap minimap = GM.PlanetMapUI.transform.Find("Minimap").GetComponent<UIMiniMap>();
            // The tile's share of the world's size along the minimap. E.g. x 250 of 1000 on an
            // image from 0 to 200 gives 50.
            float x = corners[0].x + tile.WorldCoords.x / minimap.WorldPhysicalSize.x * (corners[2].x - corners[0].x);
            float y = corners[0].y + tile.WorldCoords.y / minimap.WorldPhysicalSize.y * (corners[2].y - corners[0].y);
            Game.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1}", x, y));
            Game.Do("mousedown 0");
            Game.Do("mouseup 0");
        }

        // The path of the entity window whose title is shown (closed entity windows stay, as their closing animation
        // would destroy them, so several may be on screen).
        public static string EntityWindow(string title)
        {
            // Of several matching windows, the last line listed is used.
            string line = Game.Screen().LastOrDefault(l => l.StartsWith(Win + "ui_entitywindowV2(Clone)") && l.EndsWith("/Header/Title: text \"" + title + "\""));
            Assert.True(line != null, "no entity window " + title);
            return line.Substring(0, line.IndexOf("/Header/Title: "));
        }

        // The hover info panel's texts, top to bottom.
        public static string[] HoverInfo()
        {
            // Each line's text after its first ": ".
            return Game.Screen().Where(l => l.StartsWith(Map + "HoverInfo/")).Select(l => l.Substring(l.IndexOf(": ") + 2)).ToArray();
        }
    }
}
