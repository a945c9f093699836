// Helpers of the economy tests: get through the new game's intro as a player does, and move the facility camera.
using System;
using System.Linq;
using UnityEngine;
using MercuryFallen.Host;
using Xunit;

namespace MercuryFallen.Tests
{
    /// <summary>
    /// Every path here is the start of a screen line; the constants end in "/" so that a child's
    /// name can be appended directly.
    /// </summary>
    public static class Eco
    {
        public const string Win = "Canvas/UIWinContainer/";
        public const string Hud = "Canvas/ui_gamehud(Clone)/";
        public const string StoryChoice = Win + "ui_storyplayer2(Clone)/BottomSection/SectionContent/UISection(Clone)/Container/UISectionItemStoryChoiceBtn(Clone)";

        // A new world with the intro text, the first tip and the intro story clicked through (the game is then paused).
        public static void Play(string seed = "mercury")
        {
            Game.NewWorld(seed);
            Game.CloseIntro();
        }

        // Closes the tip windows that pop up (they cover the middle of the screen).
        public static void CloseTips()
        {
            // Tips can stack, so each pass closes one and the loop stops only when no close button
            // is left.
            while (Game.Line(Win + "ui_tipwindow(Clone)/CloseBtn") != null)
                Game.Do("click " + Win + "ui_tipwindow(Clone)/CloseBtn");
        }

        // Runs frames until a screen line starts with the text (at most ten seconds of frames), then one more.
        public static string WaitFor(string lineStart, int maxFrames = 600)
        {
            // The step is 10 because each pass runs 10 frames, so the default 600 frames are
            // checked in 60 passes.
            for (int i = 0; i < maxFrames; i += 10)
            {
                // what was just built starts (its Start wires its buttons) before it is clicked
                if (Game.Line(lineStart) != null)
                {
                    GameHost.Frames(1);
                    // The line is read again after that frame, since it can change or vanish
                    // meanwhile; a vanished line means waiting goes on.
                    string line = Game.Line(lineStart);
                    if (line != null) return line;
                }
                GameHost.Frames(10);
            }
            // The message lists every window on screen and the game speed, so a paused game or a
            // covering window shows up in the failure.
            Assert.Fail("not on screen: " + lineStart + "\n" + string.Join("\n", Game.Screen().FindAll(l => l.StartsWith(Win))) + "\nspeed " + MF.Core.GM.TimeMgr.GameSpeedMode);
            // Assert.Fail throws, so this return is never reached; it only satisfies the compiler.
            return null;
        }

        // Holds the arrow keys until the facility camera looks at cell (x, z) (the keys move it along its own axes).
        public static void LookAt(float x, float z)
        {
            CameraController rig = MF.Core.GM.FacilityCamera;
            // Up to 8 rounds, because a hold is cut to whole frames and can stop short of or past
            // the cell.
            for (int i = 0; i < 8; i++)
            {
                // The world offset is turned by the camera's negative yaw into the camera's own
                // axes (x to its right, z ahead). With yaw 90 an offset of (0, 0, 4) becomes (-4,
                // 0, 0), so Left is held for 4.
                Vector3 d = Quaternion.Euler(0f, -rig.transform.eulerAngles.y, 0f) * (new Vector3(x, 0f, z) - rig.ViewPosition);
                // Within half a cell on both axes counts as looking at the cell.
                if (Mathf.Abs(d.x) < 0.5f && Mathf.Abs(d.z) < 0.5f) return;
                // Both holds use the offset measured at the start of the round; the next round
                // measures again.
                Hold(d.x > 0 ? "RightArrow" : "LeftArrow", Mathf.Abs(d.x));
                Hold(d.z > 0 ? "UpArrow" : "DownArrow", Mathf.Abs(d.z));
            }
        }

