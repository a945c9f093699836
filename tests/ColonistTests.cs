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
        // Job 11: a colonist woken from a stasis capsule has the gl_stayalive goal, gets plans and carries out their actions.
        [Fact]
        public void WokenColonistPlansAndCarriesOutActions()
        {
            NewWorldReady();
            GDColonist colonist = WakeColonist();
            var done = new List<string>();
            GM.ColonistMgr.CBColonistActionComplete += (mgr, c, action) => { if (c == colonist) done.Add(action.Name); };
            Vector3 start = colonist.ColonistEntity.Transform.Position;

            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedHyper");
            for (int i = 0; i < 40 && done.Count < 2; i++) Game.Do("frames 30");

            CGOAPAgent agent = colonist.ColonistEntity.FindComponent<CGOAPAgent>();
            Assert.Equal("gl_stayalive", agent.CurrentGoal.Name);
            Assert.True(done.Count >= 2, "actions completed: " + string.Join(",", done));
            Assert.NotEqual(start, colonist.ColonistEntity.Transform.Position);
        }

        // Job 12: a colonist walks the facility's A* graph: every step on a walkable cell, a path to a cell behind a wall goes
        // around it, and the selected colonist shows its path as a line.
        [Fact]
        public void ColonistWalksAroundWallsAndShowsItsPath()
        {
            NewWorldReady();
            GDColonist colonist = WakeColonist();
            EColonist entity = colonist.ColonistEntity;
            FaciltyData facility = GM.WorldMgr.GetFacility();
            CNavAgent nav = entity.FindComponent<CNavAgent>();

            Cell behindWall = facility.CellsFlat.FirstOrDefault(c => c.IsWalkable()
                && Vector3.Distance(c.WorldPosition, entity.Transform.Position) is float d && d >= 3f && d <= 8f
                && GM.WorldMgr.CellsInLine(entity.PrimaryCell, c).Any(x => !x.IsWalkable()) && nav.IsPathPossible(c.WorldPosition));
            Assert.NotNull(behindWall);
            Pathfinding.Path path = null;
            nav.Seeker.StartPath(entity.Transform.Position, behindWall.WorldPosition, p => path = p);
            Game.Do("frames 1");
            Assert.False(path.error);
            Assert.All(path.vectorPath, v => Assert.True(facility.CellAt(v).IsWalkable(), "path through " + v));
            Assert.True(path.GetTotalLength() > Vector3.Distance(entity.Transform.Position, behindWall.WorldPosition) + 0.5f);

            Assert.Same(entity, GM.SelectionMgr.SelectedEntity);
            LineRenderer line = entity.GameObjectComp.GameObject.GetComponentsInChildren<LineRenderer>(true).First(l => l.gameObject.activeSelf);
            int longestLine = 0;
            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedHyper");
            for (int i = 0; i < 60; i++)
            {
                Game.Do("frames 10");
                Assert.True(entity.PrimaryCell.IsWalkable(), "stands on " + entity.PrimaryCell.GridPosition);
                longestLine = Mathf.Max(longestLine, line.positionCount);
            }
            Assert.True(longestLine >= 2, "path line points: " + longestLine);
        }

        // Job 13: colonists woken from capsules get their own names and looks, count against their group's cap on the HUD,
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
            Assert.Contains(Game.Screen(), l => l.StartsWith(Hud + "TopBar/ColonistGroups/List/GroupTemplate(Clone)[0]/Label") && l.EndsWith("\"2/" + cap + "\""));
            Game.Do("frames 10");
            Assert.NotNull(first.PortraitSprite);

            Game.Do("key Period");
            GDColonist selected = ((EColonist)GM.SelectionMgr.SelectedEntity).ColonistData;
            Game.Do("key Period");
            Assert.NotSame(selected, ((EColonist)GM.SelectionMgr.SelectedEntity).ColonistData);
            Game.Do("key Comma");
            Assert.Same(selected, ((EColonist)GM.SelectionMgr.SelectedEntity).ColonistData);
        }

        // Job 15: a hungry colonist fetches food from the opened supply canister's items and eats it standing.
        [Fact]
        public void HungryColonistFetchesFoodAndEats()
        {
            NewWorldReady();
            GDColonist colonist = WakeColonist();
            ClickEntity(GM.WorldMgr.Entities.Values.First(e => e.Name == "start_supply_cannister"));
            Game.Do("click " + PathOf(Win, "button \"Open\""));
            var done = new List<string>();
            GM.ColonistMgr.CBColonistActionComplete += (mgr, c, action) => { if (c == colonist) done.Add(action.Name); };
            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedHyper");
            Game.Do("frames 30");

            colonist.Hunger.SetCurrentValue(80f);
            for (int i = 0; i < 40 && !done.Contains("action_EatStanding"); i++) Game.Do("frames 30");

            Assert.Contains("action_GetBestFoodItem", done);
            Assert.Contains("action_EatStanding", done);
            Assert.True(colonist.Hunger.Current < 40f, "hunger " + colonist.Hunger.Current);
            Assert.True(colonist.HasAttributeEffect("ae_eat_standing"));
        }
    }
}
