// Paths and player steps shared by the shell tests (menus, saves, settings, mods).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MercuryFallen.Host;
using Xunit;

namespace MercuryFallen.Tests
{
    /// <summary>
    /// Helpers shared by the shell tests. The path constants are scene paths of the form that
    /// Game.Line and Game.Do take. Window paths end in "/" so a child name can follow directly.
    /// </summary>
    public static class Shell
    {
        public const string Win = "Canvas/UIWinContainer/";
        public const string GameMenu = Win + "ui_gamemenu(Clone)/";
        public const string SaveWin = Win + "ui_winsavegameV2(Clone)/";
        /// <summary>
        /// List-item paths have no trailing "/". Callers append "[n]" (see Item) or "/Toggle"
        /// themselves.
        /// </summary>
        public const string SaveList = SaveWin + "SectionContent/UISectionV2(Clone)/Container/UISectionItemSaveGameListItem(Clone)";
        public const string InputWin = Win + "ui_wininputconfirmdialog(Clone)/";
        public const string LoadWin = Win + "ui_loadgameV2(Clone)/";
        public const string LoadList = LoadWin + "SectionContent/UISectionV2(Clone)/Container/UISectionItemLoadGameListItem(Clone)";
        public const string OkCancel = Win + "ModalBackground(Clone)/ui_winokcancel(Clone)/";
        public const string Settings = Win + "ui_gamesettingsV2(Clone)/";
        public const string ModWin = Win + "ui_winmodmanagerV2(Clone)/";
        public const string ModList = ModWin + "ModListPanel/SectionContent/UISectionV2(Clone)/Container/UISectionItemReorderableList(Clone)/ListContainer/UIReorderableListItem(Clone)";
        public const string ModInfo = ModWin + "ModInfoPanel/SectionContent/UISectionV2(Clone)/Container/";
        public const string Hud = "Canvas/ui_gamehud(Clone)/";

        // Boots into a user-data folder (made fresh when null) and runs to the main menu.
        public static string Boot(string userData = null)
        {
            // A fresh temp folder per call keeps saves, settings.cfg and mods.cfg from reaching
            // another test. Passing an existing folder is how tests check what a restart keeps.
            userData = userData ?? Path.Combine(Path.GetTempPath(), "mf-tests-" + Guid.NewGuid().ToString("N"));
            GameHost.Start(GameHost.FindDataPath(), userData);
            // Boot does not check the mode. 300 frames is the fixed wait for the main menu.
            GameHost.Frames(300);
            return userData;
        }

        // From the main menu: a new game of the given seed (typed, then Generate, as the preview follows the seed
        // only then), run until the world is built.
        public static void StartNewGame(string seed)
        {
            string section = Game.NewGame + "SidePanel/SectionContent/UISectionV2(Clone)/Container/";
            Game.Do("click " + Game.MainMenu + "NewGameBtn");
            Game.Do("type " + section + "UISectionItemHGroup(Clone)/UISectionItemInput(Clone)/InputField " + seed);
            Game.Do("click " + section + "SectionItemButton(Clone)");
            Game.Do("click " + Game.NewGame + "StartGameButton");
            RunUntilWorld();
        }

        /// <summary>
        /// Returns the user-data folder so the caller can read saves and settings.cfg from it.
        /// </summary>
        public static string World(string seed = "mercury")
        {
            string userData = Boot();
            StartNewGame(seed);
            return userData;
        }

        public static void RunUntilWorld()
        {
            // The mode can already be GameWorld while the load screen is still up, so the loop
            // waits for both. After 3000 frames the assert reports a world that never came.
            for (int i = 0; i < 3000 && (MF.Core.GM.GameMgr.Mode != GameMode.GameWorld || Game.Line(Win + "ui_loadscreen") != null); i++)
                GameHost.Frames(1);
            Assert.Equal(GameMode.GameWorld, MF.Core.GM.GameMgr.Mode);
        }

        public static void RunUntilMainMenu()
        {
            // The button and the mode are both awaited, for up to 600 frames.
            for (int i = 0; i < 600 && (Game.Line(Game.MainMenu + "NewGameBtn") == null || MF.Core.GM.GameMgr.Mode != GameMode.MainMenu); i++)
                GameHost.Frames(1);
            Assert.Equal(GameMode.MainMenu, MF.Core.GM.GameMgr.Mode);
        }

        public static void OpenGameMenu()
        {
            // Each Escape closes the newest open window first and only opens the game menu when
            // none is left. The loop therefore presses Escape up to 5 times and stops as soon as
            // the menu shows.
            for (int i = 0; i < 5 && Game.Line(GameMenu + "ResumeGameBtn") == null; i++)
                Game.Do("key Escape");
            Game.Do("frames 1");
            Assert.NotNull(Game.Line(GameMenu + "ResumeGameBtn"));
        }

        // In the world: game menu, Quit, OK; runs until the main menu shows.
        public static void QuitToMainMenu()
        {
            OpenGameMenu();
            Game.Do("click " + GameMenu + "QuitGameBtn");
            Game.Do("click " + OkCancel + "OkBtn");
            RunUntilMainMenu();
        }