        private static void Hold(string key, float distance)
        {
            // Below half a cell nothing is held, which matches the stop test in LookAt.
            if (distance < 0.5f) return;
            // The speed grows from CameraMoveSpeed when fully zoomed in to three times that when
            // fully out; with a move speed of 10 and ZoomPercent 0.5 it is 20 per second.
            float speed = MF.Core.GM.FacilityCamera.CameraMoveSpeed * Mathf.Lerp(1f, 3f, MF.Core.GM.FacilityCamera.ZoomPercent);
            Game.Do("keydown " + key);
            // The hold lasts distance / speed / FrameTime frames less one, never below zero: 10
            // units at 20 per second and 1/60 s a frame give 30 - 1 = 29 frames.
            GameHost.Frames(Math.Max(0, (int)(distance / speed / GameHost.FrameTime) - 1));
            // The key is released even when no frame was held.
            Game.Do("keyup " + key);
        }

        // A left click on the world at point (x, y, z), the camera first brought over it.
        public static void ClickWorld(float x, float y, float z)
        {
            // Tips sit in the middle of the screen, where the brought-over point lands, and would
            // take the click.
            CloseTips();
            LookAt(x, z);
            // Invariant formatting writes decimals with a point whatever the culture, as in 2.5
            // rather than 2,5.
            Game.Do(FormattableString.Invariant($"mouseworld {x} {y} {z}"));
            // Button 0 down and up is one left click.
            Game.Do("mousedown 0");
            Game.Do("mouseup 0");
            GameHost.Frames(1);  // a window opened by the click starts
        }

        // A left click on an entity where the player sees it (its model's middle); when something in front of it is under
        // the mouse, the camera is turned (E) first.
        public static void ClickEntity(GameEntity entity)
        {
            // The mouse goes to height 0.5 over the entity's position, the middle of its model.
            Vector3 p = entity.Transform.Position;
            for (int turn = 0; turn < 8; turn++)
            {
                CloseTips();
                LookAt(p.x, p.z);
                Game.Do(FormattableString.Invariant($"mouseworld {p.x} 0.5 {p.z}"));
                // The camera is turned only while another entity is under the mouse. After 8 turns
                // the click is made anyway.
                if (MF.Core.GM.MouseController.EntityUnderMouse == entity) break;
                // Holding E for 30 frames turns the camera.
                Game.Do("keydown E");
                GameHost.Frames(30);
                Game.Do("keyup E");
            }
            // ClickWorld closes tips and moves the camera again, which does nothing when nothing
            // changed since.
            ClickWorld(p.x, 0.5f, p.z);
        }


        // The newest entity window on screen (windows of entities selected before stay, hidden only by their close animation
        // in Unity, which the stand-in does not play).
        public static string NewestEntityWin()
        {
            string last = null;
            foreach (string l in Game.Screen())
            {
                if (!l.StartsWith(Win + "ui_entitywindowV2(Clone)")) continue;
                // The cut is made at the first "/" after Win, keeping the window's own segment:
                // "Canvas/UIWinContainer/ui_entitywindowV2(Clone)[1]/Sections/...: ..." gives
                // "Canvas/UIWinContainer/ui_entitywindowV2(Clone)[1]/". A later matching line
                // replaces an earlier one, so the last window in screen order is returned.
                last = l.Substring(0, l.IndexOf('/', Win.Length) + 1);
            }
            Assert.True(last != null, "no entity window");
            return last;
        }

        // The path of the section of the newest entity window whose header shows the title.
        public static string EntitySection(string title)
        {
            string win = NewestEntityWin();
            // The title must match the whole button text, so "Power" finds no header titled "Power
            // Use".
            string header = Game.Screen().FirstOrDefault(l => l.StartsWith(win) && l.EndsWith("/Header: button \"" + title + "\""));
            Assert.True(header != null, "no section " + title + " in " + win);
            // The header's parent is kept and "/Container/" appended: "X/Header: button \"Jobs\""
            // gives "X/Container/".
            return header.Substring(0, header.LastIndexOf("/Header: ")) + "/Container/";
        }

