/*
 * Debug options panel that initialises, refreshes and shows itself on Start; its sections are a
 * fixed set of seven debug tools, added in order.
 */
using UnityEngine;

public class UIWinDebugOptions : UISectionPanel
{
    void Start()
    {
        // Init comes before Refresh, and Refresh before Show.
        Init();
        Refresh();
        Show();
    }
    protected override void BuildSections()
    {
        base.BuildSections();
        SetHeaderText(ExtString.Translate("uiwin.debugoptions.header"));
        AddSection<UISectionDbg_BuildOptions>("uisecheader.debg_build_options", string.Empty);
        // This header is passed as literal text, while the others are passed as translation keys.
        AddSection<UISectionDbg_Info>("Info", string.Empty);
        AddSection<UISectionDbg_TileInfo>("uisecheader.dbg_tileinfo", string.Empty);
        AddSection<UISectionDbg_SpawnColonist>("uisecheader.dbg_spawn_colonist", string.Empty);
        AddSection<UISectionDbg_SpawnItems>("uisecheader.dgb_spawnitems", string.Empty);
        AddSection<UISectionDbg_Currencies>("uisecheader.dgb_currencies", string.Empty);
        AddSection<UISectionDbg_Stories>("uisecheader.dgb_stories", string.Empty);
    }
}
