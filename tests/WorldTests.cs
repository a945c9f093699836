// The World group's jobs (6-10, 64, 85, 87), driven through the host as a player does.
using System.Collections.Generic;
using System.Linq;
using MercuryFallen.Host;
using MF.Core;
using UnityEngine;
using Xunit;

namespace MercuryFallen.Tests
{
    public class WorldTests
    {
        // Job 6: the new-game window shows a random word as seed, a preview map with the start marker, and starts the
        // world with the size, scenario and seed the player picked.
        [Fact]
        public void NewGameWindowStartsTheWorldWithThePickedSizeScenarioAndSeed()
        {
            Game.Boot();
            Game.Do("click " + Game.MainMenu + "NewGameBtn");
            UIWinNewGame window = GameObject.Find("Canvas/UIWinContainer/ui_newgameV2(Clone)").GetComponent<UIWinNewGame>();
            Assert.Equal(512, window.MapImage.texture.width);
            Assert.True(window.StartPositionMarker.activeSelf);
            string word = Game.Line(WorldHelpers.SeedInput);
            Game.Do("click " + WorldHelpers.NewGameSection + "UISectionItemHGroup(Clone)/SectionItemButton(Clone)");
            Assert.NotEqual(word, Game.Line(WorldHelpers.SeedInput));

            WorldHelpers.StartNewGame("duck", size: 1, scenario: 1);

            FaciltyData facility = GM.WorldMgr.GetFacility();
            Assert.Equal(new IntVec2(100, 100), facility.Size);
            Assert.Equal("wsettings_hard", GM.WorldMgr.WorldSettings.Name);
            Assert.Equal("duck", GM.WorldMgr.GameSeedStr);
            Assert.Equal(2, WorldHelpers.Entities<EStructure>("stasis_capsule").Count);

            // the hard scenario limits job roles to what the colonist's attributes allow
            GDColonist sleeper = WorldHelpers.Entities<EStructure>("stasis_capsule")[0].FindComponent<CStasisCapsule>().ColonistToSpawn;
            List<GDJobRole> roles = GM.DB.FindAllOfType<GDJobRole>();
            Assert.Contains(roles, r => r.MinSkills.Any(s => sleeper.FindAttribute(s.Key).Current < s.Value));
            foreach (GDJobRole role in roles)
                Assert.Equal(role.MinSkills.All(s => sleeper.FindAttribute(s.Key).Current >= s.Value), role.CanBeAssignedTo(sleeper));
        }

        // Job 6 rule: the seed and the size alone make the facility: the same seed gives the same map again, another
        // seed another map, each size its own; the seed's number is the same in every run of the program.
        [Fact]
        public void SameSeedGivesTheSameFacilityAndEachSizeItsOwn()
        {
            Game.Boot();
            Game.Do("click " + Game.MainMenu + "NewGameBtn");
            UIWinNewGame window = GameObject.Find("Canvas/UIWinContainer/ui_newgameV2(Clone)").GetComponent<UIWinNewGame>();
            GDFacilityGen generator = null;
            System.Func<string> generate = () =>
            {
                Game.Do("click " + WorldHelpers.NewGameSection + "SectionItemButton(Clone)");
                generator = (GDFacilityGen)typeof(UIWinNewGame).GetField("_facilityGenerator", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);
                return generator.MapData.Size.x + "x" + generator.MapData.Size.y + ":" + string.Concat(generator.MapData.TilesFlat.Select(t => (char)('a' + (int)t.Type)));
            };

            Game.Do("type " + WorldHelpers.SeedInput + " mercury");
            string first = generate();
            Assert.StartsWith("80x80:", first);
            Assert.Equal(0x02457F8E, generator.Seed);
            Game.Do("type " + WorldHelpers.SeedInput + " venus");
            Assert.NotEqual(first, generate());
            Game.Do("type " + WorldHelpers.SeedInput + " mercury");
            Assert.Equal(first, generate());

            Game.Do("choose " + WorldHelpers.Dropdown(0) + " 1");
            Assert.StartsWith("100x100:", generate());
            Game.Do("choose " + WorldHelpers.Dropdown(0) + " 2");
            Assert.StartsWith("150x150:", generate());
        }
    }
}