        // Selects the canister in the world and presses its Open button; runs frames until the contents window shows.
        public static void OpenCanister(GameEntity canister)
        {
            ClickEntity(canister);
            Game.Do("click " + EntitySection("Canister") + "SectionItemButton(Clone)");
            WaitFor(Win + "ui_wincanistercontents(Clone)/OkButton");
        }

        public const string Debug = WorldHelpers.Debug;
        public const string Research = Win + "ui_facilitymanagement(Clone)/Mask/Sections/Research/";

        // Opens the debug options window (F3), runs the action on it and closes it again.
        public static void WithDebugWindow(Action action)
        {
            // F3 both opens and closes the window, so the press after the action closes it.
            Game.Do("key F3");
            WaitFor(Debug);
            action();
            Game.Do("key F3");
        }

        // Adds research points through the debug window's currency buttons, 25 a click.
        public static void AddResearchPoints(int clicks)
        {
            WithDebugWindow(() =>
            {
                // The Currencies section sits under the "spawners" heading of the debug window.
                string currencies = WorldHelpers.DebugSection("spawners", "Currencies");
                for (int i = 0; i < clicks; i++)
                    Game.Do("click " + currencies + "UISectionItemHGroup(Clone)/SectionItemButton(Clone)[2]");
            });
        }

        // Opens the HUD's research window on its research groups page.
        public static void OpenResearchGroups()
        {
            Game.Do("click " + Hud + "LeftButtons/ResearchButton");
            WaitFor(Research + "ResearchToggles/GroupsToggle");
            // The first opening of the window shows a tip over it, which would take the toggle's
            // click.
            CloseTips();
            Game.Do("click " + Research + "ResearchToggles/GroupsToggle");
        }

        // Turns the debug option "Auto Build" on: what is placed is built at once (no colonist needed).
        public static void EnableAutoBuild()
        {
            WithDebugWindow(() => Game.Do("click " + Debug + "UISectionV2(Clone)[0]/Container/UISectionItemToggle(Clone)[4]"));
        }

        // Places one structure from the build menu (category button, then item) on cell (x, z), then leaves build mode.
        public static void Build(int category, int item, Cell cell)
        {
            // The category and item are zero-based indices in the build menu.
            Game.Do("click " + Hud + "BottomBar/BuildButtons/BuildCategoryButton(Clone)[" + category + "]");
            // The item list is built only after the category is clicked.
            WaitFor(Hud + "BuildMenu/ListContent/BuildObjectListItem(Clone)");
            Game.Do("click " + Hud + "BuildMenu/ListContent/BuildObjectListItem(Clone)[" + item + "]");
            // The grid position's y is the world's z.
            ClickWorld(cell.GridPosition.x, 0f, cell.GridPosition.y);
            // A right click (button 1) leaves build mode. Whether anything was placed is not
            // checked here.
            Game.Do("mousedown 1");
            Game.Do("mouseup 1");
        }

        // Builds one structure (build menu category and item) on a free cell near the entity: when the click cannot place it
        // there (under a panel of the HUD), the next free cell is tried. Returns what was built.
        public static T BuildNear<T>(GameEntity near, int category, int item, string id, int skip = 0) where T : GameEntity
        {
            // Six cells are tried in turn: the free cell numbered skip, then skip + 1, up to skip
            // + 5.
            for (int attempt = 0; attempt < 6; attempt++)
            {
                Cell cell = FreeCellNear(near, skip + attempt);
                Build(category, item, cell);
                // The result is null both when nothing was built and when what stands there is not
                // a T.
                T built = cell.FindGameEntity(id) as T;
                if (built != null) return built;
            }
            Assert.Fail("nothing built near " + near.Name);
            return null;
        }

