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
    public static class Game
    {
        public const string MainMenu = "Canvas/UIWinContainer/ui_mainmenu(Clone)/";

        public static string Boot(int frames = 300)
        {
            string userData = Path.Combine(Path.GetTempPath(), "mf-tests-" + Guid.NewGuid().ToString("N"));
            GameHost.Start(GameHost.FindDataPath(), userData);
            GameHost.Frames(frames);
            return userData;
        }

        public static List<string> Screen()
        {
            return UIScreen.Describe();
        }

        public static string Line(string pathStart)
        {
            return Screen().FirstOrDefault(l => l.StartsWith(pathStart));
        }

        public static void Do(string command)
        {
            foreach (string output in GameHost.Run(command))
            {
                Assert.DoesNotContain("no such object", output);
                Assert.DoesNotContain("ignored", output);
            }
        }
    }
}
