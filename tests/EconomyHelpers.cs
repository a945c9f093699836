// Helpers of the economy tests: get through the new game's intro as a player does, and move the facility camera.
using System;
using UnityEngine;
using MercuryFallen.Host;
using Xunit;

namespace MercuryFallen.Tests
{
    public static class Eco
    {
        public const string Win = "Canvas/UIWinContainer/";
        public const string Hud = "Canvas/ui_gamehud(Clone)/";
        public const string StoryChoice = Win + "ui_storyplayer2(Clone)/BottomSection/SectionContent/UISection(Clone)/Container/UISectionItemStoryChoiceBtn(Clone)";

        // A new world with the intro text, the first tip and the intro story clicked through (the game is then paused).
        public static void Play(string seed = "mercury")
        {
            Game.NewWorld(seed);
            WaitFor(Win + "ui_gameintrotext(Clone)/ContinueButton: button");
            Game.Do("click " + Win + "ui_gameintrotext(Clone)/ContinueButton");
            WaitFor(StoryChoice);
            while (Game.Line(StoryChoice) != null)
            {
                Game.Do("click " + StoryChoice);
                GameHost.Frames(30);
            }
            CloseTips();
        }

        // Closes the tip windows that pop up (they cover the middle of the screen).
        public static void CloseTips()
        {
            while (Game.Line(Win + "ui_tipwindow(Clone)/CloseBtn") != null)
                Game.Do("click " + Win + "ui_tipwindow(Clone)/CloseBtn");
        }

        // Runs frames until a screen line starts with the text (at most ten seconds of frames), then one more.
        public static string WaitFor(string lineStart, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i += 10)
            {
                // what was just built starts (its Start wires its buttons) before it is clicked
                if (Game.Line(lineStart) != null)
                {
                    GameHost.Frames(1);
                    string line = Game.Line(lineStart);
                    if (line != null) return line;
                }
                GameHost.Frames(10);
            }
            Assert.Fail("not on screen: " + lineStart + "\n" + string.Join("\n", Game.Screen().FindAll(l => l.StartsWith(Win))) + "\nspeed " + MF.Core.GM.TimeMgr.GameSpeedMode);
            return null;
        }

        // Holds the arrow keys until the facility camera looks at cell (x, z).
        public static void LookAt(int x, int z)
        {
            CameraController rig = MF.Core.GM.FacilityCamera;
            for (int i = 0; i < 8; i++)
            {
                Vector3 d = new Vector3(x, 0f, z) - rig.ViewPosition;
                if (Mathf.Abs(d.x) < 0.5f && Mathf.Abs(d.z) < 0.5f) return;
                Hold(d.x > 0 ? "RightArrow" : "LeftArrow", Mathf.Abs(d.x));
                Hold(d.z > 0 ? "UpArrow" : "DownArrow", Mathf.Abs(d.z));
            }
        }

        private static void Hold(string key, float distance)
        {
            if (distance < 0.5f) return;
            float speed = MF.Core.GM.FacilityCamera.CameraMoveSpeed * Mathf.Lerp(1f, 3f, MF.Core.GM.FacilityCamera.ZoomPercent);
            Game.Do("keydown " + key);
            GameHost.Frames(Math.Max(0, (int)(distance / speed / GameHost.FrameTime) - 1));
            Game.Do("keyup " + key);
        }

        // A left click on the world at point (x, y, z), the camera first brought over it.
        public static void ClickWorld(float x, float y, float z)
        {
            CloseTips();
            LookAt(Mathf.RoundToInt(x), Mathf.RoundToInt(z));
            Game.Do(FormattableString.Invariant($"mouseworld {x} {y} {z}"));
            Game.Do("mousedown 0");
            Game.Do("mouseup 0");
        }

        // A left click on an entity where the player sees it (its model's middle).
        public static void ClickEntity(GameEntity entity)
        {
            Vector3 p = entity.Transform.Position;
            ClickWorld(p.x, 0.5f, p.z);
        }

        public const string EntityWin = Win + "ui_entitywindowV2(Clone)/";

        // Selects the canister in the world and presses its Open button; runs frames until the contents window shows.
        public static void OpenCanister(GameEntity canister)
        {
            ClickEntity(canister);
            string open = WaitFor(EntityWin + "TabContents/TabContent_tab_info/SectionContent/UISectionV2(Clone)[1]/Container/SectionItemButton(Clone): button \"Open\"");
            Game.Do("click " + open.Substring(0, open.IndexOf(':')));
            WaitFor(Win + "ui_wincanistercontents(Clone)/OkButton");
        }

        // The first facility entity of that data id (as the player finds it on screen).
        public static T Find<T>(string id) where T : GameEntity
        {
            T entity = MF.Core.GM.WorldMgr.FindFacilityEntity<T>(id);
            Assert.True(entity != null, "no " + id + " in the facility");
            return entity;
        }
    }
}
