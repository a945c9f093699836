using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MercuryFallen.Host;
using Xunit;

namespace MercuryFallen.Tests
{
    // Economy: inventory, storage, hauling, loot, crafting, stations, research, discoveries, currencies, facts.
    public class EconomyTests
    {
        private const string HudInv = Eco.Hud + "Inventory/";
        private const string Groups = HudInv + "SectionContent/UISection(Clone)/Container/UISectionItemCollapseGroup(Clone)";

        // The supply canister's loot lands on the floor and the HUD inventory counts it by category; the sort and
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

        // Research points bought a project in the research window (data recovery); a project whose prerequisite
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

        private const string Filter = Eco.Win + "ModalBackground(Clone)/ui_winitemfilterV2(Clone)/";

        // A new storage crate takes no items (its window warns, a hover icon shows) until resources are ticked in its
        // allowed-items window; its priority is chosen in its window.
        [Fact]
        public void StorageCrateTakesTheItemsAndPriorityChosenInItsWindows()
        {
            Eco.Play();
            Eco.EnableAutoBuild();
            EStorageContainer crate = Eco.BuildNear<EStorageContainer>(Eco.Find<EStructure>("start_supply_cannister"), 8, 2, "storage_crate");
            Assert.True(crate != null && GenUtil.IsEntityBuilt(crate), "the storage crate is built");
            CInventory storage = crate.FindComponent<CInventory>();
            Assert.False(storage.IsItemAllowed("res_steel"));
            Assert.Contains(Game.Screen(), l => l.StartsWith("Canvas/EntityHoverIconsContainer/") && l.EndsWith("image IconInventory"));

            Eco.ClickEntity(crate);
            string invSection = Eco.EntitySection("Inventory");
            Assert.Equal("text \"No items are allowed in here.\"", Value(invSection + "SectionItemIconText(Clone)/Text"));
            Game.Do("click " + invSection + "SectionItemButton(Clone)");
            Eco.WaitFor(Filter + "Buttons/ApplyButton");
            Game.Do("click " + Filter + "SectionContent/UISectionV2(Clone)/Container/UISectionItemToggleListGroup(Clone)[0]/HeaderToggle");
            Game.Do("click " + Filter + "Buttons/ApplyButton");
            Assert.Null(Game.Line(Filter));
            Assert.True(storage.IsItemAllowed("res_steel") && storage.IsItemAllowed("res_coalore"));
            Assert.False(storage.IsItemAllowed("meal_simple"));
            Assert.DoesNotContain(Game.Screen(), l => l.StartsWith("Canvas/EntityHoverIconsContainer/") && l.EndsWith("image IconInventory"));

            Game.Do("choose " + invSection + "SectionItemDropdown(Clone)/Dropdown 2");
            Assert.Equal(EInventoryPriority.HIGH, storage.Priority);
        }

