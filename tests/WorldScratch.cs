using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Xunit;
using MF.Core;
using MercuryFallen.Host;

namespace MercuryFallen.Tests
{
    public class WorldScratch
    {
        static List<string> log = new List<string>();
        [Fact]
        public void Scratch()
        {
            try {
            Game.NewWorld("mercury");
            var f = GM.WorldMgr.GetFacility();
            log.Add("gen " + GM.WorldMgr.GetWorldGenerator().Name + " explored " + GM.WorldMgr.ExploredFacilityCells.Count);
            log.Add(string.Join(" ", GM.WorldMgr.ExploredFacilityCells.SelectMany(c => c.Layers).SelectMany(l => l.Entities).GroupBy(e => e.Name).Select(g => g.Key + "=" + g.Count())));
            log.Add("camera " + GM.FacilityCamera.transform.position);
            } finally { File.WriteAllLines("/tmp/jw/scratch.txt", log); }
        }
    }
}
