using System.Collections.Generic;
using System.Linq;
using MF.Core;

/// <summary>
/// A group of research projects shown together in a research window section (a research project joins the
/// group named by its "research_group" property). The group itself may require research (research_needed).
/// </summary>
public class GDUIResearchGroup : GameData
{
	private List<GDResearch> _researchItems;

	public GDUIResearchGroup()
	{
	}

	public override void OnLoaded()
	{
		base.OnLoaded();
		_researchItems = new List<GDResearch>();
	}

	public override void OnDatabaseLoaded()
	{
		base.OnDatabaseLoaded();
		_researchItems = GM.DB.FindAllOfType<GDResearch>().Where(r => r.ResearchGroupId == Name).ToList();
	}

	/// <summary>
	/// The research projects of this group.
	/// </summary>
	public List<GDResearch> ResearchItems
	{
		get
		{
			return _researchItems;
		}
	}
}
