using System.Collections.Generic;
using System.Linq;
using MF.Core;
using UnityEngine;
using Xunit;
using static MercuryFallen.Tests.ColonistHelpers;

namespace MercuryFallen.Tests
{
    public class ColonistTests
    {
        // A colonist woken from a stasis capsule has the gl_stayalive goal, gets plans and carries out their actions.
        [Fact]
        public void WokenColonistPlansAndCarriesOutActions()
        {
            NewWorldReady();
            GDColonist colonist = WakeColonist();
            var done = new List<string>();
            // Counts only this colonist's actions.
            GM.ColonistMgr.CBColonistActionComplete += (mgr, c, action) => { if (c == colonist) done.Add(action.Name); };
            Vector3 start = colonist.ColonistEntity.Transform.Position;

            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedHyper");
            // Up to 40 × 30 = 1200 frames. The wait stops once two actions are done and the
            // colonist has moved.
            for (int i = 0; i < 40 && (done.Count < 2 || colonist.ColonistEntity.Transform.Position == start); i++) Game.Do("frames 30");

            CGOAPAgent agent = colonist.ColonistEntity.FindComponent<CGOAPAgent>();
            Assert.Equal("gl_stayalive", agent.CurrentGoal.Name);
            Assert.True(done.Count >= 2, "actions completed: " + string.Join(",", done));
            Assert.NotEqual(start, colonist.ColonistEntity.Transform.Position);
        }

        // A colonist walks the facility's A* graph: every step on a walkable cell, a path to a cell behind a wall goes
        // around it, and the selected colonist shows its path as a line.
        [Fact]
        public void ColonistWalksAroundWallsAndShowsItsPath()
        {
            NewWorldReady();
            GDColonist colonist = WakeColonist();
            EColonist entity = colonist.ColonistEntity;
            FaciltyData facility = GM.WorldMgr.GetFacility();
            CNavAgent nav = entity.FindComponent<CNavAgent>();

            // The target is 3 to 8 units away and reachable, but a non-walkable cell lies on the
            // straight line to it, so any valid path must bend.
            Cell behindWall = facility.CellsFlat.FirstOrDefault(c => c.IsWalkable()
                && Vector3.Distance(c.WorldPosition, entity.Transform.Position) is float d && d >= 3f && d <= 8f
                && GM.WorldMgr.CellsInLine(entity.PrimaryCell, c).Any(x => !x.IsWalkable()) && nav.IsPathPossible(c.WorldPosition));
            Assert.NotNull(behindWall);
            Pathfinding.Path path = null;
            // The path comes back through the callback, and one frame is allowed for it.
            nav.Seeker.StartPath(entity.Transform.Position, behindWall.WorldPosition, p => path = p);
            Game.Do("frames 1");
            Assert.False(path.error);
            Assert.All(path.vectorPath, v => Assert.True(facility.CellAt(v).IsWalkable(), "path through " + v));
            // The 0.5 slack lets a path pass only if it is clearly longer than the straight
            // distance, which proves the detour.
            Assert.True(path.GetTotalLength() > Vector3.Distance(entity.Transform.Position, behindWall.WorldPosition) + 0.5f);

            // The path line belongs to the selected colonist, so the woken one must still be the
            // selection.
            Assert.Same(entity, GM.SelectionMgr.SelectedEntity);
            // The first LineRenderer whose own object is active, searched among inactive children
            // too.
            LineRenderer line = entity.GameObjectComp.GameObject.GetComponentsInChildren<LineRenderer>(true).First(l => l.gameObject.activeSelf);
            int longestLine = 0;
            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedHyper");
            // 60 samples of 10 frames each, and every sampled cell must be walkable.
            for (int i = 0; i < 60; i++)
            {
                Game.Do("frames 10");
                Assert.True(entity.PrimaryCell.IsWalkable(), "stands on " + entity.PrimaryCell.GridPosition);
                // The largest point count seen across all samples is checked, not the last one.
                longestLine = Mathf.Max(longestLine, line.positionCount);
            }
            Assert.True(longestLine >= 2, "path line points: " + longestLine);
        }

