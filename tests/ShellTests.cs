// The shell jobs (jobs.md section 2, A, N, O, P, R): menus, load screen, intro, dialogs, saves, settings, mods,
// Steam, feedback, language and units, driven as the player does through the host.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MercuryFallen.Host;
using UnityEngine.StandIn;
using Xunit;

namespace MercuryFallen.Tests
{
    public class ShellTests
    {
        // Job 2: Esc opens the game menu, which pauses; resume restores the speed; its buttons open settings,
        // save and load, the feedback link; quit asks, then returns to a main menu that starts a new game again.
        [Fact]
        public void GameMenuPausesResumesAndQuitsToAWorkingMainMenu()
        {
            Shell.World();
            Game.Do("click " + Shell.Hud + "TopBar/GameSpeed/SpeedFast");
            Shell.OpenGameMenu();
            Assert.Equal(EGameSpeedMode.Paused, MF.Core.GM.TimeMgr.GameSpeedMode);
            Game.Do("click " + Shell.GameMenu + "ResumeGameBtn");
            Assert.Null(Game.Line(Shell.GameMenu));
            Assert.Equal(EGameSpeedMode.Fast, MF.Core.GM.TimeMgr.GameSpeedMode);

            Shell.OpenGameMenu();
            Game.Do("click " + Shell.GameMenu + "SettingsBtn");
            Assert.NotNull(Game.Line(Shell.Settings + "ApplyBtn"));
            Game.Do("click " + Shell.Settings + "CloseBtn");
            Game.Do("click " + Shell.GameMenu + "LoadGameBtn");
            Assert.NotNull(Game.Line(Shell.LoadWin + "LoadButton"));
            Assert.Null(Game.Line(Shell.GameMenu));
            Game.Do("click " + Shell.LoadWin + "CloseButton");
            Assert.Contains("OpenURL http://www.gamestudio.example/contact/", Shell.Printed("click " + Shell.GameMenu + "FeedbackBtn"));

            Game.Do("click " + Shell.GameMenu + "QuitGameBtn");
            Game.Do("click " + Shell.OkCancel + "CancelBtn");
            Assert.Equal(GameMode.GameWorld, MF.Core.GM.GameMgr.Mode);
            Game.Do("click " + Shell.GameMenu + "QuitGameBtn");
            Game.Do("click " + Shell.OkCancel + "OkBtn");
            Shell.RunUntilMainMenu();
            Assert.Null(Game.Line(Shell.Hud));

            Shell.StartNewGame("second");
            Assert.Equal("second", MF.Core.GM.WorldMgr.GameSeedStr);
            Assert.Contains(MF.Core.GM.WorldMgr.GetFacility().CellsFlat, c => c.IsWalkable());
        }

        // Job 79: a manual save asks for a name (a free one offered), an existing save is overwritten under the
        // name typed, and every 10 minutes (the default setting) the game saves itself over three rotating files.
        [Fact]
        public void SaveGameAsksForANameOverwritesAndAutosaves()
        {
            string userData = Shell.World();
            Shell.OpenGameMenu();
            Game.Do("click " + Shell.GameMenu + "SaveGameBtn");
            Game.Do("click " + Shell.SaveWin + "SaveBtn");
            Assert.EndsWith("input \"Mercury Facility - Day 1\"", Game.Line(Shell.InputWin + "Input/InputField"));
            Game.Do("type " + Shell.InputWin + "Input/InputField alpha");
            Game.Do("click " + Shell.InputWin + "ConfirmBtn");
            Assert.Equal("alpha", XDocument.Load(Shell.SavePath(userData, "alpha")).Root.Attribute("name").Value);

            Game.Do("click " + Shell.GameMenu + "SaveGameBtn");
            Game.Do("click " + Shell.SaveList + "[1]/Toggle");
            Assert.EndsWith("\"Overwrite\"", Game.Line(Shell.SaveWin + "SaveBtn"));
            Game.Do("click " + Shell.SaveWin + "SaveBtn");
            Assert.EndsWith("input \"alpha\"", Game.Line(Shell.InputWin + "Input/InputField"));
            Game.Do("type " + Shell.InputWin + "Input/InputField beta");
            Game.Do("click " + Shell.InputWin + "ConfirmBtn");
            Assert.False(File.Exists(Shell.SavePath(userData, "alpha")));
            Assert.True(File.Exists(Shell.SavePath(userData, "beta")));
            Game.Do("click " + Shell.GameMenu + "ResumeGameBtn");

            string[] autosaves = { "_autosave1", "_autosave2", "_autosave3" };
            for (int i = 0; i < 59; i++) Engine.Step(10f);
            Assert.False(File.Exists(Shell.SavePath(userData, autosaves[0])));
            for (int minutes = 10; minutes <= 40; minutes += 10)
            {
                for (int i = 0; i < 60; i++) Engine.Step(10f);
                string expected = autosaves[(minutes / 10 - 1) % 3];
                string newest = Directory.GetFiles(Path.Combine(userData, "Saves"), "_autosave*.sav")
                    .OrderByDescending(f => File.GetLastWriteTimeUtc(f)).Select(Path.GetFileNameWithoutExtension).First();
                Assert.Equal(expected, newest);
            }
            Assert.Equal(3, Directory.GetFiles(Path.Combine(userData, "Saves"), "_autosave*.sav").Length);
        }

