// The story jobs: story player and editor, random facility events, missions, the
// getting-started tasks, the guide, notifications and the facility management window, driven as the player does.
using System;
using System.Linq;
using MercuryFallen.Host;
using MF.Core;
using Xunit;

namespace MercuryFallen.Tests
{
    public class StoryTests
    {
        // After the game-intro text a new world plays the intro story in the story player, which pauses the
        // game; "..." shows the node's next line, a choice enters its node, the last choice ends the story and closes the player.
        [Fact]
        public void IntroStoryPlaysAfterTheIntroTextToItsEnd()
        {
            Stories.NewWorld();
            Assert.Equal("Waking Up", Stories.Text(Stories.Player + "Header"));
            Assert.Equal("The lights flicker on. Somewhere below, a generator coughs back to life.", Stories.StoryLine());
            Assert.Equal(EGameSpeedMode.Paused, GM.TimeMgr.GameSpeedMode);

            Stories.Choose("...");
            Assert.StartsWith("The facility is quiet.", Stories.StoryLine());
            Stories.Choose("Look around");
            Assert.StartsWith("The elevator to the surface is gone;", Stories.StoryLine());
            Stories.Choose("...");
            Stories.Choose("What now?");
            Stories.Choose("...");
            Assert.StartsWith("Then dig, build", Stories.StoryLine());
            Assert.False(GM.GameFacts.HasFact("story_completecount.cs_intro_01"));

            Stories.Choose("Begin");
            Assert.Null(Game.Line(Stories.Player));
            Assert.Equal(1, GM.GameFacts.GetValue<int>("story_completecount.cs_intro_01"));
        }

        private const string TestStory =
            "<GDInfo class=\"GDStory\" name=\"cs_hatch\"><comp class=\"CProperties\"><scope type=\"enum:EStoryType\">World</scope></comp>" +
            "<comp class=\"CStoryNode\" id=\"root\"><line>A hatch in the floor.</line><script>facts[\"hatch_seen\"] = true</script><choice to=\"look\">Look closer</choice></comp>" +
            "<comp class=\"CStoryNode\" id=\"look\"><redirect to=\"known\">facts[\"hatch_seen\"] == true\nStoryCompletedBefore(\"cs_intro_01\")</redirect><redirect to=\"unknown\">true</redirect><line>-</line></comp>" +
            "<comp class=\"CStoryNode\" id=\"unknown\"><line>A strange hatch.</line><choice to=\"--end\">Leave</choice></comp>" +
            "<comp class=\"CStoryNode\" id=\"known\"><line>The hatch from the old plans.</line>" +
            "<action_choice id=\"force\"><action_text>Force it open</action_text><require type=\"Job\" id=\"prof_builder\">14</require></action_choice>" +
            "<action_choice id=\"unbolt\"><action_text>Unbolt it</action_text><require type=\"Job\" id=\"prof_builder\">0</require></action_choice></comp>" +
            "<comp class=\"CStoryNode\" id=\"force.fail\"><line>It does not budge.</line><choice to=\"--end\">Leave</choice></comp>" +
            "<comp class=\"CStoryNode\" id=\"unbolt.success\"><line>Supplies are stored below.</line>" +
            "<result handler=\"SRH_LootTable\"><loot_table>ltable_story_salvage</loot_table></result><choice to=\"--end\">Leave</choice></comp>" +
            "</GDInfo>";