        // Colonists woken from capsules get their own names and looks, count against their group's cap on the HUD,
        // get a portrait, and the next/previous colonist keys (. and ,) select them in turn.
        [Fact]
        public void WokenColonistsHaveNamesLooksCapAndCycleWithKeys()
        {
            NewWorldReady();
            GDColonist first = WakeColonist();
            GDColonist second = WakeColonist();

            Assert.False(string.IsNullOrEmpty(first.ColonistName));
            Assert.NotEqual(first.ColonistName, second.ColonistName);
            Assert.StartsWith("#", first.SkinHexColor);
            string cap = GM.ColonistMgr.ColonistCap(first.Group).ToString();
            // Both woken colonists count in the first group, so its label reads "2/cap".
            Assert.Contains(Game.Screen(), l => l.StartsWith(Hud + "TopBar/ColonistGroups/List/GroupTemplate(Clone)[0]/Label") && l.EndsWith("\"2/" + cap + "\""));
            Game.Do("frames 10");
            Assert.NotNull(first.PortraitSprite);

            // With two colonists, Period moves to the other one and Comma moves back.
            Game.Do("key Period");
            GDColonist selected = ((EColonist)GM.SelectionMgr.SelectedEntity).ColonistData;
            Game.Do("key Period");
            Assert.NotSame(selected, ((EColonist)GM.SelectionMgr.SelectedEntity).ColonistData);
            Game.Do("key Comma");
            Assert.Same(selected, ((EColonist)GM.SelectionMgr.SelectedEntity).ColonistData);
        }

        // A hungry colonist fetches food from the opened supply canister's items and eats it standing.
        [Fact]
        public void HungryColonistFetchesFoodAndEats()
        {
            NewWorldReady();
            GDColonist colonist = WakeColonist();
            // Without job roles, only needs drive the colonist's plans.
            NoJobRoles(colonist);
            ClickEntity(GM.WorldMgr.Entities.Values.First(e => e.Name == "start_supply_cannister"));
            // Opening the canister makes its items the food the colonist can fetch.
            Game.Do("click " + PathOf(Win, "button \"Open\""));
            var done = new List<string>();
            GM.ColonistMgr.CBColonistActionComplete += (mgr, c, action) => { if (c == colonist) done.Add(action.Name); };
            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedHyper");
            Game.Do("frames 30");

            // Hunger set to 80, then it must end below 40 after eating.
            colonist.Hunger.SetCurrentValue(80f);
            // Up to 40 × 30 = 1200 frames, stopping once the colonist has eaten standing.
            for (int i = 0; i < 40 && !done.Contains("action_EatStanding"); i++) Game.Do("frames 30");

            Assert.Contains("action_GetBestFoodItem", done);
            Assert.Contains("action_EatStanding", done);
            Assert.True(colonist.Hunger.Current < 40f, "hunger " + colonist.Hunger.Current);
            Assert.True(colonist.HasAttributeEffect("ae_eat_standing"));
        }

        // Needs rise with game time (after the game's 32 s settling guard since the world loaded) and show on the
        // colonist window's Needs tab; high stress puts on the high_stress effect, which slows work.
        [Fact]
        public void NeedsRiseOverTimeAndStressSlowsWork()
        {
            NewWorldReady();
            GDColonist colonist = WakeColonist();
            // Opens the Needs tab so its text lines are on screen for the hunger check below.
            Game.Do("click " + PathOf(Win, "TabButton_tab_colonist_stats: button"));
            // Baseline taken before stress is raised.
            float workSpeed = colonist.WorkSpeed.Current;

            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedHyper");
            colonist.Stress.SetCurrentValue(90f);
            // Up to 20 × 15 frames until the effect appears.
            for (int i = 0; i < 20 && !colonist.HasAttributeEffect("high_stress"); i++) Game.Do("frames 15");
            Assert.True(colonist.HasAttributeEffect("high_stress"));
            Assert.True(colonist.WorkSpeed.Current < workSpeed, "work speed " + colonist.WorkSpeed.Current);

            while (GM.TimeMgr.TimeSinceGameLoaded < 33f) Game.Do("frames 60");
            Game.Do("frames 60");
            Assert.True(colonist.Hunger.Current > 0f && colonist.Fatigue.Current > 0f, "hunger " + colonist.Hunger.Current + ", fatigue " + colonist.Fatigue.Current);
            string hunger = Game.Screen().Last(l => l.Contains("TabContent_tab_colonist_stats") && l.Contains("text \"Hunger "));
            Assert.DoesNotContain("\"Hunger 0%\"", hunger);
        }

