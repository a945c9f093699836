// Helpers for the Build group's tests: the player's view of the facility (cells under the mouse), the HUD's build
// menu, and what the facility holds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MercuryFallen.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace MercuryFallen.Tests
{
    public static class Build
    {
        public const string HUD = "Canvas/ui_gamehud(Clone)/";
        public const string Win = "Canvas/UIWinContainer/";

        // A new game in GameWorld (paused, the intro windows left open), the HUD set up, the camera centred on the
        // facility (Home key).
        public static void NewGame()
        {
            Game.NewWorld();
            // 30 frames let the HUD set up before Home centres the camera.
            GameHost.Frames(30);
            Game.Do("key Home");
        }

        // The windows a new game opens over the facility closed as the player does: the tip, the intro text (its
        // button shows after a few seconds) and the intro story it leads to. The game is paused afterwards.
        public static void CloseIntro()
        {
            Game.CloseIntro();
            // The pause button is clicked so the game stays paused once the intro is closed.
            Game.Do("click " + HUD + "TopBar/GameSpeed/SpeedPause");
        }

        // The cell nearest the middle of the screen for which ok holds and that the mouse can point at (on screen,
        // explored, not under the HUD or a window, not hidden behind something standing on another cell). When there is none in
        // view, the view is moved to the nearest such cell of the facility first.
        public static Cell FindCell(Func<Cell, bool> ok)
        {
            Cell found = FindCellInView(ok);
            if (found != null) return found;
            Vector3 view = MF.Core.GM.CameraMgr.FacilityCamController.ViewPosition;
            // At most the 20 nearest candidates are tried, one frame each, before giving up.
            foreach (Cell c in MF.Core.GM.WorldMgr.GetFacility().CellsFlat.Where(c => Shown(c) && ok(c)).OrderBy(c => (c.WorldPosition - view).sqrMagnitude).Take(20))
            {
                LookAt(c);
                found = FindCellInView(ok);
                if (found != null) return found;
            }
            throw new InvalidOperationException("no such cell in view");
        }

        // The view moved to a cell, as the player scrolls there.
        public static void LookAt(Cell c)
        {
            MF.Core.GM.CameraMgr.FacilityCamController.SetPosition(c.WorldPosition);
            // One frame lets the camera move before screen positions are read again.
            GameHost.Frames(1);
        }

        private static Cell FindCellInView(Func<Cell, bool> ok)
        {
            FaciltyData facility = MF.Core.GM.WorldMgr.GetFacility();
            Camera cam = MF.Core.GM.CameraMgr.Main;
            var candidates = new List<KeyValuePair<float, Cell>>();
            foreach (Cell c in facility.CellsFlat)
            {
                if (!Shown(c)) continue;
                Vector3 p = cam.WorldToScreenPoint(c.WorldPosition);
                // Only points at least 100 pixels inside a 1920 by 1080 screen count (1820 + 100 =
                // 1920, 980 + 100 = 1080), which keeps out the HUD bars at the edges; z <= 0 is
                // behind the camera.
                if (p.z <= 0f || p.x < 100f || p.x > 1820f || p.y < 100f || p.y > 980f) continue;
                // Squared distance from the screen centre (960, 540), so cells nearest the middle
                // are tried first.
                candidates.Add(new KeyValuePair<float, Cell>((new Vector2(p.x, p.y) - new Vector2(960f, 540f)).sqrMagnitude, c));
            }
            foreach (var kvp in candidates.OrderBy(k => k.Key))
            {
                if (!ok(kvp.Value)) continue;
                MouseTo(kvp.Value);
                // The pointer is on UI (the HUD or a window), so a click here would not reach the
                // cell.
                if (EventSystem.current.IsPointerOverGameObject()) continue;
                GameEntity seen = MF.Core.GM.MouseController.EntityUnderMouse;
                // Another entity drawn in front would take the click, unless the cell is its
                // primary cell or in its footprint.
                if (seen != null && seen.PrimaryCell != kvp.Value && !seen.Footprint.ContainsKey(kvp.Value)) continue;
                return kvp.Value;
            }
            return null;
        }

        public static void MouseTo(Cell c)
        {
            Vector3 p = c.WorldPosition;
            // The height is sent as 0; only the cell's x and z are taken.
            Game.Do(string.Format(CultureInfo.InvariantCulture, "mouseworld {0} 0 {1}", p.x, p.z));
        }

        public static void Click(Cell c, int button = 0)
        {
            MouseTo(c);
            Game.Do("mousedown " + button);
            Game.Do("mouseup " + button);
        }

        // Left button pressed on one cell, the mouse moved to the other, released there.
        public static void Drag(Cell from, Cell to)
        {
            MouseTo(from);
            Game.Do("mousedown 0");
            MouseTo(to);
            Game.Do("mouseup 0");
        }

        // A cell the fog of war does not hide (explored, or next to an explored cell).
        public static bool Shown(Cell c)
        {
            return c.Layers.Any(l => !l.Hidden);
        }

        public static Cell At(int x, int y)
        {
            return MF.Core.GM.WorldMgr.GetFacility()[x, y];
        }

        public static List<GameEntity> Structures(Cell c)
        {
            return c.GetCellLayer(Enums.ECellLayer.Structure).Entities;
        }

        // A built thing that can be switched on and off (not a wall or rock).
        public static bool Machine(GameEntity e)
        {
            // Walls, doors and anything mineable (rock) are left out even when they can be
            // enabled.
            return e.AllowEnableDisable && !(e is EWall) && !(e is EDoor) && e.FindComponent<CMineable>() == null;
        }

        // An open cell: walkable, nothing in its structure layer.
        public static bool Open(Cell c)
        {
            // A null cell counts as not open.
            return c != null && c.IsWalkable() && Structures(c).Count == 0;
        }

        // Opens the build menu category whose icon is shown as category and picks the item whose icon is entity.
        public static void PickBuildItem(string category, string entity)
        {
            Game.Do("click " + IconOwner(HUD + "BottomBar/BuildButtons/", category));
            Game.Do("click " + IconOwner(HUD + "BuildMenu/ListContent/", entity));
        }

        // The path of the object under pathStart whose "Icon" child shows the sprite.
        public static string IconOwner(string pathStart, string sprite)
        {
            string line = Game.Screen().FirstOrDefault(l => l.StartsWith(pathStart) && l.EndsWith("/Icon: image " + sprite));
            // The icon must be on screen; the message names what was looked for.
            Assert.True(line != null, "no icon " + sprite + " under " + pathStart);
            // The path is the line up to "/Icon: image ", so the click goes to the icon's parent.
            return line.Substring(0, line.IndexOf("/Icon: image "));
        }

        // The entities waiting in the construction queue (placed, not yet built).
        public static List<GameEntity> Queued(string name)
        {
            return MF.Core.GM.ConstructionMgr.EntitiesToBeBuild.Select(b => b.ParentAsEntity).Where(e => e.Name == name && !e.IsBuildBlueprint).ToList();
        }
    
        // Every entity window in the scene, shown or not.
        public static List<UIEntityWindowV2> EntityWindows()
        {
            return UnityEngine.StandIn.Engine.RootObjects().SelectMany(r => r.GetComponentsInChildren<UIEntityWindowV2>(true)).ToList();
        }
    
        // The colonist's first job slot set to Builder in its window (Jobs section, job role chooser); the windows
        // are closed afterwards.
        public static void MakeBuilder(GDColonist colonist)
        {
            MakeJobRole(colonist, "prof_builder");
        }

        // The colonist's first job slot set to the job role in its window, as MakeBuilder does.
        public static void MakeJobRole(GDColonist colonist, string jobRole)
        {
            ColonistHelpers.ClickEntity(colonist.ColonistEntity);
            GameHost.Frames(20);
            // The first section item button in the entity window opens the job role chooser.
            Game.Do("click " + ColonistHelpers.PathOf(Win + "ui_entitywindowV2(Clone)", "SectionItemButton(Clone)[0]: button"));
            Game.Do("click " + IconOwner(Win + "ModalBackground(Clone)/ui_winjobroleselectV2(Clone)/", jobRole));
            // The chosen role must be in the first job slot before the windows are closed.
            Assert.Equal(jobRole, colonist.JobRolesController.AssignedJobRoles[0].Name);
            // Escape is pressed up to three times, 20 frames apart, until no entity window is
            // left.
            for (int i = 0; i < 3 && EntityWindows().Count > 0; i++) { Game.Do("key Escape"); GameHost.Frames(20); }
        }
    
        // The start supply canister clicked where it shows, opened with its window's Open button, its contents taken
        // (OK): the steel and the rest go to the facility's store.
        public static void OpenSupplyCanister()
        {
            Click(FindCell(c => c.Layers.Any(l => l.Entities.Any(e => e.Name == "start_supply_cannister"))));
            // WaitFor gives back a whole screen line; Split(':')[0] keeps only the path to click.
            Game.Do("click " + Eco.WaitFor(Eco.NewestEntityWin() + "TabContents/TabContent_tab_info/SectionContent/UISectionV2(Clone)[1]/Container/SectionItemButton(Clone): button \"Open\"").Split(':')[0]);
            Game.Do("click " + Eco.WaitFor(Win + "ui_wincanistercontents(Clone)/OkButton").Split(':')[0]);
        }
    
        // The whole facility explored with the F3 debug window's "Explore All" (debug enabled first).
        public static void ExploreAll()
        {
            Game.Do("key F3");
            Game.Do("click " + Utilities.DebugOptions + "[0]");
            Game.Do("click " + ColonistHelpers.PathOf(Win + "ui_debugoptionsV2(Clone)/", "\"Explore All\""));
            Game.Do("key F3");
        }
    }
}