        // Rules: a node's script sets a fact; a redirect goes where its Lua conditions (that fact, the intro story
        // completed) hold, else to the next redirect; an action choice at full risk (job level 14 asked) fails, one with
        // none succeeds and shows its loot result.
        [Fact]
        public void RedirectsFollowTheirLuaConditionsAndActionChoicesTheirRisk()
        {
            Stories.NewWorld(Stories.UserDataWithMod(TestStory));

            Stories.PlayFromDebugWindow("cs_hatch");
            Stories.Choose("Look closer");
            Assert.Equal("A strange hatch.", Stories.StoryLine());
            Assert.True(GM.GameFacts.GetValue<bool>("hatch_seen"));
            Stories.Choose("Leave");

            Stories.FinishIntro();
            Stories.PlayFromDebugWindow("cs_hatch");
            Stories.Choose("Look closer");
            Assert.Equal("The hatch from the old plans.", Stories.StoryLine());
            Stories.Choose("[Builder:14] Force it open");
            Assert.Equal("It does not budge.", Stories.StoryLine());
            Stories.Choose("Leave");

            Stories.PlayFromDebugWindow("cs_hatch");
            Stories.Choose("Look closer");
            Stories.Choose("[Builder:0] Unbolt it");
            Assert.Equal("Supplies are stored below.", Stories.StoryLine());
            Assert.Contains(Game.Screen(), l => l.StartsWith(Stories.Player + "TopSection/SectionContent/UISectionV2(Clone)/Container/UISectionItemGrid(Clone)/Grid/UISectionItemEntityItemQty(Clone)"));
            Stories.Choose("Leave");
            Assert.Null(Game.Line(Stories.Player));
        }

        // Entering the world adds the two starting missions to the facility management window's mission log; a
        // mission's info shows its objectives and tracks it in the HUD; opening the supply canister completes its mission,
        // which leaves the HUD and the active missions.
        [Fact]
        public void MissionLogTracksAMissionUntilItsObjectiveIsMet()
        {
            Stories.NewWorld();
            Stories.FinishIntro();
            Game.Do("click " + Stories.Hud + "LeftButtons/MissionsButton");
            Assert.Equal(new[] { "Supplies", "Clear The Way" }, Stories.Texts(Stories.MissionList));

            Game.Do("click " + Stories.MissionList + "[0]");
            Assert.Equal(" Open the supply canister 0/1", Stories.Text(Stories.MissionInfo + "SectionItemText(Clone)[2]"));
            Game.Do("click " + Stories.MissionInfo + "SectionItemButton(Clone)");
            Assert.Equal("Untrack Mission", Stories.Text(Stories.MissionInfo + "SectionItemButton(Clone)"));
            Assert.Equal(new[] { "Supplies", " Open the supply canister 0/1" }, Stories.Texts(Stories.Tracked));

            Game.Do("click " + Stories.FacMgr + "CloseButton");
            GameHost.Frames(30);
            Eco.OpenCanister(Eco.Find<EStructure>("start_supply_cannister"));
            Assert.Empty(Stories.Texts(Stories.Tracked));
            Assert.Equal(new[] { "msn_deconstructwalls" }, GM.MissionMgr.ActiveMissions.Select(m => m.Name));
        }
    
        // A section's help button opens the facility management window's guide at the section's topic; a topic
        // picked in the guide's list shows its title and text; the HUD's guide button closes the guide again. The rock
        // beyond the start room's walls is dark until a cell next to it is dug out (Auto Mine), then it can be selected.
        [Fact]
        public void HelpButtonOpensTheGuideAtItsTopic()
        {
            Utilities.NewWorldAutoBuild();
            GameEntity canister = Eco.Find<EStructure>("start_supply_cannister");
            Cell dug = GM.WorldMgr.GetFacility().CellsFlat.Where(c => c.FindGameEntity("cs_dirt") != null)
                .OrderBy(c => UnityEngine.Vector3.Distance(c.WorldPosition, canister.Transform.Position)).First();
            Utilities.Mine(dug, dug);
            GameEntity rock = dug.Neighbors.Where(c => c != null).Select(c => c.FindGameEntity("cs_dirt")).First(e => e != null && e.Visible);
            Eco.ClickEntity(rock);
            string help = null;
            for (int i = 0; i < 60 && help == null; i++, GameHost.Frames(1))
                help = Game.Screen().FirstOrDefault(l => l.StartsWith(Eco.Win + "ui_entitywindowV2(Clone)") && l.Contains("/Header/HelpBtn: button"));
            Assert.True(help != null, string.Join("\n", Game.Screen().Where(l => l.StartsWith(Stories.Win))));
            Game.Do("click " + help.Substring(0, help.IndexOf(": ")));
            GameHost.Frames(2);
            Assert.Equal("Mining", Stories.Text(Stories.Guide + "Content/TopicTitle"));
            Assert.Equal("Select rock to mine it. Miners dig it out and drop what they find. Ore seams in the ground can be deep mined.", Stories.Text(Stories.Guide + "Content/TopicContent"));

            Game.Do("click " + Stories.PathOf(Stories.Guide + "GroupList/", "Power").Replace("/Label", ""));
            Assert.Equal("Power", Stories.Text(Stories.Guide + "Content/TopicTitle"));
            Assert.StartsWith("Generators make power", Stories.Text(Stories.Guide + "Content/TopicContent"));

            Game.Do("click " + Stories.Hud + "LeftButtons/GuideButton");
            GameHost.Frames(120);
            Assert.Null(Game.Line(Stories.FacMgr));
        }

