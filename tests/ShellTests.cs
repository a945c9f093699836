// The shell jobs: menus, load screen, intro, dialogs, saves, settings, mods,
// Steam, feedback, language and units, driven as the player does through the host.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MercuryFallen.Host;
using UnityEngine.StandIn;
using Xunit;

namespace MercuryFallen.Tests
{
    /// <summary>
    /// Tests act only through host commands (click, type, key, mouse, frames) and read the screen
    /// back as text lines, mostly asserting on how a line ends.
    /// </summary>
    public class ShellTests
    {
        // Esc opens the game menu, which pauses; resume restores the speed; its buttons open settings,
        // save and load, the feedback link; quit asks, then returns to a main menu that starts a new game again.
        [Fact]
        public void GameMenuPausesResumesAndQuitsToAWorkingMainMenu()
        {
            Shell.World();
            // Fast is set first so Resume can be seen to restore a speed other than Normal.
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
            // The load window replaces the game menu, and closing it brings the menu back for the
            // Feedback click.
            Game.Do("click " + Shell.GameMenu + "LoadGameBtn");
            Assert.NotNull(Game.Line(Shell.LoadWin + "LoadButton"));
            Assert.Null(Game.Line(Shell.GameMenu));
            Game.Do("click " + Shell.LoadWin + "CloseButton");
            Assert.Contains("OpenURL http://www.gamestudio.example/contact/", Shell.Printed("click " + Shell.GameMenu + "FeedbackBtn"));

            Game.Do("click " + Shell.GameMenu + "QuitGameBtn");
            // Cancel leaves the game menu open, so Quit can be clicked again straight away.
            Game.Do("click " + Shell.OkCancel + "CancelBtn");
            Assert.Equal(GameMode.GameWorld, MF.Core.GM.GameMgr.Mode);
            Game.Do("click " + Shell.GameMenu + "QuitGameBtn");
            Game.Do("click " + Shell.OkCancel + "OkBtn");
            Shell.RunUntilMainMenu();
            // The HUD must be gone after quitting, not just hidden behind the menu.
            Assert.Null(Game.Line(Shell.Hud));

            Shell.StartNewGame("second");
            Assert.Equal("second", MF.Core.GM.WorldMgr.GameSeedStr);
            Assert.Contains(MF.Core.GM.WorldMgr.GetFacility().CellsFlat, c => c.IsWalkable());
        }

        // A manual save asks for a name (a free one offered), an existing save is overwritten under the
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
            // Item [0] is the create-new entry, so [1] is the save "alpha".
            Game.Do("click " + Shell.SaveList + "[1]/Toggle");
            Assert.EndsWith("\"Overwrite\"", Game.Line(Shell.SaveWin + "SaveBtn"));
            Game.Do("click " + Shell.SaveWin + "SaveBtn");
            // Overwriting offers the existing save's name.
            Assert.EndsWith("input \"alpha\"", Game.Line(Shell.InputWin + "Input/InputField"));
            Game.Do("type " + Shell.InputWin + "Input/InputField beta");
            Game.Do("click " + Shell.InputWin + "ConfirmBtn");
            // Overwriting under a new name replaces the file: "alpha" is gone and "beta" exists.
            Assert.False(File.Exists(Shell.SavePath(userData, "alpha")));
            Assert.True(File.Exists(Shell.SavePath(userData, "beta")));
            Game.Do("click " + Shell.GameMenu + "ResumeGameBtn");

            string[] autosaves = { "_autosave1", "_autosave2", "_autosave3" };
            // 59 steps of 10 s is 590 s, just under the 10-minute default, so no autosave exists
            // yet.
            for (int i = 0; i < 59; i++) Engine.Step(10f);
            Assert.False(File.Exists(Shell.SavePath(userData, autosaves[0])));
            // Each pass adds 600 s and ends 10 s before the next ten minutes. At 1190 s one
            // autosave has run (1); at 2990 s four have, the fourth wrapping to 1. Hence
            // (minutes/10 - 1) % 3.
            for (int minutes = 10; minutes <= 40; minutes += 10)
            {
                for (int i = 0; i < 60; i++) Engine.Step(10f);
                string expected = autosaves[(minutes / 10 - 1) % 3];
                string newest = Directory.GetFiles(Path.Combine(userData, "Saves"), "_autosave*.sav")
                    .OrderByDescending(f => File.GetLastWriteTimeUtc(f)).Select(Path.GetFileNameWithoutExtension).First();
                Assert.Equal(expected, newest);
            }
            // The rotation never makes a fourth file.
            Assert.Equal(3, Directory.GetFiles(Path.Combine(userData, "Saves"), "_autosave*.sav").Length);
        }

        // After a save the main menu offers Continue, which loads the latest save; the load window
        // deletes a save after asking, and without saves Continue is gone.
        [Fact]
        public void ContinueLoadsTheLatestSaveAndTheLoadWindowDeletes()
        {
            string userData = Shell.World();
            Shell.Save("alpha");
            Shell.QuitToMainMenu();

            Game.Do("click " + Game.MainMenu + "ContinueBtn");
            // Continue asks for confirmation before loading.
            Game.Do("click " + Shell.OkCancel + "OkBtn");
            Shell.RunUntilWorld();
            Assert.Equal("mercury", MF.Core.GM.WorldMgr.GameSeedStr);
            // The seed and the facility width of 80 show that the saved world came back.
            Assert.Equal(80, MF.Core.GM.WorldMgr.GetFacility().Size.x);
            Assert.NotNull(Game.Line(Shell.Hud));

            Shell.QuitToMainMenu();
            Game.Do("click " + Game.MainMenu + "LoadGameBtn");
            Game.Do("click " + Shell.LoadList + "/Toggle");
            Game.Do("click " + Shell.LoadWin + "DeleteButton");
            // The dialog names the save, with its quotes escaped in the screen line.
            Assert.EndsWith("\"Delete the save \\\"alpha\\\"?\"", Game.Line(Shell.OkCancel + "InfoText"));
            Game.Do("click " + Shell.OkCancel + "OkBtn");
            Assert.False(File.Exists(Shell.SavePath(userData, "alpha")));
            Assert.Null(Game.Line(Shell.LoadList));
            Game.Do("click " + Shell.LoadWin + "CloseButton");
            // Continue is offered only while a save exists.
            Assert.Null(Game.Line(Game.MainMenu + "ContinueBtn"));
        }

