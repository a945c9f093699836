// Helpers for the World group's tests: the new-game window's options and the debug window, driven as a player does.
using System.Collections.Generic;
using System.Linq;
using MercuryFallen.Host;
using MF.Core;
using Xunit;

namespace MercuryFallen.Tests
{
    public static class WorldHelpers
    {
        public const string Debug = "Canvas/UIWinContainer/ui_debugoptionsV2(Clone)/SectionContent/";
        public const string NewGameSection = Game.NewGame + "SidePanel/SectionContent/UISectionV2(Clone)/Container/";
        public const string SeedInput = NewGameSection + "UISectionItemHGroup(Clone)/UISectionItemInput(Clone)/InputField";

        // F3 opens the debug options; "Enable Debug" is the first toggle of its build options; F3 closes it again.
        public static void EnableDebug()
        {
            Game.Do("key F3");
            Game.Do("click " + Debug + "UISectionV2(Clone)[0]/Container/UISectionItemToggle(Clone)[0]");
            Game.Do("key F3");
            Assert.True(GM.DebugMgr.DebugOn);
        }

        // The new-game drop-downs in order: map size, the generator (only with debug on), scenario.
        public static string Dropdown(int index)
        {
            return NewGameSection + "SectionItemDropdown(Clone)[" + index + "]/Dropdown";
        }

        // From the main menu (or the open new-game window): opens the new-game window, picks the options (-1 leaves one as it is), types the seed and
        // starts; runs frames until the world is in GameWorld mode.
        public static void StartNewGame(string seed, int size = -1, int scenario = -1, int generator = -1)
        {
            if (Game.Line(Game.NewGame) == null) Game.Do("click " + Game.MainMenu + "NewGameBtn");
            bool debug = GM.DebugMgr.DebugOn;
            if (size >= 0) Game.Do("choose " + Dropdown(0) + " " + size);
            if (generator >= 0) Game.Do("choose " + Dropdown(1) + " " + generator);
            if (scenario >= 0) Game.Do("choose " + Dropdown(debug ? 2 : 1) + " " + scenario);
            Game.Do("type " + SeedInput + " " + seed);
            Game.Do("click " + Game.NewGame + "StartGameButton");
            for (int i = 0; i < 4000 && GM.GameMgr.Mode != GameMode.GameWorld; i++) GameHost.Frames(1);
            Assert.Equal(GameMode.GameWorld, GM.GameMgr.Mode);
        }

        // Reads the intro text and the intro story to their end and closes the tip window, as a player does before playing.
        public static void DismissIntro()
        {
            const string intro = "Canvas/UIWinContainer/ui_gameintrotext(Clone)/ContinueButton";
            const string story = "Canvas/UIWinContainer/ui_storyplayer2(Clone)/BottomSection/SectionContent/UISection(Clone)/Container/UISectionItemStoryChoiceBtn(Clone)";
            const string tip = "Canvas/UIWinContainer/ui_tipwindow(Clone)/CloseBtn";
            for (int i = 0; i < 40; i++)
            {
                if (Game.Line(intro) != null) Game.Do("click " + intro);
                else if (Game.Line(story) != null) Game.Do("click " + story);
                else if (Game.Line(tip) != null) Game.Do("click " + tip);
                else if (i > 0) break;
                GameHost.Frames(30);
            }
            Assert.Null(Game.Screen().FirstOrDefault(l => l.StartsWith("Canvas/UIWinContainer/")));
        }

        // How many cells hold an entity of each id (an entity covering several cells counts once per cell).
        public static Dictionary<string, int> EntityCounts()
        {
            var counts = new Dictionary<string, int>();
            foreach (Cell c in GM.WorldMgr.GetFacility().CellsFlat)
                foreach (CellLayer l in c.Layers)
                    foreach (GameEntity e in l.Entities)
                    {
                        counts.TryGetValue(e.Name, out int n);
                        counts[e.Name] = n + 1;
                    }
            return counts;
        }

        public static List<T> Entities<T>(string id) where T : GameEntity
        {
            return GM.WorldMgr.FindFacilityEntities<T>(id);
        }
    }
}