        // The HUD's "Getting Started" list ticks off its tasks as the player does them (open the supply canister,
        // clear a wall); a saved game brings the ticks back; its close button, confirmed, skips the whole tutorial.
        [Fact]
        public void GettingStartedTasksTickOffSurviveALoadAndCanBeSkipped()
        {
            Eco.Play();
            Assert.Equal(11, Stories.Texts(Stories.Tutorial + "TaskItemTemplate(Clone)[").Count(t => !t.EndsWith(".")));
            Assert.Empty(Stories.TickedTasks());

            Eco.OpenCanister(Eco.Find<EStructure>("start_supply_cannister"));
            Game.Do("click " + Eco.Win + "ui_wincanistercontents(Clone)/OkButton");
            Game.Do("key F3"); // debug options: Enable Debug, Auto Deconstruct
            foreach (int option in new[] { 0, 5 })
                Game.Do("click " + Utilities.DebugOptions + "[" + option + "]");
            Game.Do("key F3");
            Cell wall = GM.WorldMgr.GetFacility().CellsFlat.Where(c => c.FindGameEntity("wall_debris") != null && GM.WorldMgr.IsExplored(c))
                .OrderBy(c => (c.WorldPosition - GM.FacilityCamera.transform.position).sqrMagnitude).First();
            Utilities.Deconstruct("DeconStructure", wall, wall);
            GameHost.Frames(2);
            Assert.Equal(new[] { "Open the supply canister", "Clear a wall" }, Stories.TickedTasks());

            Shell.Save("tutorial");
            Shell.LoadNewestSave();
            GameHost.Frames(2);
            Assert.Equal(new[] { "Open the supply canister", "Clear a wall" }, Stories.TickedTasks());

            Game.Do("click " + Stories.Tutorial + "CloseButton");
            Assert.Equal("Skip Getting Started Tutorial?", Stories.Text(Shell.OkCancel + "InfoText"));
            Game.Do("click " + Shell.OkCancel + "OkBtn");
            GameHost.Frames(2);
            Assert.Null(Game.Line(Stories.Tutorial));
            Assert.Equal(11, GM.GameMgr.TutorialController.CompletedTasks.Count);
        }

        // Reaching the research cap pushes a notice naming the currency; while it shows, further pushes add none
        // (unique); a right click dismisses it; it shows again only once its repeat time (3 s in this mod) has passed
        // since it last showed.
        [Fact]
        public void NoticesAreUniqueDismissedByRightClickAndWaitTheirRepeatTime()
        {
            Stories.NewWorld(Stories.UserDataWithMod("<GDInfo class=\"GDNotifyEvent\" name=\"notice_world_reachedresearchcap\"><comp class=\"CProperties\">" +
                "<level type=\"enum:ENoticeLevel\">Warning</level><repeat_time>3</repeat_time><unique>true</unique></comp></GDInfo>"));
            Stories.FinishIntro();
            string[] capNotice = { "Research Points has reached its cap. Build data servers to store more." };
            Eco.AddResearchPoints(13);
            Assert.Equal(capNotice, Stories.Texts(Stories.Notices));

            Stories.RightClick(Stories.Notices);
            Assert.Empty(Stories.Texts(Stories.Notices));
            Eco.AddResearchPoints(1);
            Assert.Empty(Stories.Texts(Stories.Notices));

            GameHost.Frames(200);
            Eco.AddResearchPoints(1);
            Assert.Equal(capNotice, Stories.Texts(Stories.Notices));
            Stories.RightClick(Stories.Notices);
            Eco.AddResearchPoints(1);
            Assert.Empty(Stories.Texts(Stories.Notices));
        }