        // A tired colonist with no bed sleeps on the floor (the Zzz over its head) and its fatigue falls.
        [Fact]
        public void TiredColonistSleepsOnTheFloor()
        {
            NewWorldReady();
            GDColonist colonist = WakeColonist();
            NoJobRoles(colonist);
            CGOAPAgent agent = colonist.ColonistEntity.FindComponent<CGOAPAgent>();
            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedHyper");
            Game.Do("frames 30");

            // Fatigue set to 90; the colonist passes once sleep brings it to 80 or below.
            colonist.Fatigue.SetCurrentValue(90f);
            for (int i = 0; i < 40 && colonist.Fatigue.Current > 80f; i++) Game.Do("frames 30");

            Assert.Equal("action_SleepOnFloor", agent.CurrentAction?.Action.Name);
            Assert.True(colonist.Fatigue.Current <= 80f, "fatigue " + colonist.Fatigue.Current);
            // The attachment is the Zzz shown over its head.
            Assert.NotNull(colonist.ColonistEntity.FindComponent<CPrefabAttachment>());
        }

        // The colonist window's job button opens the job role chooser; the role picked becomes the colonist's
        // primary job role and the window shows it.
        [Fact]
        public void JobRoleChooserSetsTheColonistsPrimaryRole()
        {
            NewWorldReady();
            GDColonist colonist = WakeColonist();
            string window = Game.Screen().Last(l => l.Contains("Header/EditLabel/LabelGroup/Label") && l.Contains(colonist.ColonistName));
            // Keeps the window's path up to, but not including, "/Header/".
            window = window.Substring(0, window.IndexOf("/Header/"));

            Game.Do("click " + PathOf(window + "/TabContents/TabContent_tab_info/", "Container/SectionItemButton(Clone)[0]: button"));
            Assert.NotNull(Game.Line(Win + "ModalBackground(Clone)/ui_winjobroleselectV2(Clone)/Header"));
            // Picks a role other than the current primary one, so the change shows. The first
            // check compares the id, while the assertion below compares the display name.
            string pick = colonist.JobRolesController.AssignedJobRoles[0].Name == "prof_miner" ? "Builder" : "Miner";
            Game.Do("click " + PathOf(Win + "ModalBackground(Clone)/ui_winjobroleselectV2(Clone)/", "toggle \"" + pick + "\""));

            // The chooser closes once a role is picked.
            Assert.Null(Game.Line(Win + "ModalBackground(Clone)/ui_winjobroleselectV2(Clone)/Header"));
            Assert.Equal(pick, colonist.JobRolesController.AssignedJobRoles[0].DisplayName);
            // The button text starts with the role's name followed by " (".
            Assert.NotNull(PathOf(window + "/TabContents/TabContent_tab_info/", "SectionItemButton(Clone)[0]: button \"" + pick + " ("));
        }

