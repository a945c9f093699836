/*
 * Two end-to-end tests drive the game through the Game helpers: one boots to the main menu and
 * quits by clicking its Quit button, the other starts a new world and checks the generated
 * facility, planet map and intro window.
 */
using Xunit;

namespace MercuryFallen.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootShowsTheMainMenuAndQuitEndsTheProgram()
        {
            Game.Boot();

            Assert.Equal("MainMenu", MF.Core.GM.GameMgr.Mode.ToString());
            Assert.True(MF.Core.GM.DB.FindGameData("lng_en") != null, "the Core mod is loaded");
            // Each menu button must have a screen line that reads as a button, while ContinueBtn
            // must have none.
            foreach (string button in new[] { "NewGameBtn", "LoadGameBtn", "SettingsBtn", "ModsBtn", "QuitBtn" })
                Assert.StartsWith(Game.MainMenu + button + ": button", Game.Line(Game.MainMenu + button));
            Assert.Null(Game.Line(Game.MainMenu + "ContinueBtn"));

            Game.Do("click " + Game.MainMenu + "QuitBtn");
            Assert.True(MercuryFallen.Host.GameHost.Quit);
        }
    
        [Fact]
        public void NewGameBuildsTheFacilityAndPlanetFromTheSeed()
        {
            Game.NewWorld("mercury");

            FaciltyData facility = MF.Core.GM.WorldMgr.GetFacility();
            Assert.True(facility.Size.x > 0 && facility.Size.y > 0);
            Assert.Contains(facility.CellsFlat, c => c.IsWalkable());
            Assert.NotNull(MF.Core.GM.PlanetMap.FacilityTile);
            // The planet map must hold 300 by 160 tiles, 48000 in all.
            Assert.Equal(300 * 160, MF.Core.GM.PlanetMap.TilesList.Count);
            Assert.NotNull(Game.Line("Canvas/UIWinContainer/ui_gameintrotext(Clone)/ContinueButton: button"));
        }
    }
}