        // Rule: the food-low monitor counts food only: a canister of 4 rations and 40 steel, opened with one
        // colonist awake, leaves the "food low" notice on the HUD (it counted every item, the steel too).
        [Fact]
        public void FoodLowNoticeCountsOnlyFood()
        {
            Stories.NewWorld(Stories.UserDataWithMod("<GDInfo class=\"GDLootTable\" name=\"ltable_start_supply\"><p num_rounds=\"1\" duplicates=\"true\" zero_probability=\"0\"/>" +
                "<item id=\"food_ration\" count=\"4\" probability=\"0\" required=\"true\"/><item id=\"res_steel\" count=\"40\" probability=\"0\" required=\"true\"/></GDInfo>"));
            Stories.FinishIntro();
            ColonistHelpers.WakeColonist();
            Eco.OpenCanister(Eco.Find<EStructure>("start_supply_cannister"));
            Game.Do("click " + Eco.Win + "ui_wincanistercontents(Clone)/OkButton");
            GameHost.Frames(30);
            Assert.Equal(40, GM.InventoryMgr.InventoryItemsCount["res_steel"]);
            Assert.Equal(new[] { "Food stores are running low." }, Stories.Texts(Stories.Notices));
        }

        // Editor only (the debug window's Editor button exists only in the Unity editor, so the window is spawned
        // as that button does): a story picked in the story editor is drawn as its tree of nodes; a node clicked shows its
        // lines, choices and redirects; a mod picked lists only its stories.
        [Fact]
        public void StoryEditorDrawsAStoryAndShowsTheClickedNode()
        {
            Func<string, string> story = name => "<GDInfo class=\"GDStory\" name=\"" + name + "\"><comp class=\"CProperties\"><scope type=\"enum:EStoryType\">World</scope></comp>" +
                "<comp class=\"CStoryNode\" id=\"root\"><line>A moment.</line><choice to=\"--end\">Go</choice></comp></GDInfo>";
            string userData = Stories.UserDataWithMod(story("cs_storytest"));
            Shell.WriteMod(userData, "storytest2", "Story test 2", story("cs_storytest2"));
            System.IO.File.AppendAllText(System.IO.Path.Combine(userData, "mods.cfg"), "storytest2=True\n");
            Stories.NewWorld(userData);
            Stories.FinishIntro();
            GM.UIMgr.SpawnWindow("ui_winstoryeditorV2");
            GameHost.Frames(2);
            const string editor = Stories.Win + "ui_winstoryeditorV2(Clone)/";
            const string sections = editor + "LeftContent/TabContents/TabContent_tab_story_editor_main/SectionContent/";
            string dropdown = Game.Line(sections + "UISectionV2(Clone)[1]/Container/SectionItemDropdown(Clone)/Dropdown: ");
            string[] stories = dropdown.Substring(dropdown.IndexOf(" of [") + 5).TrimEnd(']').Split('|');
            Game.Do("choose " + sections + "UISectionV2(Clone)[1]/Container/SectionItemDropdown(Clone)/Dropdown " + Array.IndexOf(stories, "cs_intro_01"));
            Assert.Equal(new[] { "root", "intro_2", "intro_3" }, Stories.Texts(editor + "GraphContainer/StoryNode(Clone)[").Where((t, i) => i % 2 == 0));

            Game.Do("click " + editor + "GraphContainer/StoryNode(Clone)[0]/Button");
            string[] node = Stories.Texts(sections + "UISectionV2(Clone)[2]/Container/SectionItemText(Clone)");
            Assert.Equal("Node: root", node[0]);
            Assert.StartsWith("Text 1: The lights flicker on.", node[1]);
            Assert.Contains("Choice 1: Look around -> intro_2", node);

            string mods = sections + "UISectionV2(Clone)[0]/Container/SectionItemDropdown(Clone)/Dropdown";
            foreach (int mod in new[] { 1, 0 })
            {
                Game.Do("choose " + mods + " " + mod);
                string chosen = Game.Line(mods + ": ");
                string modStory = chosen.Contains("dropdown \"Story test 2\"") ? "cs_storytest2" : "cs_storytest";
                Assert.Equal(new[] { "-", modStory }, Planet.Options(sections + "UISectionV2(Clone)[1]/Container/SectionItemDropdown(Clone)/Dropdown"));
            }
        }

