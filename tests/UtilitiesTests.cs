// Jobs 33-44 (utilities and farming): power, generators, resources, rooms, decor, zones, crops, fish, algae, traps,
// run through the HUD, the build menu and the mouse as a player does (objects are built at once with the debug
// option "Auto Build", so no colonist is needed to build them).
using System.Linq;
using MF.Core;
using Xunit;
using static MercuryFallen.Tests.Utilities;

namespace MercuryFallen.Tests
{
    public class UtilitiesTests
    {
        // Job 33: conduits placed in a row form a network; taking one out of the middle splits it; the power overlay shows.
        [Fact]
        public void PowerNetworkJoinsAndSplitsAsConduitsArePlacedAndRemoved()
        {
            NewWorldAutoBuild();
            Cell area = OpenArea(3, 2);
            Cell left = Offset(area, 0, 1), middle = Offset(area, 1, 1), right = Offset(area, 2, 1);
            int networks = GM.PowerMgr.NumNetworks;

            Place("uisc_power", "power_conduit", left, right);

            Assert.Equal(networks + 1, GM.PowerMgr.NumNetworks);
            PowerNetwork network = GM.PowerMgr.GetNetworkAtCell(left);
            Assert.Equal(3, network.NumConnectors);
            Assert.Same(network, GM.PowerMgr.GetNetworkAtCell(right));

            Deconstruct("DeconPower", middle, middle);

            Assert.Null(middle.FindGameEntity("power_conduit"));
            Assert.Equal(networks + 2, GM.PowerMgr.NumNetworks);
            Assert.NotSame(GM.PowerMgr.GetNetworkAtCell(left), GM.PowerMgr.GetNetworkAtCell(right));
            Assert.Equal(1, GM.PowerMgr.GetNetworkAtCell(left).NumConnectors);

            Game.Do("click " + Hud + "Minimap/OverlayToggles/OverlayPower");
            Assert.Equal(CameraManager.CameraMode.Power, GM.CameraMgr.Mode);
            Assert.EndsWith("toggle on", Game.Line(Hud + "Minimap/OverlayToggles/OverlayPower"));
        }

        // Job 34: a geothermal generator on a thermal vent powers a lamp through a conduit; the HUD meter and the lamp's
        // window show the power; without the generator the lamp loses its power and shows the "no power" icon.
        [Fact]
        public void GeothermalGeneratorOnAVentPowersALampThroughAConduit()
        {
            NewWorldAutoBuild();
            Cell vent = Vent();
            Cell next = Offset(vent, 1, 0);

            Place("uisc_power", "geothermal_generator", vent, vent);
            Place("uisc_living", "lamp", next, next);
            Place("uisc_power", "power_conduit", vent, next);
            Game.Do("click " + Hud + "TopBar/GameSpeed/SpeedNormal");
            Game.Do("frames 30");

            CElectricConsumer lamp = next.FindGameEntity("lamp").FindComponent<CElectricConsumer>();
            Assert.True(lamp.HasNeededPower);
            Assert.Equal(500, GM.PowerMgr.GetNetworkAtCell(vent).TotalOutput);
            Assert.Contains("\"5W / 500W\"", Game.Line(Hud + "TopBar/Meters/PowerMeter/InnerText"));
            Click(next);
            Assert.Contains(Game.Screen(), l => l.StartsWith(EntityWindow) && l.EndsWith("text \"Using 5W of 5W\""));

            Deconstruct("DeconStructure", vent, vent);
            Game.Do("frames 90");

            Assert.Null(vent.FindGameEntity("geothermal_generator"));
            Assert.False(lamp.HasNeededPower);
            Assert.Contains("IconPower", HoverIcons(next.FindGameEntity("lamp")));
            Assert.Contains("\"0W / 0W\"", Game.Line(Hud + "TopBar/Meters/PowerMeter/InnerText"));
        }
    }
}