        // The HUD's Colonists button opens the management screen's colonists section: a card per colonist with
        // its name, needs meters and job buttons; a card's job button changes that job role.
        [Fact]
        public void ColonistManagementScreenShowsCardsAndChangesJobs()
        {
            NewWorldReady();
            GDColonist colonist = WakeColonist();
            Game.Do("click " + Hud + "LeftButtons/ColonistsButton");
            Game.Do("frames 30");

            string card = Win + "ui_facilitymanagement(Clone)/Mask/Sections/Colonists/ColonistList/ColonistCardTemplate(Clone)/";
            Assert.Equal(card + "Name/LabelGroup/Label: text \"" + colonist.ColonistName + "\"", Game.Line(card + "Name/LabelGroup/Label"));
            Assert.Contains(Game.Screen(), l => l.StartsWith(card + "Meters/") && l.EndsWith("text \"Hunger\""));
            // JobButton1 is slot 1, the slot checked below.
            Game.Do("click " + card + "Jobs/JobButton1");
            Game.Do("click " + PathOf(Win + "ModalBackground(Clone)/ui_winjobroleselectV2(Clone)/", "toggle \"Technician\""));
            Assert.Equal("prof_technician", colonist.JobRolesController.AssignedJobRoles[1].Name);
        }

        // Equipment lying in the facility is chosen for a colonist from its card (ui_equipmentchooserV2); the colonist
        // fetches it and installs it in its slot, which applies the equipment's effect. (The toolbelt is dropped in the
        // world for the test, as crafting it belongs to another group's job.)
        [Fact]
        public void ColonistFetchesAndInstallsChosenEquipment()
        {
            NewWorldReady();
            GDColonist colonist = WakeColonist();
            // Any walkable cell under 4 units away other than the colonist's own.
            Cell near = GM.WorldMgr.GetFacility().CellsFlat.First(c => c.IsWalkable() && c != colonist.ColonistEntity.PrimaryCell
                && Vector3.Distance(c.WorldPosition, colonist.ColonistEntity.Transform.Position) < 4f);
            GM.InventoryMgr.DropOnFloor(near, "eq_toolbelt", 1);
            Game.Do("click " + Hud + "LeftButtons/ColonistsButton");
            Game.Do("frames 30");
            // EquipmentButton0 chooses for slot 0.
            Game.Do("click " + Win + "ui_facilitymanagement(Clone)/Mask/Sections/Colonists/ColonistList/ColonistCardTemplate(Clone)/Equipment/EquipmentButton0");
            Game.Do("click " + PathOf(Win + "ModalBackground(Clone)/ui_equipmentchooserV2(Clone)/", "UISectionItemEntityItemQty(Clone): button"));
            CEquipment equipment = colonist.FindComponent<CEquipment>();
            // Before game time runs, the toolbelt is only queued for the slot, not installed.
            Assert.Equal("eq_toolbelt", equipment.EquipmentToBeInstalledInSlot(0).Name);

            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedHyper");
            // Up to 40 × 30 frames until the slot holds equipment.
            for (int i = 0; i < 40 && equipment.EquipmentInSlot(0) == null; i++) Game.Do("frames 30");
            Assert.Equal("eq_toolbelt", equipment.EquipmentInSlot(0)?.Name);
            Assert.True(colonist.HasAttributeEffect("eq_ae_toolbelt"));
        }

        // An action for the planner tests: brings about one condition, asks for others first, at a fixed cost.
        private class PlanStep : GDGOAPAction
        {
            private readonly string _effect;
            private readonly string[] _needs;
            private readonly int _stepCost;

            /// <summary>
            /// Fields are set before OnCreated runs. With no needs, the action has no
            /// preconditions.
            /// </summary>
            public PlanStep(string name, string effect, int cost, params string[] needs)
            {
                _name = name;
                _effect = effect;
                _stepCost = cost;
                _needs = needs;
                OnCreated();
            }

            public override int GetBaseCost() { return _stepCost; }

            public override GOAPState GetEffects(GOAPState goalState)
            {
                // Sets its one effect before the base builds the state from it.
                _effects.Set(_effect, true);
                return base.GetEffects(goalState);
            }

            public override GOAPState GeneratePreconditions(GOAPState goalState)
            {
                foreach (string need in _needs) _preconditions.Set(need, true);
                return base.GeneratePreconditions(goalState);
            }
        }