        // A colonist made a hauler (only) carries the supply canister's loot from the floor into a storage crate that takes
        // every item, until the crate's 100 places are full (the rest stays on the floor); items then disallowed in the crate
        // are taken out of it again. Two piles side by side are planned into one trip once each.
        [Fact]
        public void HaulerCarriesFloorItemsIntoStorageUpToItsCapacity()
        {
            Eco.Play();
            EStructure canister = Eco.Find<EStructure>("start_supply_cannister");
            Eco.EnableAutoBuild();
            EStorageContainer crate = Eco.BuildNear<EStorageContainer>(canister, 8, 2, "storage_crate", 3);
            CInventory storage = crate.FindComponent<CInventory>();
            Eco.ClickEntity(crate);
            Game.Do("click " + Eco.EntitySection("Inventory") + "SectionItemButton(Clone)");
            Eco.WaitFor(Filter + "Buttons/ApplyButton");
            Game.Do("click " + Filter + "Buttons/SelectAllButton");
            Game.Do("click " + Filter + "Buttons/ApplyButton");

            EColonist hauler = Eco.WakeColonist();
            Eco.SetJobRoles("Hauler", "None", "None");
            Cell pile = Enumerable.Range(1, 4).SelectMany(dx => Enumerable.Range(-2, 5).Select(dy => Utilities.Offset(hauler.PrimaryCell, dx, dy)))
                .First(c => c.IsWalkable() && Utilities.Offset(c, 1, 0).IsWalkable());
            MF.Core.GM.InventoryMgr.DropOnFloor(pile, "res_stone", 2);
            MF.Core.GM.InventoryMgr.DropOnFloor(Utilities.Offset(pile, 1, 0), "res_stone", 2);
            Game.Do("click " + Eco.Hud + "TopBar/GameSpeed/SpeedHyper");
            List<CInventory> planned = null;
            for (int i = 0; i < 600 && planned == null; i++) { GameHost.Frames(1); planned = hauler.AIController.GOAPAgent.Blackboard.Get("ACTPickupItemsOnFloor_ItemsList") as List<CInventory>; }
            Assert.Equal(new[] { pile, Utilities.Offset(pile, 1, 0) }, planned.Select(inv => inv.ParentAsEntity.PrimaryCell));
            for (int i = 0; i < 40 && storage.ItemInventory.ItemQuantity("res_stone") < 4; i++) GameHost.Frames(30);

            Eco.OpenCanister(canister);
            Game.Do("click " + Eco.Win + "ui_wincanistercontents(Clone)/OkButton");
            for (int i = 0; i < 40 && storage.ItemInventory.TotalNumItems < 100; i++) GameHost.Frames(30);

            Assert.Equal(100, storage.ItemInventory.TotalNumItems);
            Assert.Equal(40, storage.ItemInventory.ItemQuantity("res_steel"));
            Assert.True(MF.Core.GM.InventoryMgr.InventoriesOnGround.Values.Sum(i => i.ItemInventory.TotalNumItems) > 0, "what did not fit stays on the floor");
            Assert.Equal(40, MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_steel"));

            // Food is no longer allowed in the crate: the hauler takes it out again.
            Assert.True(storage.ItemInventory.HasItem("food_ration"));
            Game.Do("click " + Eco.Hud + "TopBar/GameSpeed/SpeedPause");
            Eco.ClickEntity(crate);
            Game.Do("click " + Eco.EntitySection("Inventory") + "SectionItemButton(Clone)");
            Eco.WaitFor(Filter + "Buttons/ApplyButton");
            Game.Do("click " + Filter + "SectionContent/UISectionV2(Clone)/Container/UISectionItemToggleListGroup(Clone)[1]/HeaderToggle");
            Game.Do("click " + Filter + "Buttons/ApplyButton");
            Assert.False(storage.IsItemAllowed("food_ration"));
            Game.Do("click " + Eco.Hud + "TopBar/GameSpeed/SpeedHyper");
            for (int i = 0; i < 40 && storage.ItemInventory.HasItem("food_ration"); i++) GameHost.Frames(30);
            Assert.False(storage.ItemInventory.HasItem("food_ration"));
        }

        private const string Contents = Eco.Win + "ui_wincanistercontents(Clone)/";
        private const string DiscList = Eco.Win + "ui_facilitymanagement(Clone)/Mask/Sections/Discoveries/";
        private const string DiscGroup = DiscList + "DiscoveryList/SectionContent/UISectionListGroup(Clone)[0]/";  // with debug on, every group shows

        // Tech canisters, dug out of the rock, roll their loot table (two rounds among items, research points and the facility
        // records discovery group); the contents window lists what was rolled, which lands on the floor, in the research
        // points and in the discoveries. A discovery counts as new on the HUD until it is read in the discoveries window.
        [Fact]
        public void TechCanisterLootFindsADiscoveryThatStaysNewUntilRead()
        {
            Utilities.NewWorldAutoBuild();
            Eco.WithDebugWindow(() => Game.Do("click " + Eco.Debug + "UISectionV2(Clone)[0]/Container/SectionItemButton(Clone)"));
            Game.Do("click " + Eco.Hud + "TopBar/GameSpeed/SpeedNormal");
            GDLootTable table = MF.Core.GM.DB.FindDataByType<GDLootTable>("ltable_tech_canister");
            GDDiscoveryItem found = null;
            int points = 0;
            foreach (EStructure canister in MF.Core.GM.WorldMgr.Entities.Values.OfType<EStructure>().Where(e => e.Name == "tech_cannister")
                .OrderBy(e => Vector3.Distance(e.Transform.Position, MF.Core.GM.FacilityCamera.ViewPosition)).ToList())
            {
                var before = table.Items.ToDictionary(e => e.ItemId, e => MF.Core.GM.InventoryMgr.ItemQuantityInWorld(e.ItemId));
                Utilities.Mine(Utilities.Offset(canister.PrimaryCell, -1, -1), Utilities.Offset(canister.PrimaryCell, 1, 1));  // canisters lie in the rock
                Eco.OpenCanister(canister);
                GameHost.Frames(5);  // the world's item counts take a frame an item
                var rolled = Game.Screen().Where(l => l.StartsWith(Contents + "ItemGrid/Cells/") && l.Contains(": button \"x")).ToList();
                Assert.InRange(rolled.Count, 1, 2);
                foreach (string line in rolled)
                {
                    int count = int.Parse(line.Split('"')[1].Substring(1));
                    string icon = Value(line.Substring(0, line.IndexOf(": ")) + "/Icon").Substring("image ".Length);
                    GDLootTable.LootItem entry = table.Items.FirstOrDefault(e => MF.Core.GM.DB.FindGameData(e.ItemId).SpriteIcon.name == icon);
                    Assert.True(entry != null, icon + " is no entry of the table");
                    if (MF.Core.GM.DB.FindGameData(entry.ItemId) is GDDiscoveryGroup group)
                    {
                        // a discovery of the group (shown with the group's icon), found and new (two when the group is rolled twice)
                        var news = MF.Core.GM.DiscoveryMgr.GetDiscoveryItemsInGroup(group).Where(d => d.IsNew).ToList();
                        Assert.Equal(news.Count, rolled.Count(r => Value(r.Substring(0, r.IndexOf(": ")) + "/Icon") == "image " + icon));
                        found = news[0];
                        continue;
                    }
                    Assert.Equal(0, count % entry.Count);
                    if (entry.ItemId == "currency_research") points += count;
                    else Assert.Equal(before[entry.ItemId] + count, MF.Core.GM.InventoryMgr.ItemQuantityInWorld(entry.ItemId));
                }
                Assert.Equal("text \"" + points + "\"", Value(Points));
                if (found != null) break;
                Game.Do("click " + Contents + "OkButton");
            }
            Assert.True(found != null, "no tech canister held a discovery");
            int newCount = MF.Core.GM.DiscoveryMgr.DiscoveryGroups.Sum(g => MF.Core.GM.DiscoveryMgr.GetDiscoveryItemsInGroup(g).Count(d => d.IsNew));
            Assert.Equal("button \"" + newCount + "\"", Value(Eco.Hud + "LeftButtons/DiscoveriesButton"));

            // The contents window leads to the discoveries: the group shows the new find until it is read.
            Game.Do("click " + Contents + "DiscoveriesButton");
            Eco.WaitFor(DiscGroup + "Header");
            Eco.CloseTips();
            Assert.Null(Game.Line(Contents));
            Game.Do("click " + DiscGroup + "Header");
            string item = Eco.PathOf(DiscGroup + "Container/", "/Label: text \"" + found.DisplayName + "\"").Replace("/Label", "");
            Assert.NotNull(Game.Line(item + "/NewIndicator"));
            Assert.Equal("image IconDiscoveries", Value(item + "/Icon"));
            Game.Do("click " + item);
            Assert.Equal("text \"" + found.DisplayName + "\"", Value(DiscList + "DiscoveryInfo/HeaderLabel"));
            Assert.Null(Game.Line(item + "/NewIndicator"));
            Assert.Equal(newCount == 1 ? "button" : "button \"" + (newCount - 1) + "\"", Value(Eco.Hud + "LeftButtons/DiscoveriesButton"));
            Assert.True(MF.Core.GM.DiscoveryMgr.IsFound(found));
        }

        // Research points stop at the starting cap (300), with a notice; a powered data server raises the cap by 200, and the
        // HUD shows no more than the starting cap again once its power goes.
        [Fact]
        public void PoweredDataServerRaisesTheResearchPointCap()
        {
            Utilities.NewWorldAutoBuild();
            Eco.AddResearchPoints(13);
            Assert.Equal("text \"300\"", Value(Points));
            Assert.Equal("text \"Research Points has reached its cap. Build data servers to store more.\"", Value(Eco.Hud + "NoticePanel/NoticeButtonTemplate(Clone)/Text"));

            Cell vent = Utilities.Vent();
            Cell next = Utilities.Offset(vent, 1, 0);
            Utilities.Place("uisc_power", "geothermal_generator", vent, vent);
            Utilities.Place("uisc_science", "data_server", next, next);
            Utilities.Place("uisc_power", "power_conduit", vent, next);
            Game.Do("click " + Eco.Hud + "TopBar/GameSpeed/SpeedNormal");
            Game.Do("frames 30");
            Eco.AddResearchPoints(6);
            Assert.Equal("text \"450\"", Value(Points));
            Eco.AddResearchPoints(4);
            Assert.Equal("text \"500\"", Value(Points));

            Utilities.Deconstruct("DeconStructure", vent, vent);
            Game.Do("frames 90");
            Assert.Equal("text \"300\"", Value(Points));
        }

        private const string Tip = Eco.Win + "ui_tipwindow(Clone)/";
        private const string FacMgr = Eco.Win + "ui_facilitymanagement(Clone)/";

        // The tips shown and "Hide All" on a tip window are kept as global facts (as are the stories played), saved
        // with the game: loading a game brings back its facts and drops those set since.
        [Fact]
        public void LoadingAGameBringsBackItsTipFacts()
        {
            Eco.Play();
            Game.Do("click " + Eco.Hud + "LeftButtons/ResearchButton");
            Eco.WaitFor(Tip + "CloseBtn");
            Game.Do("click " + Tip + "CloseBtn");
            Game.Do("click " + FacMgr + "CloseButton");
            Shell.Save("facts");

            Game.Do("click " + Eco.Hud + "LeftButtons/DiscoveriesButton");
            Eco.WaitFor(Tip + "CloseBtn");
            Game.Do("click " + Tip + "HideAllToggle");
            Game.Do("click " + Tip + "CloseBtn");
            Game.Do("click " + FacMgr + "CloseButton");
            Assert.True(MF.Core.GM.GameFacts.GetValue<bool>(GLookup.FACTID_HIDEALLTIPS));

            Shell.LoadNewestSave();
            Assert.Equal(1, MF.Core.GM.GameFacts.GetValue<int>(GLookup.FACTID_PREFIX_STORYCOMPLETECOUNT + ".cs_intro_01"));

            // the research tip was shown in the saved game; the discoveries tip was not, nor were tips hidden
            Game.Do("click " + Eco.Hud + "LeftButtons/ResearchButton");
            GameHost.Frames(30);
            Assert.NotNull(Game.Line(FacMgr + "Mask/Sections/Research/"));
            Assert.Null(Game.Line(Tip));
            Game.Do("click " + Eco.Hud + "LeftButtons/DiscoveriesButton");
            Assert.Equal("text \"Discoveries\"", Value(Tip + "HeaderLabel"));
        }

        private const string Order = Eco.Win + "ModalBackground(Clone)/ui_winmanagecraftqueueitemV2(Clone)/";
        private const string OrderItems = Order + "SectionContent/UISectionV2(Clone)/Container/";

        // An order "craft until I have 1 repair kit" placed in a workbench's window is crafted by an engineer from
        // the supply canister's steel and copper; with one kit in the facility the order stays queued and no more are made.
        // An order of an amount is crafted and then removed, with a notice.
        [Fact]
        public void EngineerCraftsAWorkbenchOrderUntilTheFacilityHasTheAmount()
        {
            Eco.Play();
            Eco.EnableAutoBuild();
            EStructure canister = Eco.Find<EStructure>("start_supply_cannister");
            Eco.OpenCanister(canister);
            Game.Do("click " + Eco.Win + "ui_wincanistercontents(Clone)/OkButton");
            EStructure bench = Eco.BuildNear<EStructure>(canister, 4, 2, "workbench", 3);
            Eco.ClickEntity(bench);
            Game.Do("click " + Eco.EntitySection("Crafting") + "UISectionItemHGroup(Clone)/SectionItemButton(Clone)");
            Eco.WaitFor(Order + "Buttons/ApplyButton");
            Assert.Equal("dropdown \"x1 Repair Kit\" of [x1 Repair Kit]", Value(OrderItems + "SectionItemDropdown(Clone)[1]/Dropdown"));
            Game.Do("choose " + OrderItems + "SectionItemDropdown(Clone)[2]/Dropdown 1");
            Game.Do("click " + OrderItems + "UISectionItemSpinner(Clone)/IncrementBtn");
            Game.Do("click " + Order + "Buttons/ApplyButton");
            Assert.Null(Game.Line(Order));
            string queued = Eco.EntitySection("Crafting") + "UISectionCraftQueueItem(Clone)/";
            Assert.Equal("image repair_kit", Value(queued + "OutputItemBtn/Icon"));

            Eco.WakeColonist();
            Eco.SetJobRoles("Engineer", "Hauler", "None");
            Game.Do("click " + Eco.Hud + "TopBar/GameSpeed/SpeedHyper");
            for (int i = 0; i < 90 && MF.Core.GM.InventoryMgr.ItemQuantityInWorld("repair_kit") < 1; i++) GameHost.Frames(30);
            Assert.Equal(1, MF.Core.GM.InventoryMgr.ItemQuantityInWorld("repair_kit"));
            Assert.Equal(38, MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_steel"));
            Assert.Equal(9, MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_copper"));

            GameHost.Frames(300);
            Assert.Equal(1, MF.Core.GM.InventoryMgr.ItemQuantityInWorld("repair_kit"));
            Assert.Single(bench.FindComponent<CCraftQueue>().RecipeQueue);

            // An order of an amount (one more kit) is crafted, then leaves the queue with a notice.
            Game.Do("click " + Eco.Hud + "TopBar/GameSpeed/SpeedPause");
            Eco.ClickEntity(bench);
            Game.Do("click " + Eco.EntitySection("Crafting") + "UISectionItemHGroup(Clone)/SectionItemButton(Clone)");
            Eco.WaitFor(Order + "Buttons/ApplyButton");
            Game.Do("click " + OrderItems + "UISectionItemSpinner(Clone)/IncrementBtn");
            Game.Do("click " + Order + "Buttons/ApplyButton");
            Assert.Equal(2, bench.FindComponent<CCraftQueue>().RecipeQueue.Count);
            Game.Do("click " + Eco.Hud + "TopBar/GameSpeed/SpeedHyper");
            for (int i = 0; i < 90 && MF.Core.GM.InventoryMgr.ItemQuantityInWorld("repair_kit") < 2; i++) GameHost.Frames(30);
            Assert.Equal(2, MF.Core.GM.InventoryMgr.ItemQuantityInWorld("repair_kit"));
            Assert.Equal(CraftQueueItemType.CraftIfBelow, Assert.Single(bench.FindComponent<CCraftQueue>().RecipeQueue).Type);
            Assert.Contains(Game.Screen(), l => l.StartsWith(Eco.Hud + "NoticePanel/") && l.EndsWith("text \"Workbench finished crafting Repair Kit.\""));
        }

        private const string Chooser = Eco.Win + "ModalBackground(Clone)[1]/ui_itemchooser(Clone)/";

        // Each production station offers the recipes of its own group; the bio refiner's fish
        // food takes organic matter or biowaste, chosen in the item chooser. The bio refiner needs power to craft: unpowered, it
        // shows the no-power icon and its engineer leaves the order alone, while the smelter needs none; powered by a solar
        // panel once the sun is up, it gets the order crafted, as does a tech printer on the panel (by a colonist
        // whose roles are Engineer, Hauler and Cook). The smelter smelts iron ore into steel.
        [Fact]
        public void ProductionStationsOfferTheirRecipesAndTheBioRefinerNeedsPower()
        {
            Eco.Play();
            Eco.EnableAutoBuild();
            EStructure canister = Eco.Find<EStructure>("start_supply_cannister");
            Eco.OpenCanister(canister);
            Game.Do("click " + Eco.Win + "ui_wincanistercontents(Clone)/OkButton");
            ESmelter smelter = Eco.BuildNear<ESmelter>(canister, 4, 1, "smelter", 3);
            EStructure refiner = Eco.BuildNear<EStructure>(canister, 4, 0, "bio_refiner", 5);

            Eco.ClickEntity(smelter);
            Game.Do("click " + Eco.EntitySection("Crafting") + "UISectionItemHGroup(Clone)/SectionItemButton(Clone)");
            Eco.WaitFor(Order + "Buttons/CancelButton");
            Assert.Equal("dropdown \"x1 Steel\" of [x1 Steel|x1 Copper|x1 Glass]", Value(OrderItems + "SectionItemDropdown(Clone)[1]/Dropdown"));
            Assert.True(GenUtil.IsEntityOperational(smelter), "the smelter works without power");
            Game.Do("click " + Order + "Buttons/CancelButton");

            Eco.ClickEntity(refiner);
            Assert.Contains(Game.Screen(), l => l.StartsWith(Eco.EntitySection("Power")) && l.EndsWith("text \"Using 0W of 40W\""));
            Assert.Contains("IconPower", Utilities.HoverIcons(refiner));
            Game.Do("click " + Eco.EntitySection("Crafting") + "UISectionItemHGroup(Clone)/SectionItemButton(Clone)");
            Eco.WaitFor(Order + "Buttons/ApplyButton");
            Assert.Equal("dropdown \"x1 Resin\" of [x1 Resin|x2 Fish Food|x2 Bait]", Value(OrderItems + "SectionItemDropdown(Clone)[1]/Dropdown"));
            Game.Do("choose " + OrderItems + "SectionItemDropdown(Clone)[1]/Dropdown 1");
            string ingredient = OrderItems + "UISectionItemGrid(Clone)/Grid/UISectionItemEntityItemQty(Clone)";
            Assert.Equal("image IconQuestionMark", Value(ingredient + "/Icon"));
            Game.Do("click " + ingredient);
            Eco.WaitFor(Chooser + "Buttons/CloseButton");
            string choices = Chooser + "SectionContent/UISectionV2(Clone)/Container/UISectionItemGrid(Clone)/Grid/UISectionItemEntityItemQty(Clone)";
            Assert.Equal("image res_organics", Value(choices + "[0]/Icon"));
            Assert.Equal("image res_biowaste", Value(choices + "[1]/Icon"));
            Game.Do("click " + choices + "[0]");
            Assert.Null(Game.Line(Chooser));
            Assert.Equal("image res_organics", Value(ingredient + "/Icon"));
            Game.Do("click " + OrderItems + "UISectionItemSpinner(Clone)/IncrementBtn");
            Game.Do("click " + Order + "Buttons/ApplyButton");
            string queued = Eco.EntitySection("Crafting") + "UISectionCraftQueueItem(Clone)/";
            Assert.Equal("image res_fishfood", Value(queued + "OutputItemBtn/Icon"));
            Assert.Equal("image res_organics", Value(queued + "Ingredients/UISectionItemEntityItemQty(Clone)/Icon"));

            // A tech printer south-east of the refiner with an order of tech (the canister's copper and resin), and an
            // order of that resin at the refiner, for a colonist whose roles are Engineer, Hauler and Cook.
            Planet.DebugOptions("Ignore Required Research");
            Cell at = refiner.PrimaryCell, panel = Utilities.Offset(at, -2, 0), printerAt = Utilities.Offset(at, 2, -1);
            Utilities.Place("uisc_production", "tech_printer", printerAt, printerAt);
            GameEntity printer = printerAt.FindGameEntity("tech_printer");
            foreach (GameEntity station in new[] { refiner, printer })
            {
                Eco.ClickEntity(station);
                Game.Do("click " + Eco.EntitySection("Crafting") + "UISectionItemHGroup(Clone)/SectionItemButton(Clone)");
                Eco.WaitFor(Order + "Buttons/ApplyButton");
                Game.Do("click " + OrderItems + "UISectionItemSpinner(Clone)/IncrementBtn");
                Game.Do("click " + Order + "Buttons/ApplyButton");
            }
            int tech = MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_tech");

            Eco.WakeColonist();
            Eco.SetJobRoles("Engineer", "Hauler", "Cook");
            Game.Do("click " + Eco.Hud + "TopBar/GameSpeed/SpeedHyper");
            GameHost.Frames(600);
            Assert.False(GenUtil.IsEntityOperational(refiner) || GenUtil.IsEntityOperational(printer));
            Assert.Equal(0, MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_fishfood"));
            Assert.Equal(10, MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_organics"));

            // A solar panel two cells from the refiner (its model stands over the cell beside it) and conduits to the refiner
            // and the printer: while the sun gives power, the colonist crafts the three orders (the slow tech may take into the
            // next day) and the queues empty.
            Utilities.Place("uisc_power", "solar_panel", panel, panel);
            Utilities.Place("uisc_power", "power_conduit", panel, Utilities.Offset(at, 2, 0));
            Utilities.Place("uisc_power", "power_conduit", printerAt, printerAt);
            Game.Do("click " + Eco.Hud + "TopBar/GameSpeed/SpeedHyper");
            for (int i = 0; i < 600 && !GenUtil.IsEntityOperational(refiner); i++) UnityEngine.StandIn.Engine.Step(0.1f);
            Assert.True(GenUtil.IsEntityOperational(refiner));
            for (int i = 0; i < 600 && MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_tech") == tech; i++) GameHost.Frames(30);
            Assert.Equal(2, MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_fishfood"));
            Assert.Equal(tech + 1, MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_tech"));
            Assert.Empty(refiner.FindComponent<CCraftQueue>().RecipeQueue);
            Assert.Empty(printer.FindComponent<CCraftQueue>().RecipeQueue);
            Assert.DoesNotContain(Game.Screen(), l => l.StartsWith(queued));

            // Iron ore (F3's Spawn Items drops it at an elevator) and the canister's coal are smelted into steel on the
            // smelter's order.
            Planet.BuildElevator();
            Planet.SpawnItems("Resources", "Iron Ore", "Spawn 10x");
            int steel = MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_steel");
            Eco.ClickEntity(smelter);
            Game.Do("click " + Eco.EntitySection("Crafting") + "UISectionItemHGroup(Clone)/SectionItemButton(Clone)");
            Eco.WaitFor(Order + "Buttons/ApplyButton");
            Game.Do("click " + OrderItems + "UISectionItemSpinner(Clone)/IncrementBtn");
            Game.Do("click " + Order + "Buttons/ApplyButton");
            Game.Do("click " + Eco.Hud + "TopBar/GameSpeed/SpeedHyper");
            for (int i = 0; i < 100 && MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_steel") == steel; i++) GameHost.Frames(30);
            GameHost.Frames(30);
            Assert.Equal(steel + 1, MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_steel"));
            Assert.True(MF.Core.GM.InventoryMgr.ItemQuantityInWorld("res_ironore") <= 8);
            Assert.Empty(smelter.FindComponent<CCraftQueue>().RecipeQueue);
        }

        private static string Value(string path)
        {
            string line = Game.Line(path + ": ");
            Assert.True(line != null, "not on screen: " + path + "\n" + string.Join("\n", Game.Screen().FindAll(l => l.StartsWith(path.Substring(0, path.LastIndexOf('/'))))));
            return line.Substring(path.Length + 2);
        }
    }
}
