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
        // The new-game window shows a random word as seed, a preview map with the start marker, and starts the
        // world with the size, scenario and seed the player picked.
        [Fact]
        public void NewGameWindowStartsTheWorldWithThePickedSizeScenarioAndSeed()
        {
            Game.Boot();
            Game.Do("click " + Game.MainMenu + "NewGameBtn");
            UIWinNewGame window = GameObject.Find("Canvas/UIWinContainer/ui_newgameV2(Clone)").GetComponent<UIWinNewGame>();
            Assert.Equal(512, window.MapImage.texture.width);
            Assert.True(window.StartPositionMarker.activeSelf);
            // the marker stands on the preview where the player starts
            GDFacilityGen previewed = (GDFacilityGen)typeof(UIWinNewGame).GetField("_facilityGenerator", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);
            Vector3[] corners = new Vector3[4];
            window.MapImage.rectTransform.GetWorldCorners(corners);
            Vector3 marker = window.StartPositionMarker.transform.position;
            Assert.Equal(previewed.CameraStartPosition.x / previewed.MapData.Size.x, (marker.x - corners[0].x) / (corners[2].x - corners[0].x), 0.001);
            Assert.Equal(previewed.CameraStartPosition.z / previewed.MapData.Size.y, (marker.y - corners[0].y) / (corners[2].y - corners[0].y), 0.001);
            string word = Game.Line(WorldHelpers.SeedInput);
            Game.Do("click " + WorldHelpers.NewGameSection + "UISectionItemHGroup(Clone)/SectionItemButton(Clone)");
            Assert.NotEqual(word, Game.Line(WorldHelpers.SeedInput));

            WorldHelpers.StartNewGame("duck", size: 1, scenario: 1);

            FaciltyData facility = GM.WorldMgr.GetFacility();
            Assert.Equal(new IntVec2(100, 100), facility.Size);
            Assert.Equal("wsettings_hard", GM.WorldMgr.WorldSettings.Name);
            Assert.Equal("duck", GM.WorldMgr.GameSeedStr);
            GDWorldSettings hard = GM.WorldMgr.WorldSettings;
            Assert.Equal(hard.NumStartingCapsules + hard.NumMissingCapsules, WorldHelpers.FacilityEntities("stasis_capsule").Count);

            // the hard scenario limits job roles to what the colonist's attributes allow
            List<GDJobRole> roles = GM.DB.FindAllOfType<GDJobRole>();
            List<GDColonist> sleepers = WorldHelpers.FacilityEntities("stasis_capsule").Select(c => c.FindComponent<CStasisCapsule>().ColonistToSpawn).ToList();
            Assert.Contains(sleepers, c => roles.Any(r => !r.CanBeAssignedTo(c)));
            foreach (GDColonist sleeper in sleepers)
                foreach (GDJobRole role in roles)
                    Assert.Equal(role.MinSkills.All(s => sleeper.FindAttribute(s.Key).Current >= s.Value), role.CanBeAssignedTo(sleeper));

            // and its research points stop at its research cap (200)
            Eco.AddResearchPoints(13);
            string points = Eco.Hud + "TopBar/Currencies/List/CurrencyTemplate(Clone)/Count";
            Assert.Equal(points + ": text \"200\"", Game.Line(points));
        }

        // Rule: the seed and the size alone make the facility: the same seed gives the same map again, another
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
    

        // Every facility generator of the data (the new-game window lists them with debug on) builds a facility
        // to play: every cell has its ground, and the start objects stand where the player can reach them: the
        // elevator (not Ruins3), the supply canister, the stasis capsules and inactive robots the scenario asks for
        // (Flat places none), the bio refiner, and the generator with its power conduits (Ruins and Ruins2).
        [Theory]
        [InlineData(0, "worldgen_ruins")]
        [InlineData(1, "worldgen_ruins2")]
        [InlineData(2, "worldgen_ruins3")]
        [InlineData(3, "worldgen_flat")]
        public void EveryGeneratorBuildsAFacilityToPlay(int generator, string id)
        {
            Game.Boot();
            WorldHelpers.EnableDebug();
            WorldHelpers.StartNewGame("spoon", generator: generator);

            Assert.Equal(id, GM.WorldMgr.GetWorldGenerator().Name);
            FaciltyData facility = GM.WorldMgr.GetFacility();
            Assert.All(facility.CellsFlat, c => Assert.Single(c.GetCellLayer(Enums.ECellLayer.Ground).Entities));
            GDWorldSettings settings = GM.WorldMgr.WorldSettings;
            System.Func<string, int> count = name => WorldHelpers.FacilityEntities(name).Count;

            Assert.Equal(id == "worldgen_ruins3" ? 0 : 1, count("elevator"));
            Assert.Equal(1, count("start_supply_cannister"));
            int capsules = id == "worldgen_flat" ? 0 : settings.NumMissingCapsules + (id == "worldgen_ruins3" ? settings.NumStartingCapsules : 0);
            int robots = id == "worldgen_flat" ? 0 : settings.NumMissingRobots + (id == "worldgen_ruins3" ? settings.NumStartingRobots : 0);
            Assert.Equal(capsules, count("stasis_capsule"));
            Assert.Equal(robots, count("inactive_robot"));
            bool powered = id == "worldgen_ruins" || id == "worldgen_ruins2";
            Assert.Equal(id == "worldgen_ruins3" ? 0 : 1, count("bio_refiner"));
            Assert.Equal(powered ? 1 : 0, count("power_generator"));
            if (powered)
                Assert.True(count("power_conduit") >= 2);

            // what the player starts with is in the explored start area
            GameEntity canister = WorldHelpers.FacilityEntities("start_supply_cannister")[0];
            Assert.True(GM.WorldMgr.IsExplored(canister.PrimaryCell));
        }

        // The facility is built cell by cell from the generator's map: each cell holds the map's entities, the
        // explored ones shown by their models under the cell's object; the colonists' walk graph follows the cells'
        // walkability, also when a wall goes (debug auto deconstruct, through the HUD's deconstruct button).
        [Fact]
        public void FacilityIsBuiltFromTheMapAndTheWalkGraphFollowsTheCells()
        {
            Game.NewWorld("mercury");
            WorldHelpers.DismissIntro();

            FaciltyData facility = GM.WorldMgr.GetFacility();
            WorldGen.WorldGenData map = GM.WorldMgr.GetWorldGenerator().MapData;
            foreach (Cell cell in facility.CellsFlat)
            {
                List<GameEntity> entities = cell.Layers.SelectMany(l => l.Entities).ToList();
                foreach (WorldGen.WorldGenEntity planned in map[cell.GridPosition.x, cell.GridPosition.y].CellEntities)
                    Assert.Contains(entities, e => e.Name == planned.entityID);
                if (GM.WorldMgr.IsExplored(cell))
                {
                    Assert.Contains(entities, e => e.Visible);
                    Assert.All(entities.Where(e => e.Visible), e => Assert.True(e.GameObjectComp.GameObject.transform.IsChildOf(e.PrimaryCell.CellGameObject.transform)));
                }
            }
            Assert.Equal(0, WorldHelpers.WalkGraphMismatches());

            WorldHelpers.EnableDebug();
            Game.Do("key F3");
            Game.Do("click " + WorldHelpers.Debug + "UISectionV2(Clone)[0]/Container/UISectionItemToggle(Clone)[5]");
            Game.Do("key F3");
            Vector3 view = GM.FacilityCamera.transform.position;
            Cell wall = facility.CellsFlat.Where(c => c.FindGameEntity("wall_debris") != null && GM.WorldMgr.IsExplored(c))
                .OrderBy(c => (c.WorldPosition - view).sqrMagnitude).First();
            Assert.False(wall.IsWalkable());
            Game.Do("click Canvas/ui_gamehud(Clone)/BottomBar/DeconstructButton");
            WorldHelpers.ClickWorld(wall.GridPosition.x, 0f, wall.GridPosition.y);
            Assert.Null(wall.FindGameEntity("wall_debris"));
            Assert.True(wall.IsWalkable());
            Assert.Equal(0, WorldHelpers.WalkGraphMismatches());
        }

        // The planet (300x160 hexes) is built from the seed with its biomes, rivers, resource deposits and points
        // of interest, and the facility on a land tile, explored around it.
        [Fact]
        public void PlanetIsBuiltWithBiomesRiversResourcesAndPointsOfInterest()
        {
            Game.NewWorld("mercury");

            PlanetMap planet = GM.PlanetMap;
            Assert.Equal(300 * 160, planet.TilesList.Count);
            Assert.All(planet.TilesList, t => Assert.NotNull(t.Biome));
            Assert.True(planet.TilesList.Select(t => t.Biome.Name).Distinct().Count() >= 6);
            Assert.Contains(planet.TilesList, t => t.IsWater);
            Assert.Contains(planet.TilesList, t => t.IsMountain);
            Assert.NotEmpty(planet.Builder.RiversList);
            Assert.All(planet.Builder.RiversList.SelectMany(r => r.RiverTiles), t => Assert.True(t.hasRiver));
            foreach (GDPlanetResource resource in GM.DB.FindAllOfType<GDPlanetResource>())
                Assert.Contains(resource.Name, planet.SpawnedResources);
            foreach (GDMapPOI poi in GM.DB.FindAllOfType<GDMapPOI>())
                Assert.Contains(poi.Name, planet.SpawnedPOIs);
            Assert.Equal(GM.DB.FindAllOfType<GDMapPOI>().Sum(p => p.NumToSpawn), planet.SurfacePOIs.Count);

            PlanetMapTile home = planet.FacilityTile;
            Assert.False(home.IsWater || home.IsMountain);
            Assert.Contains(planet.FacilityEntity, home.Entities);
            Assert.True(home.Explored);
            Assert.All(home.Neighbors.Where(n => n != null), n => Assert.True(n.Explored));
        }

        // What the player starts with, in the explored start area: the supply canister opens to its contents,
        // a stasis capsule opens to its colonist, an inactive robot wakes to a robot.
        [Fact]
        public void SupplyCanisterOpensAndCapsulesAndRobotsWakeToColonists()
        {
            Game.NewWorld("mercury");
            WorldHelpers.DismissIntro();

            GameEntity canister = WorldHelpers.FacilityEntities("start_supply_cannister")[0];
            Cell canisterCell = canister.PrimaryCell;
            WorldHelpers.ClickEntity(canister);
            WorldHelpers.ClickButton("Open");
            for (int i = 0; i < 120 && !canister.Destroyed; i++) GameHost.Frames(1);
            GameHost.Frames(2);
            Assert.True(canister.Destroyed);
            string contents = "Canvas/UIWinContainer/ui_wincanistercontents(Clone)/";
            Assert.StartsWith(contents + "Header: text \"Supply Canister\"", Game.Line(contents + "Header"));
            Assert.NotNull(Game.Line(contents + "ItemGrid/Cells/UISectionItemEntityItemQty(Clone)"));
            Assert.NotNull(canisterCell.GetCellLayer(Enums.ECellLayer.Item).Entities.FirstOrDefault());
            Game.Do("click " + contents + "OkButton");

            GameEntity capsule = WorldHelpers.FacilityEntities("stasis_capsule").First(e => GM.WorldMgr.IsExplored(e.PrimaryCell));
            string sleeper = capsule.FindComponent<CStasisCapsule>().ColonistToSpawn.ColonistName;
            WorldHelpers.ClickEntity(capsule);
            Assert.NotNull(Game.Screen().FirstOrDefault(l => l.EndsWith("text \"Name: " + sleeper + "\"")));
            WorldHelpers.ClickButton("Open Capsule");
            for (int i = 0; i < 300 && GM.ColonistMgr.Colonists.Count == 0; i++) GameHost.Frames(1);
            Assert.True(capsule.FindComponent<CStasisCapsule>().Opened);
            GDColonist woken = Assert.Single(GM.ColonistMgr.Colonists);
            Assert.Equal(sleeper, woken.ColonistName);
            Assert.True(woken.ColonistEntity.PrimaryCell.IsWalkable());

            GameEntity robot = WorldHelpers.FacilityEntities("inactive_robot").First(e => GM.WorldMgr.IsExplored(e.PrimaryCell));
            WorldHelpers.ClickEntity(robot);
            WorldHelpers.ClickButton("Activate");
            GameHost.Frames(10);
            Assert.True(robot.Destroyed);
            Assert.Equal(2, GM.ColonistMgr.Colonists.Count);
            Assert.Equal("cgrp_robot", GM.ColonistMgr.Colonists[1].Group.Name);
        }

        // The fog of war hides the unexplored facility, on the HUD minimap too; what a colonist sees as it walks
        // is explored and cleared on both, and the colonist shows as a dot on the minimap; the planet minimap shows only
        // explored tiles; a click on the facility minimap moves the view there; debug "Explore All" clears everything.
        [Fact]
        public void FogOfWarAndMinimapsShowWhatIsExplored()
        {
            Game.NewWorld("mercury");
            WorldHelpers.DismissIntro();

            FaciltyData facility = GM.WorldMgr.GetFacility();
            Texture2D minimap = facility.MiniMapTexture.GetTexture();
            Assert.Same(minimap, GameObject.Find("Canvas/ui_gamehud(Clone)/Minimap/MinimapMask/MinimapImage").GetComponent<UnityEngine.UI.RawImage>().texture);
            Texture2D fog = (Texture2D)GameObject.Find("FogOfWar").GetComponent<MeshRenderer>().material.mainTexture;
            Assert.Contains(facility.CellsFlat, c => !GM.WorldMgr.IsExplored(c));
            foreach (Cell c in facility.CellsFlat)
            {
                bool explored = GM.WorldMgr.IsExplored(c);
                Assert.Equal(explored, fog.GetPixel(c.GridPosition.x, c.GridPosition.y).a == 0f);
                if (!explored && !c.Neighbors.Any(n => n != null && GM.WorldMgr.IsExplored(n)))
                    Assert.Equal(GColors.MinimapHidden, minimap.GetPixel(c.GridPosition.x, c.GridPosition.y));
            }

            PlanetMap planet = GM.PlanetMap;
            Assert.All(planet.TilesList, t => Assert.Equal(t.Explored, planet.MapTexture.GetPixel(t.X, t.Y) != Color.black));

            // a woken colonist explores the cells it sees as it walks about, and shows as a dot on the minimap
            GameEntity capsule = WorldHelpers.FacilityEntities("stasis_capsule").First(e => GM.WorldMgr.IsExplored(e.PrimaryCell));
            WorldHelpers.ClickEntity(capsule);
            WorldHelpers.ClickButton("Open Capsule");
            for (int i = 0; i < 300 && GM.ColonistMgr.Colonists.Count == 0; i++) GameHost.Frames(1);
            GameEntity colonist = GM.ColonistMgr.Colonists[0].ColonistEntity;
            HashSet<Cell> seen = new HashSet<Cell>(GM.WorldMgr.ExploredFacilityCells);
            Game.Do("click Canvas/ui_gamehud(Clone)/TopBar/GameSpeed/SpeedHyper");
            for (int i = 0; i < 60 && GM.WorldMgr.ExploredFacilityCells.Count == seen.Count; i++) GameHost.Frames(30);
            Game.Do("click Canvas/ui_gamehud(Clone)/TopBar/GameSpeed/SpeedPause");
            GameHost.Frames(30);
            List<Cell> found = GM.WorldMgr.ExploredFacilityCells.Where(c => !seen.Contains(c)).ToList();
            Assert.NotEmpty(found);
            Assert.All(found, c => Assert.True(fog.GetPixel(c.GridPosition.x, c.GridPosition.y).a == 0f && minimap.GetPixel(c.GridPosition.x, c.GridPosition.y) != GColors.MinimapHidden));
            UIMinimapEntityDot dot = Assert.Single(Object.FindObjectsOfType<UIMinimapEntityDot>());
            Vector3 at = colonist.Transform.Position;
            Assert.Equal(at.x / facility.Size.x * 200f, dot.transform.localPosition.x, 2);
            Assert.Equal(at.z / facility.Size.y * 200f, dot.transform.localPosition.y, 2);

            WorldHelpers.ClickMinimap(10, 60);
            Assert.Equal(new Vector3(10f, 0f, 60f), GM.FacilityCamera.transform.position);

            WorldHelpers.EnableDebug();
            Game.Do("key F3");
            Game.Do("click " + WorldHelpers.Debug + "UISectionV2(Clone)[0]/Container/SectionItemButton(Clone)");
            Assert.All(facility.CellsFlat, c => Assert.Equal(0f, fog.GetPixel(c.GridPosition.x, c.GridPosition.y).a));
            Assert.DoesNotContain(GColors.MinimapHidden, minimap.GetPixels());
        }

        // F3 opens the debug options (debug enabled in the main menu, a Ruins facility: the spawners need its
        // elevator) on three tabs holding twelve sections, one tab shown at a time: its toggles set the debug flags, Spawn
        // Items drops items at the elevator, Currencies adds research points, Tile Info follows the mouse, and with debug on
        // the X key blows up what is under the mouse (once time runs); F3 closes the window; with auto build a placed wall
        // stands built at once.
        [Fact]
        public void DebugOptionsWindowSetsFlagsSpawnsAndExplodes()
        {
            Game.Boot();
            WorldHelpers.EnableDebug();
            WorldHelpers.StartNewGame("mercury", generator: 0);
            WorldHelpers.DismissIntro();

            Game.Do("key F3");
            string[][] tabs = { new[] { "options", "Build Options", "Resource Usage" },
                new[] { "info", "Info", "Loot Tester", "Num Networks: ", "Calculate", "Tile Info" },
                new[] { "spawners", "Currencies", "Spawn Colonist", "Spawn Items", "Stories", "Trigger Event" } };
            foreach (string[] tab in tabs)
            {
                string tabSections = WorldHelpers.DebugTab(tab[0]);
                List<string> shown = Game.Screen().Where(l => l.StartsWith(WorldHelpers.DebugWin + "TabContents/")).ToList();
                Assert.All(shown, l => Assert.StartsWith(tabSections, l));
                Assert.Equal(tab.Length - 1, shown.Count(l => l.Contains("/Header: ")));
                Assert.All(tab.Skip(1), text => Assert.Contains(shown, l => l.Contains("\"" + text)));
            }
            // Resource Usage lists the recipes taking an item with their ingredients and adds up what they use:
            // coal is one of the two ingredient slots of the iron, copper and glass recipes
            string usage = WorldHelpers.DebugSection("options", "Resource Usage");
            int coal = Planet.Options(usage + "SectionItemDropdown(Clone)/Dropdown").IndexOf(GM.DB.FindDataByType<GDItem>("res_coalore").DisplayName);
            Game.Do("choose " + usage + "SectionItemDropdown(Clone)/Dropdown " + coal);
            List<string> used = Game.Screen().Where(l => l.StartsWith(usage + "SectionItem")).ToList();
            Assert.Contains(used, l => l.EndsWith("text \"Total Used: 3\""));
            Assert.Equal(3, used.Count(l => l.EndsWith("text \"x1 " + GM.DB.FindDataByType<GDItem>("res_coalore").DisplayName + "\"")));
            Assert.Contains(used, l => l.EndsWith("text \"x2 " + GM.DB.FindDataByType<GDItem>("res_ironore").DisplayName + "\""));

            WorldHelpers.DebugTab("options");
            for (int i = 1; i < 6; i++)
                Game.Do("click " + WorldHelpers.Debug + "UISectionV2(Clone)[0]/Container/UISectionItemToggle(Clone)[" + i + "]");
            DebugManager debug = GM.DebugMgr;
            Assert.True(debug.DebugOn && debug.IgnoreRequiredResearch && debug.IgnoreFoundDiscoveries && debug.IgnoreRequiredFloor && debug.AutoBuild && debug.AutoDeconstruct);

            string spawn = WorldHelpers.DebugSection("spawners", "Spawn Items");
            Game.Do("click " + spawn + "UISectionItemHGroup(Clone)/SectionItemButton(Clone)[1]");
            GameEntity elevator = WorldHelpers.FacilityEntities("elevator")[0];
            Cell drop = elevator.Footprint.First(f => f.Value == EFootprintCellType.Walkable).Key;
            EItemContainer pile = (EItemContainer)drop.GetCellLayer(Enums.ECellLayer.Item).Entities.Single();
            Assert.Equal(10, pile.Inventory.ItemInventory.Items.Single(i => GM.DB.FindGameData(i.Key).DisplayName == "Stone").Value);

            Game.Do("click " + WorldHelpers.DebugSection("spawners", "Currencies") + "UISectionItemHGroup(Clone)/SectionItemButton(Clone)[0]");
            Assert.Equal(5, GM.WorldMgr.Currencies.CurrencyAmount("currency_research"));
            Assert.StartsWith("Canvas/ui_gamehud(Clone)/TopBar/Currencies/List/CurrencyTemplate(Clone)/Count: text \"5\"", Game.Line("Canvas/ui_gamehud(Clone)/TopBar/Currencies/List/CurrencyTemplate(Clone)/Count"));

            Game.Do("click Canvas/ui_gamehud(Clone)/TopBar/GameSpeed/SpeedNormal");
            GameEntity refiner = WorldHelpers.FacilityEntities("bio_refiner")[0];
            Vector3 at = refiner.Transform.Position;
            string tileInfo = WorldHelpers.DebugSection("info", "Tile Info");
            Game.Do("mouseworld " + at.x + " 0 " + at.z);
            Assert.NotNull(Game.Screen().FirstOrDefault(l => l.StartsWith(tileInfo) && l.EndsWith("text \"Grid Coords: " + refiner.PrimaryCell.GridPosition.x + ", " + refiner.PrimaryCell.GridPosition.y + "\"")));
            Game.Do("key F3");
            Assert.Null(Game.Line(WorldHelpers.DebugWin));

            float before = ((EStructure)refiner).Durability.Current;
            Game.Do("key X");
            GameHost.Frames(5);
            Assert.True(((EStructure)refiner).Durability.Current < before);

            // auto build: what is placed stands built at once
            Cell open = Build.FindCell(Build.Open);
            Build.PickBuildItem("uisc_structure", "wall_metal");
            Build.Click(open);
            GameEntity wall = Assert.Single(Build.Structures(open));
            Assert.Equal("wall_metal", wall.Name);
            Assert.True(wall.BuildInfo.IsDoneWork());
            Assert.False(open.IsWalkable());
        }

        // Lua in the game's data runs (MoonSharp): the new planet's signal point of interest appears as its
        // spawn condition holds; the intro story's script records that the intro was read, and its redirect reads that
        // fact: replaying the intro from the debug window opens it at its last page.
        [Fact]
        public void LuaScriptsAndConditionsOfTheDataRun()
        {
            Game.NewWorld("mercury");
            Assert.Contains("poi_signal", GM.PlanetMap.SpawnedPOIs);
            Assert.False(GM.GameFacts.HasFact("intro_read"));

            WorldHelpers.DismissIntro();
            Assert.True(GM.GameFacts.GetValue<bool>("intro_read"));

            Game.Do("key F3");
            string stories = WorldHelpers.DebugSection("spawners", "Stories");
            Assert.Contains("dropdown \"cs_intro_01\"", Game.Line(stories + "SectionItemDropdown(Clone)/Dropdown"));
            Game.Do("click " + stories + "SectionItemButton(Clone)");
            Assert.NotNull(Game.Screen().FirstOrDefault(l => l.StartsWith("Canvas/UIWinContainer/ui_storyplayer2(Clone)/") && l.EndsWith("text \"Open the supply canister, find the stasis capsules and wake the survivors.\"")));
        }

        // Rule: the Lua globals follow the game (facts, the story visit and completion counts, discoveries and
        // their groups, research); a list of conditions holds only if each does; a condition that fails to run is false.
        [Fact]
        public void LuaConditionsFollowTheGameState()
        {
            Game.NewWorld("mercury");
            LuaManager lua = GM.LuaMgr;
            string[] conditions = { "StoryPlayedBefore(\"cs_intro_01\")", "StoryCompletedBefore(\"cs_intro_01\")", "facts.intro_read",
                "HasDiscovery(\"disc_crewlog\")", "CompletedDiscoveryGroup(\"dgroup_facility\")", "HasResearched(\"rsch_batteries\")" };
            Assert.All(conditions, c => Assert.False(lua.ConditionsTrue(new[] { c })));
            Assert.True(lua.ConditionsTrue(new[] { "not HasResearched(\"rsch_batteries\")", "facts.intro_read == nil" }));

            WorldHelpers.DismissIntro();
            WorldHelpers.EnableDebug();
            Game.Do("key F3");
            Game.Do("click " + WorldHelpers.Debug + "UISectionV2(Clone)[0]/Container/UISectionItemToggle(Clone)[2]");
            Game.Do("key F3");
            GM.ResearchMgr.PurchaseResearch(GM.DB.FindDataByType<GDResearch>("rsch_batteries"));

            Assert.True(lua.ConditionsTrue(conditions));
            Assert.False(lua.ConditionsTrue(new[] { conditions[0], "HasResearched(\"rsch_geothermal\")" }));
            Assert.False(lua.ConditionsTrue(new[] { "NoSuchFunction()" }));
        }

        // Rule: a new game with the same seed gets the same planet again: the same biome, height, river and
        // surface entity on every tile, the facility on the same tile.
        [Fact]
        public void SameSeedGivesTheSamePlanet()
        {
            System.Func<string> planet = () => GM.PlanetMap.FacilityTile.X + "," + GM.PlanetMap.FacilityTile.Y + ":" + string.Join(";",
                GM.PlanetMap.TilesList.Select(t => t.Biome.Name + "/" + t.Height.ToString("0.###") + "/" + t.hasRiver + "/" + string.Join(",", t.Entities.Select(e => e.Name))));
            Game.NewWorld("mercury");
            string first = planet();
            Game.NewWorld("mercury");
            Assert.Equal(first, planet());
        }
    }
}