        // In the world: game menu, Load, the newest save, Load; runs until the loaded world is shown.
        public static void LoadNewestSave()
        {
            OpenGameMenu();
            Game.Do("click " + GameMenu + "LoadGameBtn");
            Game.Do("click " + LoadList + "/Toggle");
            Game.Do("click " + LoadWin + "LoadButton");
            RunUntilWorld();
        }

        // In the world: game menu, Save, the list item (0 = create a new save), Save / Overwrite, the name, confirm.
        public static void Save(string name, int listItem = 0)
        {
            OpenGameMenu();
            Game.Do("click " + GameMenu + "SaveGameBtn");
            Game.Do("click " + Item(SaveList, listItem) + "/Toggle");
            Game.Do("click " + SaveWin + "SaveBtn");
            Game.Do("type " + InputWin + "Input/InputField " + name);
            Game.Do("click " + InputWin + "ConfirmBtn");
            // Resume closes the menu, so the caller is back in the world at its earlier speed.
            Game.Do("click " + GameMenu + "ResumeGameBtn");
        }

        // The path of the n-th of several items of a list (a single item has no index).
        public static string Item(string path, int index)
        {
            // Repeated siblings are listed as "name[i]" and a lone one has no index. So "path["
            // finds a line only when there are several.
            return Game.Line(path + "[") != null ? path + "[" + index + "]" : path;
        }

        public static string SavePath(string userData, string name)
        {
            // For example, "alpha" gives <userData>/Saves/alpha.sav.
            return Path.Combine(userData, "Saves", name + ".sav");
        }

        // The lines the game printed to standard output (Application.OpenURL) while the commands ran.
        public static List<string> Printed(params string[] commands)
        {
            // Console.Out is restored in finally, so a failing command leaves no later output
            // going into this buffer.
            TextWriter console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                foreach (string command in commands) Game.Do(command);
            }
            finally
            {
                Console.SetOut(console);
            }
            // Trim drops the "\r" of "\r\n" line ends, and blank lines are skipped. An empty list
            // means nothing was printed.
            return printed.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
        }

        public static void WriteMod(string userData, string id, string name, string data)
        {
            // The folder name is the mod id that mods.cfg lines name ("ModA=True"). Name and data
            // are written unescaped, so they must be well-formed XML text.
            string folder = Path.Combine(userData, "UserMods", id);
            Directory.CreateDirectory(Path.Combine(folder, "Data"));
            File.WriteAllText(Path.Combine(folder, "ModInfo.xml"),
                "<ModInfo><Name>" + name + "</Name><Author>Author of " + name + "</Author><URL></URL><BuildNumber>1</BuildNumber>" +
                "<Version>2.5</Version><Summary>What " + name + " does.</Summary></ModInfo>");
            File.WriteAllText(Path.Combine(folder, "Data", "Data.xml"), "<GameData>" + data + "</GameData>");
        }

        public static string Strings(string language, params string[] keysAndTexts)
        {
            // The name must start with a four-character prefix: "lng_de" gives language_code "de".
            // A name shorter than 4 characters throws. The name itself is also the display name.
            string s = "<GDInfo class=\"GDGameLanguage\" name=\"" + language + "\"><comp class=\"CProperties\"><display_name>" + language +
                       "</display_name><language_code>" + language.Substring(4) + "</language_code></comp>";
            // Arguments pair up as key, text. An odd trailing key is ignored.
            for (int i = 0; i + 1 < keysAndTexts.Length; i += 2)
                s += "<gstr name=\"" + keysAndTexts[i] + "\">" + keysAndTexts[i + 1] + "</gstr>";
            return s + "</GDInfo>";
        }

        // A saved game as the game wrote it, less what a save of the same world may change: the save's name and
        // time stamp, the instance ids of components and facility entities (the game gives components new ones
        // when it loads, and an entity whose id was taken by an object made earlier in the load gets another), the
        // facing of entities turned at random whenever they are placed (rnd_rot: rocks, plants; placing a loaded
        // entity turns it again) and the facility camera (a loaded game starts looking at the elevator).
        public static XElement SavedWorld(string path)
        {
            // The root must have "name" and "ts" attributes and the save a mgr_camera/fc_pos
            // element; these calls have no null check and throw otherwise.
            XElement root = XDocument.Load(path).Root;
            root.Attribute("name").Remove();
            root.Attribute("ts").Remove();
            foreach (XElement cmp in root.Descendants("cmp")) cmp.Attribute("iid")?.Remove();
            foreach (XElement e in root.Element("world_mgr").Element("facility").Descendants("e"))
            {
                e.Attribute("iid")?.Remove();
                // Every facility entity id must be in the running game's database, so comparing
                // needs the game booted with the same data.
                GameData entity = MF.Core.GM.DB.FindGameData(e.Attribute("id").Value);
                // The facing is dropped only where rnd_rot is both present and true.
                if (entity.HasPropertyValue("rnd_rot") && entity.GetPropertyValue<bool>("rnd_rot")) e.Element("dir")?.Remove();
            }
            root.Element("mgr_camera").Element("fc_pos").Remove();
            return root;
        }