        // Planner rules: of two ways to a goal the cheaper one is planned even when it takes more actions, its
        // actions come in the order they are performed; a goal no action brings about fails cleanly (the goal is told,
        // is left without a plan, and nothing waits in the planner's queue).
        [Fact]
        public void PlannerPicksTheCheaperPlanAndFailsCleanlyWithoutOne()
        {
            NewWorldReady();
            CGOAPAgent agent = WakeColonist().ColonistEntity.FindComponent<CGOAPAgent>();
            // test_prepare (3) plus test_finish (2) costs 5, less than test_direct at 10. So the
            // two-action plan must win despite its extra step.
            agent.SetAllowableActions(new List<GDGOAPAction>
            {
                new PlanStep("test_direct", "TestGoal", 10),
                new PlanStep("test_finish", "TestGoal", 2, "TestPrepared"),
                new PlanStep("test_prepare", "TestPrepared", 3),
            });

            var cheap = new GDGOAPGoal();
            cheap.OnCreated();
            cheap.State.Set("TestGoal", true);
            bool planned = false;
            cheap.CBGoalPlanComplete += g => planned = true;
            cheap.RequestPlan(agent);
            // Two frames let the planner finish.
            Game.Do("frames 2");
            Assert.True(planned);
            // test_prepare must come first, because test_finish needs TestPrepared.
            Assert.Equal(new[] { "test_prepare", "test_finish" }, cheap.Actions.Select(a => a.Action.Name).ToArray());

            var impossible = new GDGOAPGoal();
            impossible.OnCreated();
            // No allowed action has TestUnreachable as its effect.
            impossible.State.Set("TestUnreachable", true);
            bool failed = false;
            impossible.CBGoalPlanningFailed += g => failed = true;
            impossible.RequestPlan(agent);
            Game.Do("frames 2");
            Assert.True(failed);
            Assert.False(impossible.HasPlan());
            Assert.False(impossible.WaitingForPlan);
            Assert.Equal(0, GM.GameMgr.GOAPMgr.GoalThreadQueueCount);
        }

        // A colonist relaxes on a lounge chair (RestfulSit, then Relax), which puts on ae_relaxed_satdown and lowers
        // its stress rate.
        [Fact]
        public void ColonistRelaxesOnALoungeChair()
        {
            NewWorldReady();
            GDColonist colonist = WakeColonist();
            NoJobRoles(colonist);
            PlaceBuilt("lounge_chair", colonist);
            var done = new List<string>();
            GM.ColonistMgr.CBColonistActionComplete += (mgr, c, action) => { if (c == colonist) done.Add(action.Name); };
            // Baseline rate taken before the colonist sits.
            float stressRate = colonist.Stress.ChangeRate;

            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedHyper");
            // Up to 80 × 30 = 2400 frames.
            for (int i = 0; i < 80 && !done.Contains("action_Relax"); i++) Game.Do("frames 30");

            Assert.Contains("action_RestfulSit", done);
            Assert.Contains("action_Relax", done);
            Assert.True(colonist.HasAttributeEffect("ae_relaxed_satdown"));
            Assert.True(colonist.Stress.ChangeRate < stressRate, "stress rate " + colonist.Stress.ChangeRate);
        }