        // The HUD's left buttons open the facility management window at their section and close it when pressed
        // again; its toggles switch sections; the management key (Tab) opens it at its first section and closes it.
        [Fact]
        public void FacilityManagementSwitchesSectionsFromTheHudTheTogglesAndTheKey()
        {
            Stories.NewWorld();
            Stories.FinishIntro();
            foreach (string[] buttonAndSection in new[] { new[] { "Research", "research" }, new[] { "Discoveries", "discoveries" },
                         new[] { "Colonists", "colonists" }, new[] { "PlanetMap", "planet_map" }, new[] { "Missions", "mission_log" }, new[] { "Guide", "guide" } })
            {
                Game.Do("click " + Stories.Hud + "LeftButtons/" + buttonAndSection[0] + "Button");
                Eco.CloseTips();
                Assert.Equal(new[] { buttonAndSection[1] }, Stories.OpenSections());
            }
            Game.Do("click " + Stories.Hud + "LeftButtons/GuideButton");
            GameHost.Frames(120);
            Assert.Null(Game.Line(Stories.FacMgr));

            Game.Do("key Tab");
            Eco.CloseTips();
            Assert.Equal(new[] { "colonists" }, Stories.OpenSections());
            Game.Do("click " + Stories.FacMgr + "SectionToggles/Toggle_mission_log");
            Assert.Equal(new[] { "mission_log" }, Stories.OpenSections());
            Assert.NotNull(Game.Line(Stories.MissionList));
            Game.Do("key Tab");
            GameHost.Frames(120);
            Assert.Null(Game.Line(Stories.FacMgr));
            Assert.Empty(Stories.OpenSections());
        }
    
        // Mod data for the event tests: the two colonist events rolled every game hour from the start, and stories whose
        // results calm a colonist (stress 2%) or stress them (32%).
        private static string EventMod(int minDays, int resetHours)
        {
            string events = "";
            foreach (string[] e in new[] { new[] { "GDGEvent_MotivatedColonist", "ev_test_motivated" }, new[] { "GDEvent_DepressedColonist", "ev_test_depressed" } })
                events += "<GDInfo class=\"" + e[0] + "\" name=\"" + e[1] + "\"><comp class=\"CProperties\"><min_days>" + minDays + "</min_days>" +
                          "<trigger_chance_percent>100</trigger_chance_percent><reset_time_hours>" + resetHours + "</reset_time_hours></comp></GDInfo>";
            foreach (string[] s in new[] { new[] { "calm", "-8", "Breathe" }, new[] { "dread", "30", "Shiver" } })
                events += "<GDInfo class=\"GDAttributeEffect\" name=\"ae_test_" + s[0] + "\"><comp class=\"CProperties\"><attribute_id>c_stress</attribute_id>" +
                          "<type type=\"enum:EAttrEffectType\">Offset</type><mode type=\"enum:EAttrEffectMode\">Add</mode><target type=\"enum:EAttrEffectTarget\">Current</target>" +
                          "<value>" + s[1] + "</value><time>1440</time><stack_limit>1</stack_limit></comp></GDInfo>" +
                          "<GDInfo class=\"GDStory\" name=\"cs_" + s[0] + "\"><comp class=\"CProperties\"><scope type=\"enum:EStoryType\">World</scope></comp>" +
                          "<comp class=\"CStoryNode\" id=\"root\"><line>A moment.</line><result handler=\"SRH_AttrEffect\"><effect target=\"all\">ae_test_" + s[0] + "</effect></result>" +
                          "<choice to=\"--end\">" + s[2] + "</choice></comp></GDInfo>";
            return events;
        }