        // The first element (by path) where two saves differ, or null when they are the same.
        public static string FirstDifference(XElement a, XElement b, string path = "")
        {
            // The path carries every attribute, for example
            // "/root/world_mgr/facility/e[@id=wall]".
            path += "/" + a.Name + string.Concat(a.Attributes().Select(x => "[@" + x.Name + "=" + x.Value + "]"));
            // Attributes are matched by name, so their order does not matter. The count check
            // catches extra attributes in b.
            if (a.Name != b.Name || a.Attributes().Count() != b.Attributes().Count()
                || a.Attributes().Any(x => (string)b.Attribute(x.Name) != x.Value))
                return path + " vs " + b.Name + string.Concat(b.Attributes().Select(x => "[@" + x.Name + "=" + x.Value + "]"));
            var ca = a.Elements().ToList();
            var cb = b.Elements().ToList();
            // Only leaf elements compare text. An element with children is compared by its
            // children alone.
            if (ca.Count == 0 && cb.Count == 0)
                return a.Value == b.Value ? null : path + ": '" + a.Value + "' vs '" + b.Value + "'";
            // Children are compared pairwise in document order. A different child count is
            // reported only after the shared prefix matches.
            for (int i = 0; i < System.Math.Min(ca.Count, cb.Count); i++)
            {
                string d = FirstDifference(ca[i], cb[i], path);
                if (d != null) return d;
            }
            return ca.Count == cb.Count ? null : path + ": " + ca.Count + " vs " + cb.Count + " children";
        }

        // The settings window's tab content (tab = video, audio, game, controls, keys).
        public static string SettingsTab(string tab)
        {
            // For example, "game" gives TabContent_tab_settings_game.
            return Settings + "TabContents/TabContent_tab_settings_" + tab + "/SectionContent/UISectionV2(Clone)/Container/";
        }

        // A private field of a game or engine object (for state the game keeps but shows nowhere here, e.g. a
        // camera's brightness or a mixer volume: the stand-in draws and plays nothing).
        public static T Field<T>(object target, string name)
        {
            // A Type as target reads static members with a null instance. Base classes are walked
            // because a private field of a base type is not found through the derived type. At
            // each level a field is tried before a property.
            System.Type type = target as System.Type ?? target.GetType();
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public
                        | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static;
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name, flags);
                if (field != null) return (T)field.GetValue(target is System.Type ? null : target);
                var property = type.GetProperty(name, flags);
                if (property != null) return (T)property.GetValue(target is System.Type ? null : target);
            }
            throw new System.ArgumentException(name);
        }

        public static System.Collections.Generic.Dictionary<string, string> SettingsFile(string userData)
        {
            // Lines without "=" are skipped. The key runs to the first "=", so "a=b=c" gives key
            // "a" and value "b=c". A duplicate key throws.
            return File.ReadAllLines(Path.Combine(userData, "settings.cfg")).Where(l => l.Contains("="))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
        }

        // A cell of the start room (the cells a woken colonist can walk to) with the w x h cells from it free, and the two
        // rows in front of them (towards the camera) free too, so the mouse points at them past anything standing there.
        public static Cell FreeStartRoomBlock(int w, int h)
        {
            FaciltyData facility = MF.Core.GM.WorldMgr.GetFacility();
            // First throws when no walkable cell borders a stasis capsule.
            Cell start = facility.CellsFlat.First(c => c.IsWalkable() && c.Neighbors.Any(n => n != null && n.Layers.Any(l => l.Entities.Any(e => e.Name == "stasis_capsule"))));
            var room = new HashSet<Cell> { start };
            var queue = new Queue<Cell>(room);
            // Flood fill through walkable cardinal neighbours: the room is every cell reachable
            // from start.
            while (queue.Count > 0)
                foreach (Cell n in queue.Dequeue().NeighborsCardinal)
                    if (n != null && n.IsWalkable() && room.Add(n)) queue.Enqueue(n);
            // The pattern match makes a cell outside the grid (null) count as not free.
            Func<int, int, bool> free = (x, y) => facility[x, y] is Cell c && room.Contains(c) && c.GetCellLayer(Enums.ECellLayer.Structure).EntityCount == 0
                                                  && c.GetCellLayer(Enums.ECellLayer.Item).EntityCount == 0;
            // The key x + 1000·y scans row by row, lowest y first. Rows dy = -2 to h-1 are
            // checked: w 3, h 2 tests 3 × 4 cells. First throws if no block fits.
            return room.OrderBy(c => c.GridPosition.x + c.GridPosition.y * 1000).First(c =>
                Enumerable.Range(0, w).All(dx => Enumerable.Range(-2, h + 2).All(dy => free(c.GridPosition.x + dx, c.GridPosition.y + dy))));
        }
    }
}