        // An inactive robot is switched on from its window (Activate): a robot colonist takes its place, counts in
        // the robots' group on the HUD and plans and acts like the others.
        [Fact]
        public void InactiveRobotIsActivatedAndActs()
        {
            NewWorldReady();
            // The nearest inactive robot to the camera. First throws if there is none.
            GameEntity inactive = GM.WorldMgr.Entities.Values.Where(e => e.FindComponent<CInactiveRobot>() != null)
                .OrderBy(e => Vector3.Distance(e.Transform.Position, GM.FacilityCamera.ViewPosition)).First();
            ClickEntity(inactive);
            Game.Do("click " + PathOf(Win, "button \"Activate\""));

            // Activation replaces the inactive entity, which is destroyed.
            Assert.True(inactive.Destroyed);
            // No capsule was opened, so the robot must be the only colonist.
            GDColonist robot = Assert.Single(GM.ColonistMgr.Colonists);
            Assert.Equal("cgrp_robot", robot.Group.Name);
            Assert.Same(robot.ColonistEntity, GM.SelectionMgr.SelectedEntity);
            // The robots' group is the second label, [1], and reads "1/cap".
            Assert.EndsWith("text \"1/" + GM.ColonistMgr.ColonistCap(robot.Group) + "\"", Game.Line(Hud + "TopBar/ColonistGroups/List/GroupTemplate(Clone)[1]/Label"));
            var done = new List<string>();
            GM.ColonistMgr.CBColonistActionComplete += (mgr, c, action) => { if (c == robot) done.Add(action.Name); };
            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedHyper");
            for (int i = 0; i < 40 && done.Count == 0; i++) Game.Do("frames 30");
            Assert.NotEmpty(done);
        }

        // A robot assembler (a solar panel and a charge pad wired to it) is set to assemble a worker robot in its window;
        // the technician brings the materials and, once the sun powers the assembler, a robot colonist is built; low on
        // power, the robot walks to the charge pad, recharges there (action_Recharge) and its power rises. Then a
        // robot marked for recycling in its window is taken apart by a robot recycler; the unmarked one is left alone.
        [Fact]
        public void TechnicianAssemblesARobotThatRechargesOnAChargePad()
        {
            Utilities.NewWorldWithColonist("Technician");
            Planet.BuildElevator();
            Planet.SpawnItems("Components", "Tech Components", "Spawn 10x");
            Cell area = Utilities.OpenArea(4, 3, explored: true);
            Utilities.Place("uisc_power", "solar_panel", Utilities.Offset(area, 2, 2), Utilities.Offset(area, 2, 2));
            Cell pad = Utilities.Offset(area, 3, 2);
            Utilities.Place("uisc_robotics", "charge_pad", pad, pad);
            Utilities.Place("uisc_robotics", "robot_assembler", Utilities.Offset(area, 0, 1), Utilities.Offset(area, 0, 1));
            // The conduit runs from offset (0,2) to (3,2). That covers the panel's (2,2) and the
            // pad's (3,2) and lies next to the assembler at (0,1).
            Utilities.Place("uisc_power", "power_conduit", Utilities.Offset(area, 0, 2), Utilities.Offset(area, 3, 2));
            GameEntity assembler = Utilities.Offset(area, 0, 1).FindGameEntity("robot_assembler");
            ClickEntity(assembler);
            Game.Do("click " + PathOf(Eco.EntitySection("Robot Assembly"), "button \"Assemble\""));
            Assert.Contains(Game.Screen(), l => l.StartsWith(Eco.EntitySection("Robot Assembly")) && l.EndsWith("text \"Waiting for a Technician to bring the materials.\""));
            // Steel in the world is counted before assembly; the robot uses 20 of it.
            int steel = GM.InventoryMgr.ItemQuantityInWorld("res_steel");

            Utilities.Speed("SpeedHyper");
            // Up to 500 × 30 frames, until the robot joins the technician.
            for (int i = 0; i < 500 && GM.ColonistMgr.Colonists.Count < 2; i++) Game.Do("frames 30");
            GDColonistRobot robot = Assert.IsType<GDColonistRobot>(GM.ColonistMgr.Colonists.Last());
            Assert.Equal("bot_walker", robot.Name);
            Assert.Equal(steel - 20, GM.InventoryMgr.ItemQuantityInWorld("res_steel"));

            // The robot must not already stand on the pad, so reaching it proves the walk.
            Assert.NotSame(pad, robot.ColonistEntity.PrimaryCell);
            // Power set to 10; the robot passes once recharging brings it to 30.
            robot.Power.SetCurrentValue(10f);
            for (int i = 0; i < 100 && robot.Power.Current < 30f; i++) Game.Do("frames 30");
            Assert.Equal("action_Recharge", robot.ColonistEntity.FindComponent<CGOAPAgent>().CurrentAction?.Action.Name);
            Assert.True(robot.Power.Current >= 30f, "power " + robot.Power.Current);
            Assert.Same(pad, robot.ColonistEntity.PrimaryCell);

            // A robot recycler (powered by a second solar panel) is built; an inactive robot is switched on and marked in its
            // window (Recycle): it walks into the recycler's open cell and is taken apart (it leaves the colony), half of its
            // steel (20 from its recipe, one per muscle level) dropped there. The assembled robot, not marked, is left alone.
            Cell bay = Utilities.OpenArea(4, 2, explored: true);
            Cell spot = Utilities.Offset(bay, 1, 0);
            Utilities.Place("uisc_power", "solar_panel", Utilities.Offset(bay, 3, 1), Utilities.Offset(bay, 3, 1));
            Utilities.Place("uisc_robotics", "robot_recycler", spot, spot);
            Utilities.Place("uisc_power", "power_conduit", Utilities.Offset(bay, 2, 1), Utilities.Offset(bay, 3, 1));
            // Only inactive robots in explored cells count, and the nearest one is taken.
            ClickEntity(GM.WorldMgr.Entities.Values.Where(e => e.FindComponent<CInactiveRobot>() != null && GM.WorldMgr.IsExplored(e.PrimaryCell))
                .OrderBy(e => Vector3.Distance(e.Transform.Position, GM.FacilityCamera.ViewPosition)).First());
            Game.Do("click " + PathOf(Win, "button \"Activate\""));
            GDColonistRobot scrapped = Assert.IsType<GDColonistRobot>(GM.ColonistMgr.Colonists.Last());
            Game.Do("click " + PathOf(Win, "toggle \"Recycle\""));
            Assert.True(scrapped.ReadyForRecycle);
            // Integer half of 20 plus the muscle level: a muscle level of 3 gives 23 / 2 = 11.
            int share = (20 + (int)scrapped.Muscles.CurrentRaw) / 2;
            Utilities.RunUntil(() => !GM.ColonistMgr.Colonists.Contains(scrapped));
            Assert.DoesNotContain(scrapped, GM.ColonistMgr.Colonists);
            Assert.Contains(robot, GM.ColonistMgr.Colonists);
            // The recycler's cell stays open to walk into.
            Assert.True(spot.IsWalkable());
            // The single container on the recycler's cell holds the dropped steel.
            Assert.Equal(share, GM.WorldMgr.Entities.Values.OfType<EItemContainer>().Single(c => c.PrimaryCell == spot).Inventory.ItemInventory.ItemQuantity("res_steel"));
        }

