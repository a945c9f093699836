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

        private const string SideInfo = Eco.Research + "SideInfo/SectionContent/UISectionV2(Clone)/Container/";
        private const string Industry = Eco.Research + "Pages/ResearchGroups/Groups/GroupTemplate(Clone)[0]/Items/";
        private const string Points = Eco.Hud + "TopBar/Currencies/List/CurrencyTemplate(Clone)/Count";

        // Job 51: research points bought a project in the research window (data recovery); a project whose prerequisite
        // is not done, or that costs more than the points held, offers no purchase.
        [Fact]
        public void ResearchIsBoughtWithPointsOnceItsPrerequisiteIsDone()
        {
            Eco.Play();
            Eco.AddResearchPoints(2);
            Assert.Equal("text \"50\"", Value(Points));
            Eco.OpenResearchGroups();

            Game.Do("click " + Industry + "ResearchNode_rsch_geothermal");
            Assert.Equal("text \"Geothermal Power\"", Value(SideInfo + "SectionItemText(Clone)[0]"));
            Assert.Equal("text \" Batteries\"", Value(SideInfo + "SectionItemIconText(Clone)/Text"));
            Assert.Null(Game.Line(SideInfo + "SectionItemButton(Clone)"));

            Game.Do("click " + Industry + "ResearchNode_rsch_batteries");
            Assert.Equal("button \"Research\"", Value(SideInfo + "SectionItemButton(Clone)"));
            Game.Do("click " + SideInfo + "SectionItemButton(Clone)");
            Assert.True(MF.Core.GM.ResearchMgr.IsResearchComplete("rsch_batteries"));
            Assert.Contains(Game.Screen(), l => l.StartsWith(SideInfo) && l.EndsWith("text \"Completed\""));
            Assert.Equal("text \"0\"", Value(Points));

            // Solar power's prerequisite is now done, but its 100 points are not there.
            Game.Do("click " + Industry + "ResearchNode_rsch_solar");
            Assert.Null(Game.Line(SideInfo + "SectionItemButton(Clone)"));
            Assert.False(MF.Core.GM.ResearchMgr.IsResearchComplete("rsch_solar"));
        }

        private const string InvSection = Eco.EntityWin + "TabContents/TabContent_tab_info/SectionContent/UISectionV2(Clone)[1]/Container/";
        private const string Filter = Eco.Win + "ModalBackground(Clone)/ui_winitemfilterV2(Clone)/";

        // Job 46: a new storage crate takes no items (its window warns, a hover icon shows) until resources are ticked in its
        // allowed-items window; its priority is chosen in its window.
        [Fact]
        public void StorageCrateTakesTheItemsAndPriorityChosenInItsWindows()
        {
            Eco.Play();
            Eco.EnableAutoBuild();
            Cell cell = Eco.FreeCellNear(Eco.Find<EStructure>("start_supply_cannister"));
            Eco.Build(8, 2, cell);
            EStorageContainer crate = cell.FindGameEntityOfType<EStorageContainer>();
            Assert.True(crate != null && GenUtil.IsEntityBuilt(crate), "the storage crate is built");
            CInventory storage = crate.FindComponent<CInventory>();
            Assert.False(storage.IsItemAllowed("res_steel"));
            Assert.Contains(Game.Screen(), l => l.StartsWith("Canvas/EntityHoverIconsContainer/") && l.EndsWith("image IconInventory"));

            Eco.ClickEntity(crate);
            Assert.Equal("text \"No items are allowed in here.\"", Value(InvSection + "SectionItemIconText(Clone)/Text"));
            Game.Do("click " + InvSection + "SectionItemButton(Clone)");
            Eco.WaitFor(Filter + "Buttons/ApplyButton");
            Game.Do("click " + Filter + "SectionContent/UISectionV2(Clone)/Container/UISectionItemToggleListGroup(Clone)[0]/HeaderToggle");
            Game.Do("click " + Filter + "Buttons/ApplyButton");
            Assert.Null(Game.Line(Filter));
            Assert.True(storage.IsItemAllowed("res_steel") && storage.IsItemAllowed("res_coalore"));
            Assert.False(storage.IsItemAllowed("meal_simple"));
            Assert.DoesNotContain(Game.Screen(), l => l.StartsWith("Canvas/EntityHoverIconsContainer/") && l.EndsWith("image IconInventory"));

            Game.Do("choose " + InvSection + "SectionItemDropdown(Clone)/Dropdown 2");
            Assert.Equal(EInventoryPriority.HIGH, storage.Priority);
        }

        private static string Value(string path)
        {
            string line = Game.Line(path + ": ");
            Assert.True(line != null, "not on screen: " + path + "\n" + string.Join("\n", Game.Screen().FindAll(l => l.StartsWith(path.Substring(0, path.LastIndexOf('/'))))));
            return line.Substring(path.Length + 2);
        }
    }
}