        // Save then load gives back the same game: a save of the loaded game equals the first save (facility cells
        // and entities, colonists, planet tiles, time, research, currencies, facts...).
        [Fact]
        public void ASavedGameLoadsBackTheSame()
        {
            string userData = Shell.World();
            // Three colonists are spawned at the walkable cells nearest the view, so the save has
            // colonists to compare (the >= 3 assertion below).
            foreach (Cell cell in MF.Core.GM.WorldMgr.GetFacility().CellsFlat.Where(c => c.IsWalkable())
                         .OrderBy(c => UnityEngine.Vector3.Distance(c.WorldPosition, MF.Core.GM.FacilityCamera.ViewPosition)).Take(3))
                MF.Core.GM.ColonistMgr.SpawnColonist(cell, EColonistSpawnSource.WorldGen);
            // An active research makes data_rec carry an "active" attribute, which is checked
            // below.
            MF.Core.GM.ResearchMgr.SetActiveResearch(MF.Core.GM.DB.GetAllOfType(typeof(GDResearch)).First().Name);
            Game.Do("click " + Shell.Hud + "TopBar/GameSpeed/SpeedHyper");
            // 300 frames at hyper speed move time and colonists away from their start values
            // before the first save.
            Game.Do("frames 300");
            Assert.NotEmpty(MF.Core.GM.ColonistMgr.Colonists);
            Shell.Save("first");

            Shell.LoadNewestSave();
            // the loaded colonists wear their saved skin colours
            var colours = typeof(CGameObject).GetField("_materialColors", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.All(MF.Core.GM.ColonistMgr.Colonists, c => Assert.Equal(GenUtil.HexStrToColor(c.SkinHexColor, 1f),
                ((System.Collections.Generic.Dictionary<string, UnityEngine.Color>)colours.GetValue(c.ColonistEntity.GameObjectComp))["_SkinColor"]));
            // Saving straight after loading means the two saves should differ only in what
            // SavedWorld strips.
            Shell.Save("second");

            XElement first = Shell.SavedWorld(Shell.SavePath(userData, "first"));
            XElement second = Shell.SavedWorld(Shell.SavePath(userData, "second"));
            string difference = Shell.FirstDifference(first, second);
            // The difference is the assertion message, so a failure shows the first differing
            // path.
            Assert.True(difference == null, difference);
            // These checks keep two near-empty saves from passing as equal.
            Assert.True(first.Element("mgr_colonists").Descendants("c").Count() >= 3);
            Assert.NotEqual("0", first.Element("mgr_time").Element("time").Value);
            Assert.NotNull(first.Element("data_rec").Element("data_rec").Attribute("active"));
        }

        // The settings window has a tab per group; each of the 18 settings, changed in its control,
        // applies on Apply and is saved to settings.cfg; the next start loads and applies them, and the cursor
        // setting is applied again when the game window gets the focus back.
        [Fact]
        public void SettingsWindowAppliesEverySettingSavesItAndLoadsItAtStart()
        {
            string userData = Shell.World();
            Shell.OpenGameMenu();
            Game.Do("click " + Shell.GameMenu + "SettingsBtn");
            string video = Shell.SettingsTab("video"), audio = Shell.SettingsTab("audio"), game = Shell.SettingsTab("game");
            string controls = Shell.SettingsTab("controls"), keys = Shell.SettingsTab("keys");
            Game.Do("click " + Shell.Settings + "TabButtons/TabButton_tab_settings_video");
            // Dropdown index 2 gives the resolution "1280 x 720 @ 60Hz" (checked below).
            Game.Do("choose " + video + "SectionItemDropdown(Clone)[0]/Dropdown 2");
            // Clicks flip toggles. The file's True for fullscreen and False for vsync follow from
            // their earlier states.
            Game.Do("click " + video + "UISectionItemToggle(Clone)[0]");
            Game.Do("click " + video + "UISectionItemToggle(Clone)[1]");
            Game.Do("choose " + video + "SectionItemDropdown(Clone)[1]/Dropdown 0");
            Game.Do("choose " + video + "SectionItemDropdown(Clone)[2]/Dropdown 2");
            Game.Do("slide " + video + "UISectionItemSlider(Clone)/Slider 0.5");
            Game.Do("click " + Shell.Settings + "TabButtons/TabButton_tab_settings_audio");
            // "0." + (i + 1) gives 0.1 to 0.4, landing on master, UI, sfx and music in that order.
            for (int i = 0; i < 4; i++) Game.Do("slide " + audio + "UISectionItemSlider(Clone)[" + i + "]/Slider 0." + (i + 1));
            Game.Do("click " + Shell.Settings + "TabButtons/TabButton_tab_settings_game");
            // The language dropdown is disabled in the world; it can only be changed from the main
            // menu.
            Assert.EndsWith("[disabled]", Game.Line(game + "SectionItemDropdown(Clone)[0]/Dropdown"));
            // Dropdown indexes: [1] 3 stores autosave "30", [2] 2 temperature "k", [3] 0 measure
            // "i".
            Game.Do("choose " + game + "SectionItemDropdown(Clone)[1]/Dropdown 3");
            Game.Do("choose " + game + "SectionItemDropdown(Clone)[2]/Dropdown 2");
            Game.Do("choose " + game + "SectionItemDropdown(Clone)[3]/Dropdown 0");
            Game.Do("click " + Shell.Settings + "TabButtons/TabButton_tab_settings_controls");
            Game.Do("slide " + controls + "UISectionItemSlider(Clone)[0]/Slider 15");
            Game.Do("slide " + controls + "UISectionItemSlider(Clone)[1]/Slider 700");
            // Four flips give three True and object tracking False, so tracking was on before.
            for (int i = 0; i < 4; i++) Game.Do("click " + controls + "UISectionItemToggle(Clone)[" + i + "]");
            Game.Do("click " + Shell.Settings + "TabButtons/TabButton_tab_settings_keys");
            Game.Do("click " + keys + "UISectionItemKeyRemap(Clone)[5]/KeyButton");
            Game.Do("key P");
            Assert.EndsWith("button \"P\"", Game.Line(keys + "UISectionItemKeyRemap(Clone)[5]/KeyButton"));
            // The file and the checks below show the values only after Apply.
            Game.Do("click " + Shell.Settings + "ApplyBtn");

            var file = Shell.SettingsFile(userData);
            Assert.Equal("1280 x 720 @ 60Hz", file["gs_resolution"]);
            // UI scale 2 gives the 1420 x 799 reference resolution checked below.
            Assert.Equal(new[] { "True", "False", "0", "2", "0.5" }, new[] { file["gs_fullscreen"], file["gs_vsync"], file["gs_gfxquality"], file["gs_uiscale"], file["gs_brightness"] });
            Assert.Equal(new[] { "0.1", "0.2", "0.3", "0.4" }, new[] { file["gs_volume_master"], file["gs_volume_ui"], file["gs_volume_sfx"], file["gs_volume_music"] });
            Assert.Equal(new[] { "lng_en", "30", "k", "i" }, new[] { file["gs_language"], file["gs_autosavetime"], file["gs_temperatureunits"], file["gs_measureunits"] });
            Assert.Equal(new[] { "15", "700", "True", "True", "True", "False" }, new[] { file["gs_cameramovespeed"], file["gs_mousesensitivity"], file["gs_invertcamrot"], file["gs_edgescroll"], file["gs_confinecursor"], file["gs_objecttracking"] });
            // Keys are stored as the KeyCode's integer value.
            Assert.Equal(((int)UnityEngine.KeyCode.P).ToString(), file["gs_key_speedpause"]);

            Assert.Equal(new[] { 1280, 720 }, new[] { UnityEngine.Screen.width, UnityEngine.Screen.height });
            Assert.True(UnityEngine.Screen.fullScreen);
            Assert.Equal(0, UnityEngine.QualitySettings.vSyncCount);
            // A Type target reads the static member.
            Assert.Equal(0, Shell.Field<int>(typeof(UnityEngine.QualitySettings), "Level"));
            Assert.Equal(new UnityEngine.Vector2(1420, 799), MF.Core.GM.UIMgr.MainCanvas.GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution);
            CameraController camera = MF.Core.GM.CameraMgr.FacilityCamController;
            Assert.Equal(0.5f, Shell.Field<float>(camera, "_brightness"));
            Assert.Equal(ECameraPostProcessLevel.Low, Shell.Field<ECameraPostProcessLevel>(camera, "_postProcessLevel"));
            // Music plays at music volume times master: 0.4 × 0.1 = 0.04.
            Assert.Equal(0.4f * 0.1f, UnityEngine.Object.FindObjectOfType<AmbientMusicController>().GetComponent<UnityEngine.AudioSource>().volume, 3);
            // UI and sfx volumes are kept as set, without master applied.
            Assert.Equal(new[] { 0.2f, 0.3f }, new[] { Shell.Field<float>(MF.Core.GM.AudioMgr, "_uiVolume"), Shell.Field<float>(MF.Core.GM.AudioMgr, "_sfxVolume") });
            Assert.Equal(30, Shell.Field<int>(MF.Core.GM.SaveGameMgr, "_autoSaveMinutes"));
            Assert.Equal("K", MF.Core.GM.GameMgr.TempUnitPostfix);
            Assert.Equal(Enums.EMeasureUnit.Imperial, MF.Core.GM.GameMgr.MeasureUnitType);
            Assert.Equal(new[] { 15f, 700f }, new[] { camera.CameraMoveSpeed, camera.MouseRotationSpeed });
            // Turning object tracking off applies to both the facility and the planet map cameras.
            Assert.True(camera.InvertCameraRotation && camera.EdgeScrollEnabled && !camera.UseTrackObject && !MF.Core.GM.PlanetMapCamera.UseTrackObject);
            Assert.Equal(UnityEngine.CursorLockMode.Confined, UnityEngine.Cursor.lockState);
            Game.Do("click " + Shell.Settings + "CloseBtn");
            Game.Do("click " + Shell.GameMenu + "ResumeGameBtn");
            // Normal first, so the remapped P can be seen to pause.
            Game.Do("click " + Shell.Hud + "TopBar/GameSpeed/SpeedNormal");
            Game.Do("key P");
            Assert.Equal(EGameSpeedMode.Paused, MF.Core.GM.TimeMgr.GameSpeedMode);

            // Booting the same folder again makes the start read settings.cfg, and the values
            // apply before any window opens.
            Shell.Boot(userData);
            Assert.Equal(new[] { 1280, 720 }, new[] { UnityEngine.Screen.width, UnityEngine.Screen.height });
            Assert.Equal("K", MF.Core.GM.GameMgr.TempUnitPostfix);
            Game.Do("click " + Game.MainMenu + "SettingsBtn");
            Assert.Contains("dropdown \"1280 x 720 @ 60Hz\"", Game.Line(video + "SectionItemDropdown(Clone)[0]/Dropdown"));
            Game.Do("click " + Shell.Settings + "TabButtons/TabButton_tab_settings_game");
            Assert.Contains("dropdown \"Kelvin\"", Game.Line(game + "SectionItemDropdown(Clone)[2]/Dropdown"));
            // The lock is cleared by hand, so Confined after the focus returns can only come from
            // the setting.
            UnityEngine.Cursor.lockState = UnityEngine.CursorLockMode.None;
            Engine.OnApplicationFocus(false);
            Engine.OnApplicationFocus(true);
            Assert.Equal(UnityEngine.CursorLockMode.Confined, UnityEngine.Cursor.lockState);
        }

        // The mods in the user-data folder's UserMods load after Core when mods.cfg enables them, in the
        // order of its lines (a later mod's data wins); a disabled mod's data is not loaded.
        [Fact]
        public void UserModsLoadAsModsCfgEnablesAndOrdersThem()
        {
            string userData = Path.Combine(Path.GetTempPath(), "mf-tests-" + System.Guid.NewGuid().ToString("N"));
            foreach (string id in new[] { "ModA", "ModB", "ModC" })
                Shell.WriteMod(userData, id, "Mod " + id, Shell.Strings("lng_en", "mainmenu.welcome.title", "Welcome from " + id));
            // ModA is listed after ModB, so it loads later and its title wins. ModC is still
            // listed but not loaded.
            File.WriteAllText(Path.Combine(userData, "mods.cfg"), "ModB=True\nModA=True\nModC=False\n");
            Shell.Boot(userData);
            Assert.EndsWith("\"Welcome from ModA\"", Game.Line(Game.MainMenu + "WelcomeHeaderText"));
            // UserMods holds every listed mod in mods.cfg order, the disabled one too.
            Assert.Equal(new[] { "ModB", "ModA", "ModC" }, MF.Core.GM.ModMgr.UserMods.Select(m => m.ID));

            // Swapping the lines makes ModB load last and win.
            File.WriteAllText(Path.Combine(userData, "mods.cfg"), "ModA=True\nModB=True\nModC=False\n");
            Shell.Boot(userData);
            Assert.EndsWith("\"Welcome from ModB\"", Game.Line(Game.MainMenu + "WelcomeHeaderText"));
        }

        // The mod manager lists the user mods (mods.cfg order), shows a mod's details, enables it, reorders
        // them by a drag of a row, and on closing saves mods.cfg, reloads the mods and returns to the main menu, which
        // shows the mods' data.
        [Fact]
        public void ModManagerListsShowsEnablesAndReloadsOnClose()
        {
            string userData = Path.Combine(Path.GetTempPath(), "mf-tests-" + System.Guid.NewGuid().ToString("N"));
            Shell.WriteMod(userData, "ModA", "Mod A", Shell.Strings("lng_en", "mainmenu.welcome.title", "Welcome from A"));
            Shell.WriteMod(userData, "ModB", "Mod B", Shell.Strings("lng_en", "mainmenu.welcome.title", "Welcome from B"));
            File.WriteAllText(Path.Combine(userData, "mods.cfg"), "ModB=False\nModA=False\n");
            Shell.Boot(userData);
            // With both mods off the core title shows.
            Assert.EndsWith("\"Welcome\"", Game.Line(Game.MainMenu + "WelcomeHeaderText"));

            Game.Do("click " + Game.MainMenu + "ModsBtn");
            Assert.EndsWith("\"Mod B\"", Game.Line(Shell.ModList + "[0]/UISectionItemModListItem(Clone)/ModName"));
            Assert.EndsWith("\"Mod A\"", Game.Line(Shell.ModList + "[1]/UISectionItemModListItem(Clone)/ModName"));
            // Row [1] is Mod A, because the list follows mods.cfg.
            Game.Do("click " + Shell.ModList + "[1]/UISectionItemModListItem(Clone)/SelectButton");
            // The four texts come from the ModInfo.xml written by WriteMod.
            Assert.Equal(new[] { "\"Mod A\"", "\"Author: Author of Mod A\"", "\"Version: 2.5\"", "\"What Mod A does.\"" },
                Enumerable.Range(0, 4).Select(i => Game.Line(Shell.ModInfo + "SectionItemText(Clone)[" + i + "]").Split(": text ")[1]));
            Game.Do("click " + Shell.ModList + "[1]/UISectionItemModListItem(Clone)/EnabledToggle");
            Game.Do("click " + Shell.ModWin + "CloseButton");

            Assert.Null(Game.Line(Shell.ModWin));
            Assert.EndsWith("\"Welcome from A\"", Game.Line(Game.MainMenu + "WelcomeHeaderText"));
            // Closing writes mods.cfg in list order with each enabled state.
            Assert.Equal(new[] { "ModB=False", "ModA=True" }, File.ReadAllLines(Path.Combine(userData, "mods.cfg")));

            // Mod B enabled too, then Mod A dragged above it (dropped within its own row, it stays): the later mod's
            // strings win.
            Game.Do("click " + Game.MainMenu + "ModsBtn");
            Game.Do("click " + Shell.ModList + "[0]/UISectionItemModListItem(Clone)/EnabledToggle");
            // Dropped inside its own row, the dragged row keeps its place.
            DragRow(1, 1, 0.2f);
            Assert.EndsWith("\"Mod B\"", Game.Line(Shell.ModList + "[0]/UISectionItemModListItem(Clone)/ModName"));
            // Dropped a quarter of the way up row 0, row 1 moves above it.
            DragRow(1, 0, 0.25f);
            Assert.EndsWith("\"Mod A\"", Game.Line(Shell.ModList + "[0]/UISectionItemModListItem(Clone)/ModName"));
            Assert.EndsWith("\"Mod B\"", Game.Line(Shell.ModList + "[1]/UISectionItemModListItem(Clone)/ModName"));
            Game.Do("click " + Shell.ModWin + "CloseButton");
            Assert.Equal(new[] { "ModA=True", "ModB=True" }, File.ReadAllLines(Path.Combine(userData, "mods.cfg")));
            Assert.EndsWith("\"Welcome from B\"", Game.Line(Game.MainMenu + "WelcomeHeaderText"));

            // The next start loads them in that order; disabling Mod B leaves Mod A's strings.
            Shell.Boot(userData);
            Assert.EndsWith("\"Welcome from B\"", Game.Line(Game.MainMenu + "WelcomeHeaderText"));
            Game.Do("click " + Game.MainMenu + "ModsBtn");
            Assert.EndsWith("\"Mod A\"", Game.Line(Shell.ModList + "[0]/UISectionItemModListItem(Clone)/ModName"));
            // After the reorder, row [1] is Mod B.
            Game.Do("click " + Shell.ModList + "[1]/UISectionItemModListItem(Clone)/EnabledToggle");
            Game.Do("click " + Shell.ModWin + "CloseButton");
            Assert.EndsWith("\"Welcome from A\"", Game.Line(Game.MainMenu + "WelcomeHeaderText"));
        }

        // A drag of a mod list row by its middle to a point of another row (at a fraction of its height from the bottom).
        private static void DragRow(int row, int toRow, float up)
        {
            // The commands run back to back: move, press, move and release, with no frames added
            // between them.
            foreach (string command in new[] { "mouse " + RowPoint(row, 0.5f), "mousedown 0", "mouse " + RowPoint(toRow, up), "mouseup 0" })
                Game.Do(command);
        }

        private static string RowPoint(int row, float up)
        {
            UnityEngine.Vector3[] corners = new UnityEngine.Vector3[4];
            ((UnityEngine.RectTransform)UIScreen.Find(Shell.ModList + "[" + row + "]").transform).GetWorldCorners(corners);
            // InvariantCulture keeps "." as the decimal mark in the command whatever the locale.
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", (corners[0].x + corners[2].x) / 2f, UnityEngine.Mathf.Lerp(corners[0].y, corners[2].y, up));
        }

        // Steam is not running, so the game behaves as for a player without Steam: no Workshop mods, no
        // Workshop button, no upload or update button for a mod (uploading needs a Steam client).
        [Fact]
        public void WithoutSteamTheModManagerOffersNoWorkshop()
        {
            string userData = Path.Combine(Path.GetTempPath(), "mf-tests-" + System.Guid.NewGuid().ToString("N"));
            Shell.WriteMod(userData, "ModA", "Mod A", "");
            Shell.Boot(userData);
            Assert.False(MF.Core.GM.SteamMgr.SteamEnabled);
            Game.Do("click " + Game.MainMenu + "ModsBtn");
            Game.Do("click " + Shell.ModList + "/UISectionItemModListItem(Clone)/SelectButton");
            // The details are shown, so the checks below are not passing on an empty panel.
            Assert.NotNull(Game.Line(Shell.ModInfo + "SectionItemText(Clone)[3]"));
            // No line may name Workshop or Steam, and the info panel may hold no HGroup row.
            Assert.DoesNotContain(Game.Screen(), l => l.Contains("Workshop") || l.Contains("Steam") || l.StartsWith(Shell.ModInfo + "UISectionItemHGroup(Clone)/"));
        }

        // Starting a game shows the load screen, its progress bar filling while the world is built; it
        // goes away when the world is ready.
        [Fact]
        public void LoadScreenShowsProgressUntilTheWorldIsBuilt()
        {
            Shell.Boot();
            Game.Do("click " + Game.MainMenu + "NewGameBtn");
            // No seed is typed, so the default seed is used.
            Game.Do("click " + Game.NewGame + "StartGameButton");
            string bar = Shell.Win + "ui_loadscreen(Clone)/LoadProgress";
            Assert.EndsWith("\"Loading...\"", Game.Line(Shell.Win + "ui_loadscreen(Clone)/LoadText"));
            var progress = new System.Collections.Generic.List<float>();
            for (int i = 0; i < 3000 && Game.Line(bar) != null; i++)
            {
                // The third space-separated field of the bar's line is its value.
                progress.Add(float.Parse(Game.Line(bar).Split(' ')[2], System.Globalization.CultureInfo.InvariantCulture));
                GameHost.Frames(1);
            }
            Assert.Null(Game.Line(bar));
            Assert.Equal(GameMode.GameWorld, MF.Core.GM.GameMgr.Mode);
            // More than 10 samples rising from under 0.2 to over 0.9 mean the bar filled while
            // frames ran, rather than jumping.
            Assert.True(progress.Count > 10 && progress.First() < 0.2f && progress.Max() > 0.9f);
            Assert.True(progress.Distinct().Count() > 5);
        }

        // A new game opens with the intro text; Next fades it out and plays the intro story (cs_intro_01),
        // whose choices lead through its nodes to the end, after which the game runs.
        [Fact]
        public void IntroTextLeadsIntoTheIntroStory()
        {
            Shell.World();
            string intro = Shell.Win + "ui_gameintrotext(Clone)/";
            Assert.EndsWith("\"Mercury.\"", Game.Line(intro + "TextBlock1/Text"));
            // The Continue button appears only after a wait of up to 600 frames.
            for (int i = 0; i < 600 && Game.Line(intro + "ContinueButton") == null; i++) GameHost.Frames(1);
            Game.Do("click " + intro + "ContinueButton");
            // 60 frames let the intro fade out.
            Game.Do("frames 60");
            Assert.Null(Game.Line(intro));

            string story = Shell.Win + "ui_storyplayer2(Clone)/";
            string choice = story + "BottomSection/SectionContent/UISection(Clone)/Container/UISectionItemStoryChoiceBtn(Clone)";
            Assert.EndsWith("\"Waking Up\"", Game.Line(story + "Header"));
            var lines = new System.Collections.Generic.List<string>();
            // At most 20 nodes are played. The loop ends when no choice button is left.
            for (int i = 0; i < 20 && Game.Line(choice) != null; i++)
            {
                lines.Add(Game.Line(story + "TopSection/SectionContent/UISection(Clone)/Container/SectionItemText(Clone)").Split(": text ")[1]);
                lines.Add(Game.Line(choice + "/ChoiceText").Split(": text ")[1]);
                // The story keeps the game paused at every node.
                Assert.Equal(EGameSpeedMode.Paused, MF.Core.GM.TimeMgr.GameSpeedMode);
                Game.Do("click " + choice);
                Game.Do("frames 2");
            }
            Assert.Null(Game.Line(story));
            Assert.Contains("\"Look around\"", lines);
            Assert.Contains("\"What now?\"", lines);
            Assert.Equal("\"Begin\"", lines.Last());
            Assert.Equal(EGameSpeedMode.Normal, MF.Core.GM.TimeMgr.GameSpeedMode);
        }

        // Hover icons over entities show their own icons (and finished structures no "no walk path" one);
        // a tooltip shows while the pointer is on an item; a tip pops up the first time its window opens; a
        // colonist's new effect pops an icon over it; an OK/Cancel dialog is modal and Cancel closes it.
        [Fact]
        public void HoverIconsTooltipsTipsPopIconsAndDialogsShow()
        {
            Shell.World();
            // At the start, no entity shows a missing or no-path icon.
            Assert.DoesNotContain(Game.Screen(), l => l.StartsWith("Canvas/EntityHoverIconsContainer/") && (l.EndsWith("IconMissing") || l.EndsWith("IconNoPath")));

            string task = Shell.Hud + "TutorialTasks/TaskItemTemplate(Clone)[0]";
            string tooltip = "Canvas/TooltipContainer/UITooltipWordwrapTextWide(Clone)/Text";
            Game.Do("click " + task);
            // The click leaves the pointer on the task, and 30 frames let the tooltip show. Moving
            // to 5, 5 takes it away.
            Game.Do("frames 30");
            Assert.StartsWith(tooltip + ": text \"Open the supply canister", Game.Line(tooltip));
            Game.Do("mouse 5 5");
            Assert.Null(Game.Line(tooltip));

            string tip = Shell.Win + "ui_tipwindow(Clone)/";
            Assert.Null(Game.Line(tip));
            Game.Do("click " + Shell.Hud + "LeftButtons/ColonistsButton");
            Game.Do("frames 30");
            Assert.EndsWith("\"Colonists\"", Game.Line(tip + "HeaderLabel"));
            Game.Do("click " + tip + "CloseBtn");
            Assert.Null(Game.Line(tip));
            // Two more clicks open and close the window again, with no tip the second time.
            Game.Do("click " + Shell.Hud + "LeftButtons/ColonistsButton");
            Game.Do("frames 30");
            Game.Do("click " + Shell.Hud + "LeftButtons/ColonistsButton");
            Game.Do("frames 30");
            Assert.Null(Game.Line(tip));

            Cell cell = MF.Core.GM.WorldMgr.GetFacility().CellsFlat.First(c => c.IsWalkable());
            GDColonist colonist = MF.Core.GM.ColonistMgr.SpawnColonist(cell, EColonistSpawnSource.WorldGen);
            colonist.AddAttributeEffect("ae_relaxed_satdown");
            Assert.Contains(Game.Screen(), l => l.StartsWith("Canvas/UIColonistPopIcon(Clone)") && l.EndsWith("/Icon: image IconAttrPositive"));
            // Time must run for the pop icon to go, so the speed is set to Normal.
            Game.Do("click " + Shell.Hud + "TopBar/GameSpeed/SpeedNormal");
            Game.Do("frames 60");
            Assert.Null(Game.Line("Canvas/UIColonistPopIcon(Clone)"));

            Shell.OpenGameMenu();
            Game.Do("click " + Shell.GameMenu + "QuitGameBtn");
            Assert.NotNull(Game.Line(Shell.OkCancel + "InfoText"));
            Game.Do("click " + Shell.OkCancel + "CancelBtn");
            // Cancel also removes the modal background.
            Assert.Null(Game.Line(Shell.Win + "ModalBackground(Clone)"));
            Assert.NotNull(Game.Line(Shell.GameMenu + "ResumeGameBtn"));
        }

        // The menus' Feedback buttons open the studio's contact page in the browser; the in-game mail form
        // (UIWinFeedbackForm, SMTP to smtp.gmail.com) has no window id and no view, so nothing sends mail.
        [Fact]
        public void FeedbackOpensTheContactPageAndNoMailForm()
        {
            Shell.Boot();
            // Exactly one line is printed: the page opened, nothing else.
            Assert.Equal(new[] { "OpenURL http://www.game-site.example/contact/" }, Shell.Printed("click " + Game.MainMenu + "FeedbackBtn"));
            Assert.Null(UnityEngine.Object.FindObjectOfType<UIWinFeedbackForm>());
            // Passing true includes inactive children, so no window prefab carries the form even
            // hidden.
            Assert.Empty(UnityEngine.Resources.LoadAll<UnityEngine.GameObject>("UI/Win").Where(w => w.GetComponentInChildren<UIWinFeedbackForm>(true) != null));
        }

        // A language added by a mod is offered in the settings (main menu only); choosing it translates
        // the menus at once, keys it lacks fall back to English, keys no language has show as the key; the choice
        // is kept for the next start.
        [Fact]
        public void ChosenLanguageTranslatesTheMenusWithFallbacks()
        {
            string userData = Path.Combine(Path.GetTempPath(), "mf-tests-" + System.Guid.NewGuid().ToString("N"));
            // The extra setting has no strings, so its label shows as the key
            // "GDGS_EdgeScroll.gs_mod_setting.name".
            Shell.WriteMod(userData, "German", "Deutsch", Shell.Strings("lng_de", "mainmenu.newgame", "Neues Spiel", "mainmenu.quit", "Beenden")
                + "<GDInfo class=\"GDGS_EdgeScroll\" name=\"gs_mod_setting\"><comp class=\"CProperties\"><group_id>game</group_id><default_value>false</default_value></comp></GDInfo>");
            File.WriteAllText(Path.Combine(userData, "mods.cfg"), "German=True\n");
            Shell.Boot(userData);
            string game = Shell.SettingsTab("game");
            Game.Do("click " + Game.MainMenu + "SettingsBtn");
            Game.Do("click " + Shell.Settings + "TabButtons/TabButton_tab_settings_game");
            // The mod language shows under its display name, which Strings sets to "lng_de".
            Assert.EndsWith("dropdown \"English\" of [English|lng_de]", Game.Line(game + "SectionItemDropdown(Clone)[0]/Dropdown"));
            Assert.EndsWith("toggle \"GDGS_EdgeScroll.gs_mod_setting.name\" off", Game.Line(game + "UISectionItemToggle(Clone)"));
            Game.Do("choose " + game + "SectionItemDropdown(Clone)[0]/Dropdown 1");
            Game.Do("click " + Shell.Settings + "ApplyBtn");
            Game.Do("click " + Shell.Settings + "CloseBtn");
            Assert.EndsWith("\"Neues Spiel\"", Game.Line(Game.MainMenu + "NewGameBtn"));
            Assert.EndsWith("\"Beenden\"", Game.Line(Game.MainMenu + "QuitBtn"));
            // "Load Game" is missing from the German strings and falls back to English.
            Assert.EndsWith("\"Load Game\"", Game.Line(Game.MainMenu + "LoadGameBtn"));

            Shell.Boot(userData);
            Assert.EndsWith("\"Neues Spiel\"", Game.Line(Game.MainMenu + "NewGameBtn"));
        }

        // The planet map's tile info gives temperature and height in the units chosen in the settings
        // (°C and metres by default; °F or K, feet).
        [Fact]
        public void PlanetTileInfoUsesTheChosenUnits()
        {
            Shell.World();
            foreach (string discovery in new[] { "disc_surfacemap", "disc_weatherdata", "disc_landersignal" })
                MF.Core.GM.DiscoveryMgr.SetItemFound(discovery);
            string info = Shell.Win + "ui_facilitymanagement(Clone)/Mask/Sections/PlanetMap/HoverInfo/SectionContent/UISectionV2(Clone)/Container/UISectionItemHGroup(Clone)/SectionItemIconText(Clone)";
            PlanetMapTile tile = null;
            // Opens the planet map, hovers a tile, then closes the map with Escape. Returns the
            // texts of info items [0] (temperature) and [2] (height).
            System.Func<string[]> hover = () =>
            {
                Game.Do("click " + Shell.Hud + "LeftButtons/PlanetMapButton");
                Game.Do("frames 100");
                // the planet camera looks at the facility; the pointer goes round it to an explored tile with its info
                // (coming from another tile, as the info is built when the tile under the pointer changes)
                Game.Do(string.Format("mouse {0} {1}", UnityEngine.Screen.width / 2 + 300, UnityEngine.Screen.height / 2 + 300));
                Game.Do("frames 2");
                for (int i = 0; i < 60 && (tile == null || Game.Line(info + "[0]/Text") == null); i++)
                {
                    // An 8 × 8 grid of 30 px steps around the centre, with offsets from -120 to
                    // +90.
                    Game.Do(string.Format("mouse {0} {1}", UnityEngine.Screen.width / 2 + 30 * (i % 8 - 4), UnityEngine.Screen.height / 2 + 30 * (i / 8 - 4)));
                    Game.Do("frames 2");
                    tile = MF.Core.GM.PlanetMapUI.TileUnderMouse;
                }
                string[] texts = { Game.Line(info + "[0]/Text"), Game.Line(info + "[2]/Text") };
                Game.Do("key Escape");
                return texts;
            };
            string[] metric = hover();
            PlanetMap map = MF.Core.GM.PlanetMap;
            // The tile's 0 to 1 temperature is spread between the map's minimum and maximum °F.
            float fahrenheit = UnityEngine.Mathf.Lerp(map.Settings.minFahrenheit, map.Settings.maxFahrenheit, tile.Temperature);
            // Above water level, height maps linearly to 0 to 20000 ft; water level 0.5 and height
            // 0.75 give 10000 ft. Below it, depth grows to the fresh or ocean maximum as height
            // falls to 0.
            float feet = tile.Height >= map.Settings.waterLevel
                ? UnityEngine.Mathf.Lerp(0, 20000f, (tile.Height - map.Settings.waterLevel) / (1f - map.Settings.waterLevel))
                : -UnityEngine.Mathf.Lerp(0, tile.BiomeType == EBiomeSectorType.FreshWater ? map.Settings.maxFreshWaterDepthFt : map.Settings.maxOceanWaterDepthFt, 1 - tile.Height / map.Settings.waterLevel);
            // The sign is added by hand because the absolute value is formatted.
            string height = feet < 0 ? "-{0:N0}{1}" : "{0:N0}{1}";
            // (F - 32) × 5 / 9 gives °C; "0" rounds to a whole degree.
            Assert.EndsWith(string.Format("\"{0:0}°C\"", (fahrenheit - 32f) * 5f / 9f), metric[0]);
            Assert.EndsWith("\"" + string.Format(height, System.Math.Abs(feet) * 0.3048f, " m") + "\"", metric[1]);

            Shell.OpenGameMenu();
            Game.Do("click " + Shell.GameMenu + "SettingsBtn");
            Game.Do("click " + Shell.Settings + "TabButtons/TabButton_tab_settings_game");
            // Index 2 is Kelvin and index 0 imperial, as in the settings test.
            Game.Do("choose " + Shell.SettingsTab("game") + "SectionItemDropdown(Clone)[2]/Dropdown 2");
            Game.Do("choose " + Shell.SettingsTab("game") + "SectionItemDropdown(Clone)[3]/Dropdown 0");
            Game.Do("click " + Shell.Settings + "ApplyBtn");
            Game.Do("click " + Shell.Settings + "CloseBtn");
            Game.Do("click " + Shell.GameMenu + "ResumeGameBtn");
            PlanetMapTile first = tile;
            tile = null;
            string[] imperial = hover();
            // The same tile must be hovered, so the expected values above still hold.
            Assert.Same(first, tile);
            // K = °C + 273.15.
            Assert.EndsWith(string.Format("\"{0:0}K\"", (fahrenheit - 32f) * 5f / 9f + 273.15f), imperial[0]);
            Assert.EndsWith("\"" + string.Format(height, System.Math.Abs(feet), " ft") + "\"", imperial[1]);
        }

        // A save that cannot be read: loading it (here through Continue) shows the error dialog, whose OK returns
        // to a working main menu.
        [Fact]
        public void ABrokenSaveShowsTheErrorAndReturnsToTheMainMenu()
        {
            string userData = Path.Combine(Path.GetTempPath(), "mf-tests-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(userData, "Saves"));
            // The XML is cut off, so loading it fails.
            File.WriteAllText(Shell.SavePath(userData, "broken"), "<SaveGame name=\"broken\"><world_mgr");
            Shell.Boot(userData);
            Game.Do("click " + Game.MainMenu + "ContinueBtn");
            Game.Do("click " + Shell.OkCancel + "OkBtn");
            for (int i = 0; i < 300 && Game.Line(Shell.OkCancel + "InfoText") == null; i++) GameHost.Frames(1);
            Game.Do("frames 2");
            // Translate keeps the expected text in step with the game's strings.
            Assert.EndsWith("\"" + "loadgame.error.win.label".Translate() + "\"", Game.Line(Shell.OkCancel + "InfoText"));
            Game.Do("click " + Shell.OkCancel + "OkBtn");
            Shell.RunUntilMainMenu();
            // A failed load keeps the save, so Continue is still offered.
            Assert.NotNull(Game.Line(Game.MainMenu + "ContinueBtn"));
            Assert.Null(Game.Line(Shell.Hud));
        }

        // The HUD's speed toggles and the hot-keys (Space pauses and resumes, 1/2/3 normal/fast/hyper) set how
        // fast game time runs; the pause border frames the screen while paused; the minimap's clock and day/night icon
        // follow the time of day (night until sunrise).
        [Fact]
        public void GameSpeedTogglesAndKeysRunTimeWithPauseBorderAndClock()
        {
            Game.NewWorld();
            Game.CloseIntro();
            TimeManager time = MF.Core.GM.TimeMgr;
            const string border = Shell.Hud + "PauseBorder";
            Game.Do("click " + Shell.Hud + "TopBar/GameSpeed/SpeedPause");
            // Skips the path and ": " to leave the element's description.
            Assert.Equal("image PauseBorder", Game.Line(border).Substring(border.Length + 2));
            float before = time.TotalTimeSeconds;
            Game.Do("frames 60");
            Assert.Equal(before, time.TotalTimeSeconds);
            foreach (var (key, rate) in new[] { ("Alpha1", 1f), ("Alpha2", 2f), ("Alpha3", 4f) })
            {
                Game.Do("key " + key);
                before = time.TotalTimeSeconds;
                Game.Do("frames 60");
                // 60 frames add 1, 2 and 4 game seconds at normal, fast and hyper speed.
                Assert.Equal(rate, time.TotalTimeSeconds - before, 2);
            }
            Assert.Null(Game.Line(border));
            Game.Do("key Space");
            Assert.Equal(EGameSpeedMode.Paused, time.GameSpeedMode);
            Assert.EndsWith("toggle on", Game.Line(Shell.Hud + "TopBar/GameSpeed/SpeedPause"));
            Assert.NotNull(Game.Line(border));
            Game.Do("key Space");
            // Space resumes at the last speed chosen (Alpha3, hyper).
            Assert.EndsWith("toggle on", Game.Line(Shell.Hud + "TopBar/GameSpeed/SpeedHyper"));
            Assert.Null(Game.Line(border));

            Assert.EndsWith("image IconMoon", Game.Line(Shell.Hud + "Minimap/TimeOfDayIcon"));
            // The icon is checked every 60 frames. The time-of-day assertion below needs the
            // switch within 0.01 of a day after SunRiseStart.
            for (int i = 0; i < 60 && Game.Line(Shell.Hud + "Minimap/TimeOfDayIcon").EndsWith("IconMoon"); i++)
                Game.Do("frames 60");
            Assert.EndsWith("image IconSun", Game.Line(Shell.Hud + "Minimap/TimeOfDayIcon"));
            Assert.InRange(time.CurrentTimeOfDayPercent, TimeManager.SunRiseStart, TimeManager.SunRiseStart + 0.01f);
            Assert.EndsWith("text \"Day 1\"", Game.Line(Shell.Hud + "Minimap/DayText"));
            Assert.Matches("text \"5:3\\d\"$", Game.Line(Shell.Hud + "Minimap/TimeText"));
        }

        // The facility camera moves (W), turns (E) and zooms out (mouse wheel); F6-F9 switch to the power, water,
        // decor and room overlays (their camera or layer shown, the HUD's overlay toggle on), the same key or F5 back to
        // the facility view; with object tracking on (the default), the camera follows the colonist selected; Home centres
        // it on the facility's elevator once one is built, and the planet map's camera on the facility's tile.
        [Fact]
        public void CameraMovesSwitchesOverlaysByKeyAndFollowsTheSelectedColonist()
        {
            Game.NewWorld();
            Game.CloseIntro();
            CameraManager cameras = MF.Core.GM.CameraMgr;
            CameraController camera = cameras.FacilityCamController;
            UnityEngine.Vector3 view = camera.ViewPosition;
            float zoom = camera.ZoomPercent;
            for (int i = 0; i < 20; i++) Game.Do("key W");
            for (int i = 0; i < 30; i++) Game.Do("key E");
            Engine.SetScroll(new UnityEngine.Vector2(0f, -2f));
            Game.Do("frames 1");
            // W moves the view along z only; x must not change at all.
            Assert.True(camera.ViewPosition.z > view.z + 3f && camera.ViewPosition.x == view.x);
            Assert.Equal(45f, camera.transform.eulerAngles.y, 1);
            Assert.True(camera.ZoomPercent > zoom);

            // Bit mask of the MoodVis layer in cullingMask.
            int moodVis = 1 << UnityEngine.LayerMask.NameToLayer("MoodVis");
            string toggles = Shell.Hud + "Minimap/OverlayToggles/Overlay";
            Game.Do("key F6");
            Assert.True(camera.PowerCamera.gameObject.activeSelf && !camera.WaterCamera.gameObject.activeSelf);
            Assert.EndsWith("toggle on", Game.Line(toggles + "Power"));
            Game.Do("key F6");
            Assert.Equal(CameraManager.CameraMode.Facility, cameras.Mode);
            Assert.False(camera.PowerCamera.gameObject.activeSelf);
            Game.Do("key F7");
            Assert.True(camera.WaterCamera.gameObject.activeSelf);
            Assert.EndsWith("toggle on", Game.Line(toggles + "Water"));
            Game.Do("key F8");
            // F8 switches from water directly to decor, which shows the MoodVis layer on the main
            // camera.
            Assert.True(!camera.WaterCamera.gameObject.activeSelf && (camera.MainCamera.cullingMask & moodVis) != 0);
            Assert.EndsWith("toggle on", Game.Line(toggles + "Decor"));
            Game.Do("key F9");
            Assert.Equal(CameraManager.CameraMode.RoomAreas, cameras.Mode);
            Assert.True((camera.MainCamera.cullingMask & moodVis) == 0);
            Assert.EndsWith("toggle on", Game.Line(toggles + "RoomAreas"));
            Game.Do("key F5");
            Assert.Equal(CameraManager.CameraMode.Facility, cameras.Mode);
            Assert.DoesNotContain(Game.Screen(), l => l.StartsWith(toggles) && l.EndsWith("toggle on"));

            GDColonist colonist = ColonistHelpers.WakeColonist();
            ColonistHelpers.ClickEntity(colonist.ColonistEntity);
            UnityEngine.Vector3 clickedAt = colonist.ColonistEntity.Transform.Position;
            // Up to 2400 frames for the colonist to walk 2 units, so following, not just the
            // click, is shown.
            for (int i = 0; i < 240 && UnityEngine.Vector3.Distance(colonist.ColonistEntity.Transform.Position, clickedAt) < 2f; i++)
                Game.Do("frames 10");
            Assert.True(UnityEngine.Vector3.Distance(colonist.ColonistEntity.Transform.Position, clickedAt) >= 2f);
            Assert.Equal(colonist.ColonistEntity.Transform.Position.x, camera.ViewPosition.x, 2);
            Assert.Equal(colonist.ColonistEntity.Transform.Position.z, camera.ViewPosition.z, 2);

            Planet.DebugOptions("Auto Build");
            EStructure elevator = Planet.BuildElevator();
            // D moves the view away, so Home has something to undo.
            for (int i = 0; i < 30; i++) Game.Do("key D");
            Assert.True(UnityEngine.Vector3.Distance(camera.ViewPosition, elevator.Transform.Position) > 3f);
            Game.Do("key Home");
            Assert.Equal(elevator.Transform.Position.x, camera.ViewPosition.x, 2);
            Assert.Equal(elevator.Transform.Position.z, camera.ViewPosition.z, 2);

            Planet.OpenMap();
            Assert.Equal(CameraManager.CameraMode.PlanetMap, cameras.Mode);
            // Only one camera controller is enabled at a time.
            Assert.True(cameras.PlanetCamController.enabled && !camera.enabled);
            PlanetMapTile home = MF.Core.GM.WorldMgr.GetPlanetMap().FacilityTile;
            for (int i = 0; i < 30; i++) Game.Do("key W");
            Assert.True(UnityEngine.Vector3.Distance(cameras.PlanetCamController.ViewPosition, home.WorldCoords3) > 3f);
            Game.Do("key Home");
            Assert.Equal(home.WorldCoords3.x, cameras.PlanetCamController.ViewPosition.x, 2);
            Assert.Equal(home.WorldCoords3.z, cameras.PlanetCamController.ViewPosition.z, 2);
        }

        // The HUD's hover info names the entity under the mouse; in deconstruct mode a drag marks every wall in
        // the dragged rectangle and a drag starting on a marked one unmarks it; a right-click leaves the mode, and
        // deselects and closes an entity window; Escape closes the newest window first (entity window, tip, management
        // screen), then opens the game menu.
        [Fact]
        public void HoverDragSelectRightClickAndTheEscapeStack()
        {
            Build.NewGame();
            Build.CloseIntro();
            System.Func<Cell, bool> debris = c => c != null && Build.Shown(c) && Build.Structures(c).Any(e => e.Name == "wall_debris");
            Cell a = Build.FindCell(c => debris(c) && debris(Build.At(c.GridPosition.x + 1, c.GridPosition.y))
                                         && debris(Build.At(c.GridPosition.x + 2, c.GridPosition.y + 1)));
            // b is two cells right of a and one up, so the drag spans a 3 × 2 rectangle.
            Cell b = Build.At(a.GridPosition.x + 2, a.GridPosition.y + 1);
            Build.MouseTo(a);
            Assert.EndsWith("text \"Wall Debris\"", Game.Line(Shell.Hud + "EntityHoverInfo/Header:"));
            Game.Do("click " + Shell.Hud + "BottomBar/DeconstructButton");
            Build.Drag(a, b);
            var inRect = MF.Core.GM.WorldMgr.GetFacility().CellsFlat.Where(c => c.GridPosition.x >= a.GridPosition.x && c.GridPosition.x <= b.GridPosition.x
                    && c.GridPosition.y >= a.GridPosition.y && c.GridPosition.y <= b.GridPosition.y && debris(c))
                .Select(c => Build.Structures(c).First(e => e.Name == "wall_debris")).ToList();
            var marked = MF.Core.GM.SelectionMgr.GetSelectedEntities(SelectionManager.EMultiSelectType.Deconstruction);
            Assert.Equal(3, inRect.Count);
            Assert.Equal(inRect.OrderBy(e => e.InstanceID), marked.OrderBy(e => e.InstanceID));
            // A drag that starts on a marked wall unmarks only that wall.
            Build.Drag(b, b);
            Assert.Equal(inRect.Where(e => e.PrimaryCell != b).OrderBy(e => e.InstanceID), marked.OrderBy(e => e.InstanceID));
            Game.Do("mousedown 1");
            Game.Do("mouseup 1");
            Assert.Null(Game.Line(Shell.Hud + "DeconstructFilter"));

            const string entityWin = Shell.Win + "ui_entitywindowV2(Clone)/";
            Cell machine = Build.FindCell(c => Build.Structures(c).Any(Build.Machine));
            Build.Click(machine);
            Assert.NotNull(Game.Line(entityWin));
            // Right-click on the selected entity; 30 frames let the window close.
            Build.Click(machine, 1);
            GameHost.Frames(30);
            Assert.Null(MF.Core.GM.SelectionMgr.SelectedEntity);
            Assert.Null(Game.Line(entityWin));

            Game.Do("click " + Shell.Hud + "LeftButtons/ResearchButton");
            GameHost.Frames(5);
            Build.Click(Build.FindCell(c => Build.Structures(c).Any(Build.Machine)));
            // Research opens the management screen, its first opening brings a tip, then the
            // entity window opens. Escape closes them newest first.
            string[] newestFirst = { entityWin, Shell.Win + "ui_tipwindow(Clone)/", Shell.Win + "ui_facilitymanagement(Clone)/" };
            Assert.All(newestFirst, w => Assert.NotNull(Game.Line(w)));
            for (int i = 0; i < newestFirst.Length; i++)
            {
                Game.Do("key Escape");
                GameHost.Frames(120);
                // After press i + 1, exactly i + 1 of the windows are closed.
                Assert.Equal(i + 1, newestFirst.Count(w => Game.Line(w) == null));
                Assert.Null(Game.Line(newestFirst[i]));
            }
            Assert.Null(Game.Line(Shell.GameMenu));
            Game.Do("key Escape");
            Assert.NotNull(Game.Line(Shell.GameMenu + "ResumeGameBtn"));
        }

        // The HUD's meters start empty (no power, water or research); B opens the build menu and steps through its
        // categories, Z the deconstruct filter (again: its next layer), H the mining filter, the Mine button too; F2
        // hides the whole UI and shows it again; the FPS counter shows only in debug mode.
        [Fact]
        public void HudMetersHotKeysHideUiAndFpsInDebug()
        {
            Game.NewWorld();
            Game.CloseIntro();
            string meters = Shell.Hud + "TopBar/Meters/";
            Assert.EndsWith("text \"0W / 0W\"", Game.Line(meters + "PowerMeter/InnerText"));
            Assert.EndsWith("text \"0L / 0L\"", Game.Line(meters + "WaterMeter/InnerText"));
            Assert.EndsWith("text \"No active research\"", Game.Line(meters + "ResearchMeter/InnerText"));

            Game.Do("key B");
            Assert.EndsWith("text \"Structure\"", Game.Line(Shell.Hud + "BuildMenu/Header"));
            Game.Do("key B");
            Assert.EndsWith("text \"Floors\"", Game.Line(Shell.Hud + "BuildMenu/Header"));
            // Z closes the build menu and opens the deconstruct filter on structures; pressed
            // again it moves to floors.
            Game.Do("key Z");
            Assert.Null(Game.Line(Shell.Hud + "BuildMenu/Header"));
            Assert.EndsWith("toggle on", Game.Line(Shell.Hud + "DeconstructFilter/Toggles/DeconStructure"));
            Game.Do("key Z");
            Assert.EndsWith("toggle on", Game.Line(Shell.Hud + "DeconstructFilter/Toggles/DeconFloor"));
            Game.Do("key H");
            Assert.Null(Game.Line(Shell.Hud + "DeconstructFilter"));
            Assert.EndsWith("toggle on", Game.Line(Shell.Hud + "MiningFilter/Toggles/MineStructure"));
            Game.Do("mousedown 1");
            Game.Do("mouseup 1");
            Assert.Null(Game.Line(Shell.Hud + "MiningFilter"));
            Game.Do("click " + Shell.Hud + "BottomBar/MineButton");
            Assert.NotNull(Game.Line(Shell.Hud + "MiningFilter/Toggles/MineStructure"));

            Game.Do("key F2");
            // F2 hides every Canvas line, not just the HUD.
            Assert.DoesNotContain(Game.Screen(), l => l.StartsWith("Canvas/"));
            Game.Do("key F2");
            Assert.NotNull(Game.Line(Shell.Hud + "TopBar/GameSpeed"));

            GameHost.Frames(120);
            Assert.Null(Game.Line(Shell.Hud + "TopBar/FPSText"));
            WorldHelpers.EnableDebug();
            GameHost.Frames(120);
            // The 120 frames before each check let the counter update.
            Assert.EndsWith("text \"FPS 60\"", Game.Line(Shell.Hud + "TopBar/FPSText"));
        }

        // A key remapped in the main menu's settings (the key button waits for the next key) is saved; at the next
        // start the game takes it: the build preview's hint shows it and it rotates the object, the old key does nothing.
        [Fact]
        public void RemappedKeyIsSavedAndUsedAtTheNextStart()
        {
            string userData = Shell.Boot();
            Game.Do("click " + Game.MainMenu + "SettingsBtn");
            Game.Do("click " + Shell.Settings + "TabButtons/TabButton_tab_settings_keys");
            string rotate = Shell.SettingsTab("keys") + "UISectionItemKeyRemap(Clone)[4]/";
            Assert.EndsWith("text \"Rotate Object\"", Game.Line(rotate + "Label"));
            Game.Do("click " + rotate + "KeyButton");
            // "?" shows while the button waits for a key.
            Assert.EndsWith("button \"?\"", Game.Line(rotate + "KeyButton"));
            Game.Do("key T");
            Assert.EndsWith("button \"T\"", Game.Line(rotate + "KeyButton"));
            Game.Do("click " + Shell.Settings + "ApplyBtn");
            Assert.Equal(((int)UnityEngine.KeyCode.T).ToString(), Shell.SettingsFile(userData)["gs_key_rotobject"]);

            Shell.Boot(userData);
            Shell.StartNewGame("keys");
            Game.CloseIntro();
            Build.PickBuildItem("uisc_living", "bed_basic");
            Assert.EndsWith("text \"T\"", Game.Line(Shell.Hud + "ConstructionControlInfo/RotateControlInfo"));
            // The old R key no longer turns the object: the facing stays North until T turns it
            // East.
            Game.Do("key R");
            Assert.Equal(Enums.EFacingDirection.North, Shell.Field<Enums.EFacingDirection>(MF.Core.GM.ConstructionMgr, "_activeFacingDirection"));
            Game.Do("key T");
            Assert.Equal(Enums.EFacingDirection.East, Shell.Field<Enums.EFacingDirection>(MF.Core.GM.ConstructionMgr, "_activeFacingDirection"));
        }

        // In the world the ambient music plays one of its tracks at the music volume; the audio manager plays the
        // UI one-shots of the player's actions (the management screen sliding open, a tutorial task done, selecting an
        // entity, a colonist's voice) at their volume times the UI and master volumes; a builder deconstructing a wall plays the looping
        // deconstruct sound on an effect audio object while it works, gone when the wall is.
        [Fact]
        public void MusicUiOneShotsAndActionLoopsPlayAtTheirVolumes()
        {
            ColonistHelpers.NewWorldReady();
            AudioManager audio = MF.Core.GM.AudioMgr;
            // The current volumes are read rather than assuming defaults.
            float master = Shell.Field<float>(audio, "_masterVolume"), ui = Shell.Field<float>(audio, "_uiVolume");
            UnityEngine.AudioSource music = UnityEngine.Object.FindObjectOfType<AmbientMusicController>().GetComponent<UnityEngine.AudioSource>();
            Assert.True(music.isPlaying);
            Assert.StartsWith("mus_ambient_0", music.clip.name);
            Assert.Equal(Shell.Field<float>(audio, "_musicVolume") * master, music.volume, 4);

            UnityEngine.AudioSource uiSource = Shell.Field<UnityEngine.AudioSource>(audio, "_uiAudioSrc");
            void Played(string clip, float volume)
            {
                Assert.Equal(clip, Shell.Field<UnityEngine.AudioClip>(uiSource, "_lastOneShot")?.name);
                // The UI source's volume is the clip's own volume times the UI and master volumes.
                Assert.Equal(volume * ui * master, uiSource.volume, 4);
            }
            Game.Do("click " + Shell.Hud + "LeftButtons/ResearchButton");
            Played("sfx_SlideOpen", 0.5f);
            Game.Do("click " + Shell.Hud + "LeftButtons/ResearchButton");
            // Research is closed again and 120 frames pass before the next action.
            GameHost.Frames(120);
            Build.OpenSupplyCanister();
            Played("sfx_UITutorialTaskComplete", 0.05f);
            Build.Click(Build.FindCell(c => Build.Structures(c).Any(e => e.Name == "stasis_capsule")));
            Played("sfx_SelectItemDefault", 0.6f);
            Game.Do("mousedown 1");
            Game.Do("mouseup 1");
            GDColonist colonist = ColonistHelpers.WakeColonist();
            Build.MakeBuilder(colonist);
            // Paused so the colonist is still where the click lands.
            Game.Do("click " + Shell.Hud + "TopBar/GameSpeed/SpeedPause");
            ColonistHelpers.ClickEntity(colonist.ColonistEntity);
            Played(colonist.Gender == Enums.EGender.Male ? "sfx_male_select_01" : "sfx_female_select_01", 1f);
            Game.Do("key Escape");

            Cell wall = Build.FindCell(c => Build.Structures(c).Any(e => e.Name == "wall_debris"));
            Game.Do("click " + Shell.Hud + "BottomBar/DeconstructButton");
            Build.Click(wall);
            // Right-click leaves deconstruct mode with the wall still marked.
            Build.Click(wall, 1);
            Game.Do("click " + Shell.Hud + "TopBar/GameSpeed/SpeedHyper");
            System.Func<UnityEngine.AudioSource> loop = () => UnityEngine.Object.FindObjectsOfType<UnityEngine.AudioSource>()
                .FirstOrDefault(a => a.gameObject.name == "FXAudio" && a.clip?.name == "sndfx_loop_deconstruct");
            // Up to 1800 frames for a builder to start on the wall.
            for (int i = 0; i < 60 && loop() == null; i++) GameHost.Frames(30);
            Assert.True(loop().isPlaying && loop().loop);
            // The loop plays at 0.25.
            Assert.Equal(0.25f, loop().volume, 4);
            for (int i = 0; i < 60 && Build.Structures(wall).Any(e => e.Name == "wall_debris"); i++) GameHost.Frames(30);
            Assert.DoesNotContain(Build.Structures(wall), e => e.Name == "wall_debris");
            // Two frames let the effect object go after the wall.
            GameHost.Frames(2);
            Assert.Null(loop());
        }

        // A med bed powered by a solar panel (placed with the debug options' auto build) takes in a colonist who has
        // an ailment (a treatment's critical failure, dmg_critfail_patient, which hurts when it strikes) once the sun gives
        // power; the colonist made a doctor in its window treats the patient: the ailment is cured and the health restored.
        [Fact]
        public void DoctorTreatsAPatientInAPoweredMedBed()
        {
            Utilities.NewWorldAutoBuild();
            // The panel goes at the block's first cell, the bed one cell right, and the conduit
            // runs from panel to bed.
            Cell panel = Shell.FreeStartRoomBlock(3, 2);
            Cell bedCell = Utilities.Offset(panel, 1, 0);
            Utilities.Place("uisc_power", "solar_panel", panel, panel);
            Utilities.Place("uisc_medical", "med_bed", bedCell, bedCell);
            Utilities.Place("uisc_power", "power_conduit", panel, bedCell);
            EMedBed bed = Assert.Single(MF.Core.GM.WorldMgr.FindFacilityEntities<EMedBed>());
            Game.Do("key Home");
            EColonist doctor = Eco.WakeColonist(), patient = Eco.WakeColonist();
            ColonistHelpers.ClickEntity(doctor);
            GameHost.Frames(20);
            // The first button of the colonist window opens the job role choice.
            Game.Do("click " + ColonistHelpers.PathOf(Build.Win + "ui_entitywindowV2(Clone)", "SectionItemButton(Clone)[0]: button"));
            Game.Do("click " + Build.IconOwner(Build.Win + "ModalBackground(Clone)/ui_winjobroleselectV2(Clone)/", "prof_doctor"));
            Game.Do("key Escape");

            GDColonist hurt = patient.ColonistData;
            Assert.True(hurt.AddAttributeEffect("dmg_critfail_patient"));
            // The ailment takes 10 % of health when it strikes.
            Assert.Equal(0.9f, hurt.Health.CurrentPercent, 3);
            Game.Do("click " + Shell.Hud + "TopBar/GameSpeed/SpeedHyper");
            // Up to 60 s in 0.1 s steps, until the sun powers the bed.
            for (int i = 0; i < 600 && !bed.HasNeededResources(); i++) Engine.Step(0.1f);
            Assert.Equal(EGameSpeedMode.Hyper, MF.Core.GM.TimeMgr.GameSpeedMode);
            bool lay = false, treated = false;
            // Lying and treating each last only part of the time, so they are latched with |=
            // across up to 100 × 30 frames.
            for (int i = 0; i < 100 && (hurt.Ailments().Count > 0 || hurt.Health.Current < hurt.Health.Max); i++)
            {
                GameHost.Frames(30);
                lay |= bed.PatientSpot.Occupant == patient && patient.GOAPAgent.CurrentAction?.Action.Name == "action_Patient";
                treated |= bed.DoctorSpot.Occupant == doctor && doctor.GOAPAgent.CurrentAction?.Action.Name == "action_TreatPatient";
            }
            Assert.True(lay && treated);
            Assert.Empty(hurt.Ailments());
            Assert.Equal(hurt.Health.Max, hurt.Health.Current);
        }
    }
}
