// Boots the game through the host, as the program does, in a fresh user-data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MercuryFallen.Host;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MercuryFallen.Tests
{
    /// <summary>
    /// Every helper drives the one static GameHost, which is why the assembly attribute above runs
    /// tests one at a time.
    /// </summary>
    public static class Game
    {
        public const string MainMenu = "Canvas/UIWinContainer/ui_mainmenu(Clone)/";

        public static string Boot(int frames = 300)
        {
            // Each boot gets its own folder, so no save or setting carries over from another test;
            // the folder is not deleted here.
            string userData = Path.Combine(Path.GetTempPath(), "mf-tests-" + Guid.NewGuid().ToString("N"));
            GameHost.Start(GameHost.FindDataPath(), userData);
            GameHost.Frames(frames);
            return userData;
        }

        public const string NewGame = "Canvas/UIWinContainer/ui_newgameV2(Clone)/";

        // Boots to the main menu, starts a new game with the given seed as a player does, and runs frames until the world
        // is built and in GameWorld mode (the intro text window is left open).
        public static string NewWorld(string seed = "mercury")
        {
            string userData = Boot();
            Do("click " + MainMenu + "NewGameBtn");
            Do("type " + NewGame + "SidePanel/SectionContent/UISectionV2(Clone)/Container/UISectionItemHGroup(Clone)/UISectionItemInput(Clone)/InputField " + seed);
            Do("click " + NewGame + "StartGameButton");
            // Up to 3000 single frames, ending early once the mode is GameWorld; the assert then
            // fails a world that never got there.
            for (int i = 0; i < 3000 && MF.Core.GM.GameMgr.Mode != GameMode.GameWorld; i++) GameHost.Frames(1);
            Assert.Equal(GameMode.GameWorld, MF.Core.GM.GameMgr.Mode);
            return userData;
        }

        public static List<string> Screen()
        {
            return UIScreen.Describe();
        }

        public static string Line(string pathStart)
        {
            // Null when no line starts with pathStart; otherwise the first match in Describe's
            // order.
            return Screen().FirstOrDefault(l => l.StartsWith(pathStart));
        }

        public static void Do(string command)
        {
            // A command that finds no object or is ignored fails the test instead of passing
            // silently.
            foreach (string output in GameHost.Run(command))
            {
                Assert.DoesNotContain("no such object", output);
                Assert.DoesNotContain("ignored", output);
            }
        }

        // The windows a new game opens over the facility closed as a player does: the intro text (its button shows after a
        // few seconds, once its Start has hidden it), the intro story it leads to and the tip window.
        public static void CloseIntro()
        {
            const string intro = "Canvas/UIWinContainer/ui_gameintrotext(Clone)/ContinueButton";
            const string story = "Canvas/UIWinContainer/ui_storyplayer2(Clone)/BottomSection/SectionContent/UISection(Clone)/Container/UISectionItemStoryChoiceBtn(Clone)";
            const string tip = "Canvas/UIWinContainer/ui_tipwindow(Clone)/CloseBtn";
            // At most 60 rounds of 30 frames (1800 frames), ending as soon as no window under
            // UIWinContainer is listed.
            for (int i = 0; i < 60 && Screen().Any(l => l.StartsWith("Canvas/UIWinContainer/")); i++)
            {
                GameHost.Frames(30);
                // The intro button is listed while hidden, marked "[disabled]"; clicking it then
                // would be ignored and fail Do.
                if (Line(intro) is string next && !next.Contains("[disabled]")) Do("click " + intro);
                else if (Line(story) != null) Do("click " + story);
                else if (Line(tip) != null) Do("click " + tip);
            }
            Assert.Null(Screen().FirstOrDefault(l => l.StartsWith("Canvas/UIWinContainer/")));
        }

        // The path of the first line on screen that starts with pathStart and contains text.
        public static string PathOf(string pathStart, string text)
        {
            string line = Screen().FirstOrDefault(l => l.StartsWith(pathStart) && l.Contains(text));
            Assert.True(line != null, "not on screen: " + pathStart + " ... " + text + "\n" + string.Join("\n", Screen().Where(l => l.StartsWith("Canvas/UIWinContainer/"))));
            // Lines read "path: description", so the path is everything before the first ": ".
            return line.Substring(0, line.IndexOf(": "));
        }
    }
}
