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
    }
}