        // The explored, empty floor cell nearest the entity with its four side neighbours walkable (room for a 1x1 object
        // that blocks no way).
        public static Cell FreeCellNear(GameEntity entity, int skip = 0)
        {
            // Every facility cell is sorted by distance on each call, nearest first.
            foreach (Cell c in MF.Core.GM.WorldMgr.GetFacility().CellsFlat.OrderBy(c => Vector3.Distance(c.WorldPosition, entity.Transform.Position)))
            {
                // skip-- comes last in the && chain, so only cells that pass every other test
                // count down. With skip 2 the third free cell is returned. A missing neighbour at
                // the map's edge makes the cell unfit.
                if (c.IsWalkable() && MF.Core.GM.WorldMgr.IsExplored(c) && c.GetCellLayer(Enums.ECellLayer.Structure).EntityCount == 0
                    && c.GetCellLayer(Enums.ECellLayer.Item).EntityCount == 0 && c.NeighborsCardinal.All(n => n != null && n.IsWalkable()) && skip-- == 0)
                    return c;
            }
            Assert.Fail("no free cell near " + entity.Name);
            return null;
        }

        // Wakes the colonist of the starting stasis capsule nearest the camera (its window's Open Capsule button) and runs
        // until the colonist stands in the world; the game is then paused.
        public static EColonist WakeColonist()
        {
            // Only capsules that can still be opened are taken, and First throws when there is
            // none.
            GameEntity capsule = MF.Core.GM.WorldMgr.Entities.Values
                .Where(e => e.FindComponent<CStasisCapsule>() != null && e.FindComponent<CStasisCapsule>().CanOpenCapsule())
                .OrderBy(e => Vector3.Distance(e.Transform.Position, MF.Core.GM.FacilityCamera.ViewPosition)).First();
            // The colonist is read before the capsule is opened, so the wait below can look for it
            // in the colonist list.
            GDColonist colonist = capsule.FindComponent<CStasisCapsule>().ColonistToSpawn;
            ClickEntity(capsule);
            Game.Do("click " + PathOf(NewestEntityWin(), "button \"Open Capsule\""));
            // The game is paused after Play; normal speed lets the colonist come out.
            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedNormal");
            // This waits at most 120 × 5 = 600 frames.
            for (int i = 0; i < 120 && !MF.Core.GM.ColonistMgr.Colonists.Contains(colonist); i++) GameHost.Frames(5);
            Assert.Contains(colonist, MF.Core.GM.ColonistMgr.Colonists);
            // Pausing again keeps the colonist still while the following steps click through
            // windows.
            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedPause");
            return colonist.ColonistEntity;
        }

        // Sets the job roles of the (only) colonist, slot by slot ("None" empties a slot), in its window's Jobs section (the
        // window opened with the next-colonist key).
        public static void SetJobRoles(params string[] jobRoleNames)
        {
            // The next-colonist key opens the window of the only colonist.
            Game.Do("key Period");
            // One frame lets the opened window start before its buttons are clicked.
            GameHost.Frames(1);
            for (int i = 0; i < jobRoleNames.Length; i++)
            {
                // Button [i] is slot i of the Jobs section, counted from zero.
                Game.Do("click " + EntitySection("Jobs") + "SectionItemButton(Clone)[" + i + "]");
                WaitFor(Win + "ModalBackground(Clone)/ui_winjobroleselectV2(Clone)/");
                Game.Do("click " + PathOf(Win + "ModalBackground(Clone)/ui_winjobroleselectV2(Clone)/", "toggle \"" + jobRoleNames[i] + "\""));
                GameHost.Frames(1);
            }
        }

        // The path of the first line on screen that starts with pathStart and contains text.
        public static string PathOf(string pathStart, string text)
        {
            return Game.PathOf(pathStart, text);
        }

        // The first facility entity of that data id (as the player finds it on screen).
        public static T Find<T>(string id) where T : GameEntity
        {
            // The entity may be missing, so it is asserted before it is returned.
            T entity = MF.Core.GM.WorldMgr.FindFacilityEntity<T>(id);
            Assert.True(entity != null, "no " + id + " in the facility");
            return entity;
        }
    }
}
