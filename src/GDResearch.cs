/*
 * Loads one research entry from its data properties, links it to the non-research items that list
 * it as required research, and decides whether the player may start it. OnLoaded reads the entry's
 * own properties. OnDatabaseLoaded must run after the whole database is loaded, because it scans
 * all GameData for the items this entry unlocks. AvailableForResearch draws on the research
 * manager, currencies, discovery manager and database to gate the entry. Id and ParentId expose it
 * as a tree node keyed by its name and parent research.
 */
using System.Collections.Generic;
using System.Linq;
using MF.Core;

public class GDResearch : GameData, ITreeNodeItem
{
	private int _researchPointsCost;
	private int _techFragmentsCost;
	private int _bioSamplesCost;

	private PurchaseCost _purchaseCost;

	private string _type;
	private string _groupId;
	private string[] _requiredDiscoveries;
	private string _parentResearch;
	private Inventory _requiredItems;

	private List<GameData> _unlockedData;

	public GDResearch()
	{
	}

	public override void OnLoaded()
	{
		base.OnLoaded();
		// The list is created here so OnDatabaseLoaded can clear and refill it; it stays empty
		// until then.
		_unlockedData = new List<GameData>();

		if (HasPropertyValue("cost"))
		{
			_purchaseCost = GetPropertyValue<PurchaseCost>("cost");
		}

		_researchPointsCost = 0;

		// Unlike the optional properties below, type is read without a HasPropertyValue check.
		_type = GetPropertyValue<string>("type");

		if (HasPropertyValue("parent_research"))
		{
			_parentResearch = GetPropertyValue<string>("parent_research");
		}

		if(HasPropertyValue("required_discoveries"))
		{
			// The string is split on '/', so "a/b" gives the two discovery IDs "a" and "b"; a
			// missing or empty value leaves the field null.
			string rawStr = GetPropertyValue<string>("required_discoveries");

			if (!string.IsNullOrEmpty(rawStr))
			{
				//cleanup string of any weird chars
				this._requiredDiscoveries = ExtString.CleanXmlStr(rawStr).Split('/');
			}
		}

		if (HasPropertyValue("required_materials"))
		{
			_requiredItems = GetPropertyValue<Inventory>("required_materials");
		}

		if (HasPropertyValue("research_group"))
		{
			_groupId = GetPropertyValue<string>("research_group");
		}
		
	}

	public override void OnDatabaseLoaded()
	{
		base.OnDatabaseLoaded();
		// Clearing first keeps a repeated call from adding the same items twice. Research entries
		// and research groups are left out, so the list holds only other data, such as recipes or
		// crops, that requires this research.
		_unlockedData.Clear();
		_unlockedData.AddRange(GM.DB.GetAllOfType(typeof(GameData)).Where(gd => gd.RequiredResearch != null && !(gd is GDResearch) && !(gd is GDUIResearchGroup) && gd.RequiredResearch.Contains(this)));
	}

	/* check required research, discoveries and other resources needed to research */
	public bool AvailableForResearch
	{
		get
		{
			ResearchManager resMgr = GM.ResearchMgr;

			//already researched or the required research isn't complete, have a look later
			if (resMgr.IsResearchComplete(this) || !RequiredResearchComplete() || !GM.WorldMgr.Currencies.CanAffordCost(PurchaseCost))
			{
				return false;
			}

			// For typed research, the craft station named by each unlocked recipe or crop must
			// exist in the database and have its own required research done, or the research stays
			// unavailable.
			if (!string.IsNullOrEmpty(this.Type))
			{
				foreach(GameData res in _unlockedData)
				{
					string stationType = null;

					if (res is GDRecipe)
					{

						GDRecipe rec = res as GDRecipe;

						stationType = rec.CraftStationID;

					}

					if(res is GDCrop)
					{
						GDCrop rec = res as GDCrop;

						stationType = rec.CraftStationID;

					}

					if(stationType != null)
					{

						GameData data = GM.DB.FindDataByType<GameData>(stationType);

						if (data == null || !data.RequiredResearchComplete())
						{
							return false;
						}

					}
				}
			}

			if (_requiredDiscoveries != null && _requiredDiscoveries.Length > 0)
			{
				for (int d=0;d<_requiredDiscoveries.Length;d++)
				{
					//return false if the required discovery hasn't been found yet

					if (!GameManager.Instance.DiscoveryMgr.IsFound(_requiredDiscoveries[d]))
					{
						return false;
					}
				}
			}

			if (!string.IsNullOrEmpty(_groupId))
			{
				// A group ID that matches no group does not block research; only a found group
				// with incomplete required research does.
				GDUIResearchGroup grp = GM.DB.FindDataByType<GDUIResearchGroup>(_groupId);

				if (grp != null)
				{
					if (!grp.RequiredResearchComplete())
					{
						return false;
					}
				}
			}


			return true;
		}
	}

	public string ParentResearchID
	{
		get
		{ 
			return _parentResearch; 
		}
	}

	public PurchaseCost PurchaseCost
	{
		get
		{
			return _purchaseCost;
		}
	}

	public int Progress
	{
		get
		{
			return GameManager.Instance.ResearchMgr.ResearchProgress(this);
		}
	}

	public float ProgressPercent
	{
		get
		{
			return GameManager.Instance.ResearchMgr.ResearchProgressPercent(this);
		}
	}

	public string[] RequiredDiscoveries
	{
		get
		{
			// Replacing null with an empty array lets callers loop over the result without a null
			// check.
			if(_requiredDiscoveries == null)
			{
				_requiredDiscoveries = new string[0];
			}

			return _requiredDiscoveries;
		}
	}
	
	public string ResearchGroupId
	{
		get
		{
			return _groupId;
		}
	}
	
	public List<GameData> UnlockData
	{
		get
		{
			return _unlockedData;
		}
	}

	public bool FoundRequiredDiscoveries(bool checkParentResearch = true)
	{
		if (_requiredDiscoveries != null)
		{
			for (int i = 0; i < _requiredDiscoveries.Length; i++)
			{
				if (!GameManager.Instance.DiscoveryMgr.IsFound(_requiredDiscoveries[i]))
				{
					return false;
				}
			}
		}

		if (checkParentResearch)
		{
			// Each required research is checked together with its own parents, so the walk covers
			// the whole chain of prerequisites.
			foreach(GDResearch gdr in RequiredResearch)
			{
				if (!gdr.FoundRequiredDiscoveries(true))
				{
					return false;
				}
			}
		}

		return true;
	}

	public int ResearchPoints
	{
		get
		{
			return _researchPointsCost;
		}
	}

	public string Type
	{
		get
		{
			return _type;
		}
	}

	public string Id()
	{
		return _name;
	}

	public string ParentId()
	{
		return _parentResearch;
	}
}
