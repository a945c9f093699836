/*
 * UI-only component that supplies the section class, header string, guide topic and tab group for
 * showing a colonist's quirks.
 */
using UnityEngine;

public class CColonistQuirks : EntityComponent
{
    public override string SectionUIClass { get { return "UISectionColonistQuirks"; } }
    public override string SectionUIHeaderStrID { get { return "uisecheader.cquirks"; } }
    public override string SectionGuideTopicID { get { return "guidetopic_quirks"; } }
    public override string SectionUITabGroup { get { return "tab_colonist_stats"; } }
}
