// Helpers of the colonist tests: a new world with its intro closed, and a colonist woken from a stasis capsule as a
// player does it (the capsule clicked in the world, its window's Open Capsule button clicked).
using System.Linq;
using MF.Core;
using UnityEngine;
using Xunit;

namespace MercuryFallen.Tests
{
    public static class ColonistHelpers
    {
        /// <summary>
        /// Prefix of every window's path in the screen lines that Game.Screen and PathOf read.
        /// </summary>
        public const string Win = "Canvas/UIWinContainer/";
        /// <summary>
        /// Prefix of the game HUD's paths in the same screen lines.
        /// </summary>
        public const string Hud = "Canvas/ui_gamehud(Clone)/";

        // A new world with the intro text, the intro story and the first tip closed; the game stays paused.
        public static void NewWorldReady()
        {
            Game.NewWorld();
            Game.CloseIntro();
        }

        // Clicks an entity in the world: the camera is moved over it with the W/A/S/D keys, then the mouse clicks it;
        // when something in front of it takes the click, the camera is turned (E) and the click tried again.
        public static void ClickEntity(GameEntity entity)
        {
            Vector3 target = entity.Transform.Position;
            // At most eight tries. The first try clicks from the current view, and each later one
            // turns the camera before moving and clicking again.
            for (int turn = 0; turn < 8 && GM.SelectionMgr.SelectedEntity != entity; turn++)
            {
                if (turn > 0) for (int i = 0; i < 30; i++) Game.Do("key E");
                for (int i = 0; i < 2000; i++)
                {
                    // Rotating by the camera's negative yaw puts the offset in the camera's own
                    // frame: x is screen right (D/A) and z is screen forward (W/S).
                    Vector3 d = Quaternion.Euler(0f, -GM.FacilityCamera.transform.eulerAngles.y, 0f) * (target - GM.FacilityCamera.ViewPosition);
                    // Within 0.3 units on both axes counts as over the entity. The loop is capped
                    // at 2000 steps, so it cannot spin forever.
                    if (Mathf.Abs(d.x) < 0.3f && Mathf.Abs(d.z) < 0.3f) break;
                    if (Mathf.Abs(d.x) >= 0.3f) Game.Do("key " + (d.x > 0 ? "D" : "A"));
                    if (Mathf.Abs(d.z) >= 0.3f) Game.Do("key " + (d.z > 0 ? "W" : "S"));
                }
                // The click goes at height 0.5, whatever the entity's own height.
                ClickWorld(target.x, 0.5f, target.z);
            }
            Assert.Same(entity, GM.SelectionMgr.SelectedEntity);
        }

        public static void ClickWorld(float x, float y, float z, int button = 0)
        {
            // InvariantCulture keeps the decimal point a dot in any locale, so 1.5 is written
            // "1.5" and never "1,5".
            Game.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouseworld {0} {1} {2}", x, y, z));
            Game.Do("mousedown " + button);
            Game.Do("mouseup " + button);
            Game.Do("frames 2");
        }

        // The path of the first line on screen that starts with pathStart and contains text.
        public static string PathOf(string pathStart, string text)
        {
            return Game.PathOf(pathStart, text);
        }

        // Wakes the colonist of the stasis capsule nearest the camera: its window, then Open Capsule; runs until it stands in the world.
        public static GDColonist WakeColonist()
        {
            // Only capsules that can still be opened count, and the nearest one to the camera
            // wins. First throws when none is left.
            GameEntity capsule = GM.WorldMgr.Entities.Values
                .Where(e => e.FindComponent<CStasisCapsule>() != null && e.FindComponent<CStasisCapsule>().CanOpenCapsule())
                .OrderBy(e => Vector3.Distance(e.Transform.Position, GM.FacilityCamera.ViewPosition)).First();
            // Read before the capsule is opened, so the wait below can look for this very
            // colonist.
            GDColonist colonist = capsule.FindComponent<CStasisCapsule>().ColonistToSpawn;
            ClickEntity(capsule);
            string clicked = PathOf(Win + "ui_entitywindowV2(Clone)", "button \"Open Capsule\"");
            Game.Do("click " + clicked);
            // NewWorldReady leaves the game paused, so the colonist would never come out without
            // normal speed.
            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedNormal");
            // Waits at most 120 × 5 = 600 frames.
            for (int i = 0; i < 120 && !GM.ColonistMgr.Colonists.Contains(colonist); i++) Game.Do("frames 5");
            // On failure, the message gives the capsule's state, the game speed, the button
            // clicked and the capsule window's lines on screen.
            Assert.True(GM.ColonistMgr.Colonists.Contains(colonist), "capsule opened: " + capsule.FindComponent<CStasisCapsule>().Opened + ", can open " + capsule.FindComponent<CStasisCapsule>().CanOpenCapsule() + ", blocked " + capsule.FindComponent<CStasisCapsule>().AccessBlocked + ", speed " + GM.TimeMgr.GameSpeedMode + ", clicked " + clicked + "\n" + string.Join("\n", Game.Screen().Where(l => l.StartsWith(Win) && (l.Contains("Capsule") || l.Contains("Header/")))));
            return colonist;
        }

        // A finished building of the given kind on a free cell a few steps from the colonist, standing in for one the
        // player has built (building belongs to another group's jobs): spawned and completed as world generation does.
        public static GameEntity PlaceBuilt(string entityId, GDColonist near)
        {
            // The cell must not be the colonist's own, must be walkable, must hold no structure,
            // must have every neighbour present and walkable, must be at least 2 units off and
            // must be reachable. The nearest such cell is taken, and First throws if there is
            // none.
            Cell cell = GM.WorldMgr.GetFacility().CellsFlat
                .Where(c => c != near.ColonistEntity.PrimaryCell && c.IsWalkable() && c.GetCellLayer(Enums.ECellLayer.Structure).EntityCount == 0
                    && c.Neighbors.All(n => n != null && n.IsWalkable()) && Vector3.Distance(c.WorldPosition, near.ColonistEntity.Transform.Position) >= 2f
                    && near.ColonistEntity.FindComponent<CNavAgent>().IsPathPossible(c.WorldPosition))
                .OrderBy(c => Vector3.Distance(c.WorldPosition, near.ColonistEntity.Transform.Position)).First();
            GameEntity entity = cell.SpawnEntity(entityId, false, Enums.EFacingDirection.North);
            // Only buildings with a CBuildable are completed; others are used as spawned.
            entity.FindComponent<CBuildable>()?.AutoComplete(false);
            entity.UpdateVisuals();
            Game.Do("frames 2");
            return entity;
        }

        // The colonist's three job roles set to none (the job role chooser's None), so no work competes with its needs.
        public static void NoJobRoles(GDColonist colonist)
        {
            // Clears all three slots, 0 to 2.
            for (int i = 0; i < 3; i++) colonist.JobRolesController.SetAssignedJobRole((GDJobRole)null, i);
        }
    }
}
