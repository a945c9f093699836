/// <summary>
/// Holds a colonist group's data: whether its members have hair and skin, and a population cap. The
/// cap stays 0 when the "population_cap" property is absent and can be overwritten by SetCap.
/// </summary>
public class GDColonistGroup : GameData
{
	private bool 					_hasHair;
	private bool 					_hasSkin;
	private int 					_populationCap;

	public GDColonistGroup()
	{
	}

	public override void 			OnLoaded ()
	{
		base.OnLoaded ();
		_hasHair 						= GetPropertyValue<bool>("has_hair");
		_hasSkin 						= GetPropertyValue<bool>("has_skin");

		if(HasPropertyValue("population_cap"))
			_populationCap 				= GetPropertyValue<int>("population_cap");
	}

	public override string 			TooltipText 
	{
		get 
		{			
			// The name is shown in bold above the description.
			string tooltip = string.Format("<b>{0}</b>\n{1}", DisplayName, Description);
			return tooltip;
		}
	}

	public bool						HasHair 												{get{return _hasHair;}}
	public bool						HasSkin 												{get{return _hasSkin;}}
	public int						PopulationCap 											{get{return _populationCap;}}

	public void						SetCap(int cap)											{_populationCap = cap;}
}
