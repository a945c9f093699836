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

        // A new game in GameWorld, the HUD set up, the camera centred on the facility (Home key).
        public static void NewGame()
        {
            Game.NewWorld();
            GameHost.Frames(30);
            Game.Do("key Home");
        }

        // The cell nearest the middle of the screen for which ok holds and that the mouse can point at (on screen,
        // not under the HUD or a window, not hidden behind something standing on another cell).
        public static Cell FindCell(Func<Cell, bool> ok)
        {
            FaciltyData facility = MF.Core.GM.WorldMgr.GetFacility();
            Camera cam = MF.Core.GM.CameraMgr.Main;
            var candidates = new List<KeyValuePair<float, Cell>>();
            foreach (Cell c in facility.CellsFlat)
            {
                Vector3 p = cam.WorldToScreenPoint(c.WorldPosition);
                if (p.z <= 0f || p.x < 100f || p.x > 1820f || p.y < 100f || p.y > 980f) continue;
                candidates.Add(new KeyValuePair<float, Cell>((new Vector2(p.x, p.y) - new Vector2(960f, 540f)).sqrMagnitude, c));
            }
            foreach (var kvp in candidates.OrderBy(k => k.Key))
            {
                if (!ok(kvp.Value)) continue;
                MouseTo(kvp.Value);
                if (EventSystem.current.IsPointerOverGameObject()) continue;
                GameEntity seen = MF.Core.GM.MouseController.EntityUnderMouse;
                if (seen != null && seen.PrimaryCell != kvp.Value) continue;
                return kvp.Value;
            }
            throw new InvalidOperationException("no such cell in view");
        }

        public static void MouseTo(Cell c)
        {
            Vector3 p = c.WorldPosition;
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

        public static Cell At(int x, int y)
        {
            return MF.Core.GM.WorldMgr.GetFacility()[x, y];
        }

        public static List<GameEntity> Structures(Cell c)
        {
            return c.GetCellLayer(Enums.ECellLayer.Structure).Entities;
        }

        // An open cell: walkable, nothing in its structure layer.
        public static bool Open(Cell c)
        {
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
            Assert.True(line != null, "no icon " + sprite + " under " + pathStart);
            return line.Substring(0, line.IndexOf("/Icon: image "));
        }

        // The entities waiting in the construction queue (placed, not yet built).
        public static List<GameEntity> Queued(string name)
        {
            return MF.Core.GM.ConstructionMgr.EntitiesToBeBuild.Select(b => b.ParentAsEntity).Where(e => e.Name == name && !e.IsBuildBlueprint).ToList();
        }
    }
}
