// Helpers for the planet group's tests: a new world from a seed, the planet map window, and the mouse over its tiles.
using System.Linq;
using MercuryFallen.Host;
using MF.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace MercuryFallen.Tests
{
    public static class Planet
    {
        public const string Win = "Canvas/UIWinContainer/";
        public const string Map = Win + "ui_facilitymanagement(Clone)/Mask/Sections/PlanetMap/";
        public const string LeftPanel = Map + "LeftPanel/SectionContent/";

        // A new game as a player starts one: the seed typed and the map generated from it, then the intro read
        // and its story clicked through, so the world runs with no window open.
        public static void NewWorld(string seed)
        {
            Game.Boot();
            Game.Do("click " + Game.MainMenu + "NewGameBtn");
            Game.Do("type " + Game.NewGame + "SidePanel/SectionContent/UISectionV2(Clone)/Container/UISectionItemHGroup(Clone)/UISectionItemInput(Clone)/InputField " + seed);
            Game.Do("click " + Game.NewGame + "SidePanel/SectionContent/UISectionV2(Clone)/Container/SectionItemButton(Clone)");
            Game.Do("click " + Game.NewGame + "StartGameButton");
            for (int i = 0; i < 3000 && GM.GameMgr.Mode != GameMode.GameWorld; i++) GameHost.Frames(1);
            Assert.Equal(GameMode.GameWorld, GM.GameMgr.Mode);
            for (int i = 0; i < 300 && Game.Line(Win + "ui_gameintrotext(Clone)/ContinueButton") == null; i += 10) GameHost.Frames(10);
            Game.Do("click " + Win + "ui_gameintrotext(Clone)/ContinueButton");
            for (int i = 0; i < 100 && Game.Line(Win + "ui_storyplayer2(Clone)") == null; i += 5) GameHost.Frames(5);
            for (int i = 0; i < 20; i++)
            {
                string choice = Game.Line(Win + "ui_storyplayer2(Clone)/BottomSection/SectionContent/UISection(Clone)/Container/UISectionItemStoryChoiceBtn(Clone)");
                if (Game.Line(Win + "ui_tipwindow(Clone)/CloseBtn") != null) Game.Do("click " + Win + "ui_tipwindow(Clone)/CloseBtn");
                else if (choice != null) Game.Do("click " + choice.Substring(0, choice.IndexOf("/ChoiceText")).Replace("[0]", ""));
                else break;
                GameHost.Frames(5);
            }
        }

        // The developer's debug options window (F3): the named toggles switched on, then the window closed.
        public static void DebugOptions(params string[] toggles)
        {
            Game.Do("key F3");
            foreach (string toggle in toggles)
            {
                string line = Game.Screen().First(l => l.StartsWith(Win + "ui_debugoptionsV2(Clone)/") && l.Contains(": toggle \"" + toggle + "\""));
                Game.Do("click " + line.Substring(0, line.IndexOf(": ")));
            }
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
            Vector2 middle = new Vector2(Screen.width / 2f, Screen.height / 2f);
            foreach (Cell c in GM.WorldMgr.GetFacility().CellsFlat.Where(c => cam.WorldToScreenPoint(c.WorldPosition).z > 0f)
                         .OrderBy(c => ((Vector2)cam.WorldToScreenPoint(c.WorldPosition) - middle).sqrMagnitude))
            {
                if (!elevator.IsValidPosition(c.WorldPosition)) continue;
                Build.MouseTo(c);
                if (EventSystem.current.IsPointerOverGameObject()) continue;
                Game.Do("mousedown 0");
                Game.Do("mouseup 0");
                break;
            }
            Game.Do("mousedown 1");
            Game.Do("mouseup 1");
            return GM.WorldMgr.FindFacilityEntity<EStructure>("elevator");
        }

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
            Vector3 pixel = cam.WorldToScreenPoint(new Vector3(tile.WorldCoords.x, 0f, tile.WorldCoords.y));
            Vector3[] corners = new Vector3[4];
            ui.CameraImage.rectTransform.GetWorldCorners(corners);
            return new Vector2(corners[0].x + pixel.x * (corners[2].x - corners[0].x) / cam.pixelWidth,
                corners[0].y + pixel.y * (corners[2].y - corners[0].y) / cam.pixelHeight);
        }

        public static void MouseOver(PlanetMapTile tile)
        {
            Vector2 p = ScreenOf(tile);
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
            float x = corners[0].x + tile.WorldCoords.x / minimap.WorldPhysicalSize.x * (corners[2].x - corners[0].x);
            float y = corners[0].y + tile.WorldCoords.y / minimap.WorldPhysicalSize.y * (corners[2].y - corners[0].y);
            Game.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1}", x, y));
            Game.Do("mousedown 0");
            Game.Do("mouseup 0");
        }

        // The hover info panel's texts, top to bottom.
        public static string[] HoverInfo()
        {
            return Game.Screen().Where(l => l.StartsWith(Map + "HoverInfo/")).Select(l => l.Substring(l.IndexOf(": ") + 2)).ToArray();
        }
    }
}