        // Job 80: after a save the main menu offers Continue, which loads the latest save; the load window
        // deletes a save after asking, and without saves Continue is gone.
        [Fact]
        public void ContinueLoadsTheLatestSaveAndTheLoadWindowDeletes()
        {
            string userData = Shell.World();
            Shell.Save("alpha");
            Shell.OpenGameMenu();
            Game.Do("click " + Shell.GameMenu + "QuitGameBtn");
            Game.Do("click " + Shell.OkCancel + "OkBtn");
            Shell.RunUntilMainMenu();

            Game.Do("click " + Game.MainMenu + "ContinueBtn");
            Game.Do("click " + Shell.OkCancel + "OkBtn");
            Shell.RunUntilWorld();
            Assert.Equal("mercury", MF.Core.GM.WorldMgr.GameSeedStr);
            Assert.Equal(80, MF.Core.GM.WorldMgr.GetFacility().Size.x);
            Assert.NotNull(Game.Line(Shell.Hud));

            Shell.OpenGameMenu();
            Game.Do("click " + Shell.GameMenu + "QuitGameBtn");
            Game.Do("click " + Shell.OkCancel + "OkBtn");
            Shell.RunUntilMainMenu();
            Game.Do("click " + Game.MainMenu + "LoadGameBtn");
            Game.Do("click " + Shell.LoadList + "/Toggle");
            Game.Do("click " + Shell.LoadWin + "DeleteButton");
            Assert.EndsWith("\"Delete the save \\\"alpha\\\"?\"", Game.Line(Shell.OkCancel + "InfoText"));
            Game.Do("click " + Shell.OkCancel + "OkBtn");
            Assert.False(File.Exists(Shell.SavePath(userData, "alpha")));
            Assert.Null(Game.Line(Shell.LoadList));
            Game.Do("click " + Shell.LoadWin + "CloseButton");
            Assert.Null(Game.Line(Game.MainMenu + "ContinueBtn"));
        }

        // Save then load gives back the same game: a save of the loaded game equals the first save (facility cells
        // and entities, colonists, planet tiles, time, research, currencies, facts...).
        [Fact]
        public void ASavedGameLoadsBackTheSame()
        {
            string userData = Shell.World();
            GameEntity canister = MF.Core.GM.WorldMgr.Entities.Values.First(e => e.Name == "start_supply_cannister");
            foreach (Cell cell in MF.Core.GM.WorldMgr.GetFacility().CellsFlat.Where(c => c.IsWalkable())
                         .OrderBy(c => UnityEngine.Vector3.Distance(c.WorldPosition, canister.Transform.Position)).Take(3))
                MF.Core.GM.ColonistMgr.SpawnColonist(cell, EColonistSpawnSource.WorldGen);
            MF.Core.GM.ResearchMgr.SetActiveResearch(MF.Core.GM.DB.GetAllOfType(typeof(GDResearch)).First().Name);
            Game.Do("click " + Shell.Hud + "TopBar/GameSpeed/SpeedHyper");
            Game.Do("frames 300");
            Assert.NotEmpty(MF.Core.GM.ColonistMgr.Colonists);
            Shell.Save("first");

            Shell.OpenGameMenu();
            Game.Do("click " + Shell.GameMenu + "LoadGameBtn");
            Game.Do("click " + Shell.LoadList + "/Toggle");
            Game.Do("click " + Shell.LoadWin + "LoadButton");
            Shell.RunUntilWorld();
            Shell.Save("second");

            XElement first = Shell.SavedWorld(Shell.SavePath(userData, "first"));
            XElement second = Shell.SavedWorld(Shell.SavePath(userData, "second"));
            string difference = Shell.FirstDifference(first, second);
            Assert.True(difference == null, difference);
            Assert.True(first.Element("mgr_colonists").Descendants("c").Count() >= 3);
        }
    }
}
