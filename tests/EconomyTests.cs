using System.Linq;
using MercuryFallen.Host;
using Xunit;

namespace MercuryFallen.Tests
{
    // Jobs 45-54 (economy): inventory, storage, hauling, loot, crafting, stations, research, discoveries, currencies, facts.
    public class EconomyTests
    {
        private const string HudInv = Eco.Hud + "Inventory/";
        private const string Groups = HudInv + "SectionContent/UISection(Clone)/Container/UISectionItemCollapseGroup(Clone)";

        // Job 45: the supply canister's loot lands on the floor and the HUD inventory counts it by category; the sort and
        // list toggles reorder it; the bottom bar's storage button hides and shows it.
        [Fact]
        public void OpeningTheSupplyCanisterShowsItsItemsInTheHudInventory()
        {
            Eco.Play();
            Eco.OpenCanister(Eco.Find<EStructure>("start_supply_cannister"));

            Game.Do("click " + Groups + "[0]/Header");
            Assert.Equal("text \"40 Steel\"", Value(Groups + "[0]/GroupContainer/SectionItemIconText(Clone)[0]/Text"));
            Assert.Equal("text \"20 Coal\"", Value(Groups + "[0]/GroupContainer/SectionItemIconText(Clone)[1]/Text"));
            Assert.Equal(40, MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_steel"));

            Game.Do("click " + HudInv + "Options/Sort/SortAlphabetical");
            Assert.Equal("text \"0 Bait\"", Value(Groups + "[0]/GroupContainer/SectionItemIconText(Clone)[0]/Text"));

            Game.Do("click " + HudInv + "Options/ShowByList");
            Assert.Null(Game.Line(Groups));
            Assert.Contains(Game.Screen(), l => l.StartsWith(HudInv + "SectionContent/UISection(Clone)/Container/SectionItemIconText(Clone)") && l.EndsWith("text \"12 Simple Meal\""));

            Game.Do("click " + Eco.Hud + "BottomBar/GlobalStorageButton");
            Assert.Null(Game.Line(HudInv));
            Game.Do("click " + Eco.Hud + "BottomBar/GlobalStorageButton");
            Assert.NotNull(Game.Line(HudInv));
        }

        private static string Value(string path)
        {
            string line = Game.Line(path + ": ");
            Assert.True(line != null, "not on screen: " + path);
            return line.Substring(path.Length + 2);
        }
    }
}