        // The debug window's spawners tab lists the wild creature (a GOAP agent that is no colonist) and spawns it at
        // the built elevator; beside it a storage crate holds rations (spawned at the elevator, hauled in by a hauler): the
        // creature finds the food within 4 cells, goes there and eats one ration of the crate.
        [Fact]
        public void WildCreatureFindsFoodNearbyAndEatsOne()
        {
            Utilities.NewWorldAutoBuild();
            EStructure elevator = Planet.BuildElevator();
            Cell spawn = elevator.BorderCells[0];
            GameEntity crateData = (GameEntity)GM.DB.FindGameData("storage_crate");
            // The spot is explored, valid for a crate, with all four cardinal neighbours walkable.
            // Of these, the one whose distance from the spawn cell is nearest 3 is taken, inside
            // the creature's 4-cell reach.
            Cell spot = Utilities.Facility.CellsFlat.Where(c => GM.WorldMgr.IsExplored(c) && crateData.IsValidPosition(c.WorldPosition) && c.NeighborsCardinal.All(n => n != null && n.IsWalkable()))
                .OrderBy(c => Mathf.Abs(Vector3.Distance(c.WorldPosition, spawn.WorldPosition) - 3f)).First();
            Utilities.Place("uisc_storage", "storage_crate", spot, spot);
            CInventory crate = spot.FindGameEntity("storage_crate").FindComponent<CInventory>();
            const string Filter = Eco.Win + "ModalBackground(Clone)/ui_winitemfilterV2(Clone)/";
            // Allowing every item lets the crate accept the rations.
            Utilities.ClickSectionButton(crate.ParentAsEntity, "Inventory", "Allowed Items");
            Eco.WaitFor(Filter + "Buttons/ApplyButton");
            Game.Do("click " + Filter + "Buttons/SelectAllButton");
            Game.Do("click " + Filter + "Buttons/ApplyButton");
            Planet.SpawnItems("Food", "Ration Pack", "Spawn 10x");
            Planet.WakeHauler();
            // The hauler must bring in all 10 rations before the creature appears.
            Utilities.RunUntil(() => crate.ItemInventory.ItemQuantity("food_ration") == 10);
            Assert.Equal(10, crate.ItemInventory.ItemQuantity("food_ration"));

            // F3 opens the debug window, and the second F3 closes it again.
            Game.Do("key F3");
            string spawner = WorldHelpers.DebugSection("spawners", "Spawn Colonist");
            Assert.Contains("dropdown \"Cave Bug\" of [Cave Bug]", Game.Line(spawner + "SectionItemDropdown(Clone)/Dropdown"));
            Game.Do("click " + spawner + "SectionItemButton(Clone)");
            Game.Do("key F3");
            GameEntity bug = GM.WorldMgr.Entities.Values.Single(e => e.Name == "creature_bug");
            // The creature spawns on the elevator's first border cell.
            Assert.Equal(spawn.WorldPosition, bug.Transform.Position);

            Utilities.Speed("SpeedNormal");
            // Up to 120 × 10 frames at normal speed, until one ration is gone.
            for (int i = 0; i < 120 && crate.ItemInventory.ItemQuantity("food_ration") == 10; i++) Game.Do("frames 10");
            Assert.Equal(9, crate.ItemInventory.ItemQuantity("food_ration"));
            // Eating means standing within 1.5 units of the crate.
            Assert.True(Vector3.Distance(crate.WorldPosition, bug.Transform.Position) < 1.5f, "the creature stands at " + bug.Transform.Position);
        }

