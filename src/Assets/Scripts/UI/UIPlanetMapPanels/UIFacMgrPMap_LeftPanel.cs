/*
 * Left panel of the planet map. Start initialises and refreshes it. BuildSections adds the tile
 * info and debug option sections only when debug mode is on, then the display modes, surface units
 * and expeditions sections.
 */
using MF.Core;
using UnityEngine;

public class UIFacMgrPMap_LeftPanel : UISectionPanel
{
    private UISectionPlanetMapInfoTest _generationSection;

    void Start()
    {
        Init();
        Refresh();
    }

    protected override void BuildSections()
    {
        base.BuildSections();

        if (GM.DebugMgr.DebugOn)
        {
            AddSection<UISectionPMTileInfo>("Tile Info", string.Empty, null);
            AddSection<UISectionDbg_PlanetMapOptions>("Debug Options", string.Empty, null);
        }

        AddSection<UISectionPMDisplayModes>("uisecheader.pmdispmodes".Translate(), string.Empty, null);
        AddSection<UISectionSurfaceUnits>(string.Empty, "guidetopic_vehiclemanagement", null);
        AddSection<UISectionSurfaceExpeditions>("uisecheader.expeditions", "guidetopic_expeditions", null);
    }
}
