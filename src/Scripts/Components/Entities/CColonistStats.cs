/// <summary>
/// Marks a colonist entity for a stats UI section. The flag given to the constructor chooses
/// between the needs and the attributes header and guide topic, while the section class and tab
/// group stay fixed.
/// </summary>
public class CColonistStats : EntityComponent
{
    private bool _showNeeds;

    public CColonistStats(bool showNeeds)
    {
        _showNeeds = showNeeds;
    }

    public override string SectionUIClass { get { return "UISectionColonistStats"; } }
    public override string SectionUIHeaderStrID { get { return _showNeeds ? "uisecheader.cneeds" : "uisecheader.cstats"; } }
    public override string SectionGuideTopicID { get { return _showNeeds ? "guidetopic_needs" : "guidetopic_attributes"; } }
    public override string SectionUITabGroup { get { return "tab_colonist_stats"; } }
    public bool ShowNeeds { get { return _showNeeds; } }
}