        // A building's roster (here a research bench, for scientists) is filled from its window: Choose Colonists
        // opens the colonist selector, the colonist picked is on the roster and listed in the window.
        [Fact]
        public void BuildingRosterTakesTheChosenColonist()
        {
            NewWorldReady();
            GDColonist colonist = WakeColonist();
            // The bench is for scientists, so scientist is made the colonist's primary role.
            colonist.JobRolesController.SetAssignedJobRole(GM.DB.FindDataByType<GDJobRole>("prof_scientist"), 0);
            GameEntity bench = PlaceBuilt("research_bench", colonist);
            ClickEntity(bench);

            Game.Do("click " + PathOf(Win, "button \"Choose Colonists\""));
            string selector = Win + "ModalBackground(Clone)/ui_wincolonistselector(Clone)/";
            Assert.Equal(selector + "SectionContent/UISectionV2(Clone)/Container/UISectionItemColonistSelectItem(Clone)/Name: text \"" + colonist.ColonistName + "\"",
                Game.Line(selector + "SectionContent/UISectionV2(Clone)/Container/UISectionItemColonistSelectItem(Clone)/Name"));
            Game.Do("click " + selector + "SectionContent/UISectionV2(Clone)/Container/UISectionItemColonistSelectItem(Clone)");
            Game.Do("click " + selector + "Buttons/ApplyButton");

            // The roster holds exactly this one colonist.
            Assert.Equal(new[] { colonist }, bench.FindComponent<CColonistRoster>().RosterList);
            Assert.Contains(Game.Screen(), l => l.Contains("/Container/SectionItemIconText(Clone)/Text: text \"" + colonist.ColonistName + "\""));
        }
    }
}