        // Facility events roll every game hour: a colonist calmed by a story gets motivated, one a story has
        // stressed gets depressed, each with a notice naming them that selects them when clicked.
        [Fact]
        public void HourlyEventsMotivateAndDepressAColonistWithNotices()
        {
            Stories.NewWorld(Stories.UserDataWithMod(EventMod(0, 1)));
            Stories.FinishIntro();
            GDColonist colonist = ColonistHelpers.WakeColonist();
            Stories.PlayFromDebugWindow("cs_calm");
            Stories.Choose("Breathe");
            Game.Do("click " + Stories.Hud + "TopBar/GameSpeed/SpeedHyper");
            string notice = Stories.WaitForNotice(colonist.ColonistName + " is feeling motivated and works faster.");
            Assert.True(colonist.HasAttributeEffect("ge_motivated"));
            Assert.False(colonist.HasAttributeEffect("ge_depressed"));
            Game.Do("click " + notice);
            Assert.Same(colonist.ColonistEntity, GM.SelectionMgr.SelectedEntity);

            Stories.PlayFromDebugWindow("cs_dread");
            Stories.Choose("Shiver");
            Stories.WaitForNotice(colonist.ColonistName + " is feeling depressed and works slower.");
            Assert.True(colonist.HasAttributeEffect("ge_depressed"));
        }

        // Rules: in a second game of the session (whose intro story shows once) the events roll too: an event does
        // not fire before its minimum days, fires at its first hourly roll after them, then waits its reset time; the debug
        // window's Triggers fires one at once.
        [Fact]
        public void EventsWaitForTheirMinimumDaysAndResetTime()
        {
            Stories.NewWorld(Stories.UserDataWithMod(EventMod(1, 2)));
            Shell.QuitToMainMenu();
            Shell.StartNewGame("second");
            Stories.ContinueIntroText();
            Assert.Null(Game.Line(Stories.Win + "ui_storyplayer2(Clone)["));
            Stories.FinishIntro();
            GDColonist colonist = ColonistHelpers.WakeColonist();
            Stories.PlayFromDebugWindow("cs_calm");
            Stories.Choose("Breathe");
            Game.Do("click " + Stories.Hud + "TopBar/GameSpeed/SpeedHyper");

            GameHost.Frames(500);
            Assert.Equal(0, GM.TimeMgr.CurrentDay);
            Assert.Equal(0, GM.GameEventMgr.LastTriggerTimeForEvent("ev_test_motivated"));
            Assert.False(colonist.HasAttributeEffect("ge_motivated"));

            GM.TimeMgr.TotalTimeSeconds = 715f; // the clock as a game saved late on day 0 brings it
            Stories.WaitForNotice(colonist.ColonistName + " is feeling motivated and works faster.", 500);
            int fired = GM.GameEventMgr.LastTriggerTimeForEvent("ev_test_motivated");
            Assert.InRange(fired, 720, 760);
            GameHost.Frames(450);
            Assert.Equal(fired, GM.GameEventMgr.LastTriggerTimeForEvent("ev_test_motivated"));
            GameHost.Frames(600);
            Assert.InRange(GM.GameEventMgr.LastTriggerTimeForEvent("ev_test_motivated"), fired + 60, fired + 70);

            // the debug window's Triggers fires an event at once, with time paused (no roll): the stressed colonist gets depressed
            Stories.PlayFromDebugWindow("cs_dread");
            Stories.Choose("Shiver");
            Game.Do("click " + Stories.Hud + "TopBar/GameSpeed/SpeedPause");
            Game.Do("key F3");
            string trigger = Game.PathOf(WorldHelpers.DebugTab("spawners"), "button \"Trigger Event\"");
            string events = trigger.Substring(0, trigger.LastIndexOf('/') + 1) + "SectionItemDropdown(Clone)/Dropdown";
            Game.Do("choose " + events + " " + Planet.Options(events).IndexOf("Low Spirits"));
            Game.Do("click " + trigger);
            Game.Do("key F3");
            Stories.WaitForNotice(colonist.ColonistName + " is feeling depressed and works slower.", 60);
            Assert.True(colonist.HasAttributeEffect("ge_depressed"));
            Assert.Equal((int)GM.TimeMgr.TotalTimeSeconds, GM.GameEventMgr.LastTriggerTimeForEvent("ev_depressed"));
            Assert.Equal(0, GM.GameEventMgr.LastTriggerTimeForEvent("ev_test_depressed"));
        }
}
}
