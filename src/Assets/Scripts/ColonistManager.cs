/*
 * Keeps the live list of colonists and a population cap per colonist group, and creates new
 * colonists from game data with random attributes, quirks, starting jobs, names and colors. Adding
 * or removing a colonist, or a colonist entering or leaving a facility, recomputes caps and then
 * oxygen deprivation. Oxygen deprivation tags random in-facility colonists of an over-cap group
 * with an "oxygen_deprivation" effect, or clears that effect once the group fits. Name and color
 * pools are filled in OnModsLoaded, and caps and the portrait renderer are set up when the mode
 * switches to GameWorld, so those calls must come before spawning or cap checks give useful
 * results. Save and load write each colonist under a "colonists" element and rebuild it through
 * SpawnLoadColonist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class ColonistManager : IManager, IManagerUpdate, IManagerSaveLoad, IManagerModsLoaded
{
	/// <summary>
	/// List order is the cycling order used by GetNextColonist and GetPreviousColonist.
	/// </summary>
	private List<GDColonist> _colonists;
	/// <summary>
	/// Cap per group, empty until InitColonistCaps runs. A cap of 0 is skipped by the capacity
	/// checks and by the oxygen update.
	/// </summary>
	private Dictionary<GDColonistGroup, int> _colonistCaps;
	/// <summary>
	/// GetRandomName draws from the first entry whose key matches the gender or Either.
	/// </summary>
	private Dictionary<Enums.EGender, List<String>> _firstNames;
	private List<String> _lastNames;
	/// <summary>
	/// Keyed by group name; values are color strings taken from palettes named "skincolors_" plus
	/// the group name.
	/// </summary>
	private Dictionary<String, List<String>> _skinColors;
	private Dictionary<String, List<String>> _hairColors;
	/// <summary>
	/// Created on entering GameWorld; while it is null, RequestPortrait does nothing.
	/// </summary>
	private ColonistPortraitRenderer _portraitRenderer;

	#region Colonist Spawning
	/// <summary>
	/// Carries attribute values and a type id into the SpawnColonist overload that takes it, which
	/// copies them onto the new colonist.
	/// </summary>
	public class ColonistSpawnData
	{
		public int Smarts;
		public int Muscles;
		public int Athletics;
		public String ColonistTypeId;
		public ColonistSpawnData()
		{

		}
		/// <summary>
		/// Indices 0, 1 and 2 map to Smarts, Muscles and Athletics; any other index is ignored here
		/// and reads as 0 in GetAttributeValue.
		/// </summary>
		private void SetAttributeValue(int index, int value)
		{
			switch (index)
			{
				case 0: Smarts = value; break;
				case 1: Muscles = value; break;
				case 2: Athletics = value; break;
			}
		}
		private int GetAttributeValue(int index)
		{
			int ret = 0;
			switch (index)
			{
				case 0: ret = Smarts; break;
				case 1: ret = Muscles; break;
				case 2: ret = Athletics; break;
			}
			return ret;
		}

		/// <summary>
		/// Spreads numPoints over the three attributes in turn, drawing a random share each step
		/// and keeping each attribute at 9 or below. A draw of 0 uses up a check without moving to
		/// the next attribute. A draw that would pass 9 is dropped but still moves on. After 50
		/// checks some points may be left unspent. Example: 5 points, draw 3 goes to Smarts (2
		/// left), then draw 2 goes to Muscles.
		/// </summary>
		public void AddStartingAttributeValues(int numPoints)
		{
			int pointsToAllocate = numPoints;
			int attrIndex = 0;
			int maxChecks = 50;
			int numChecks = 0;
			while (pointsToAllocate > 0 && numChecks < maxChecks)
			{
				numChecks++;
				// The integer Range excludes its maximum, so this yields 0 through
				// pointsToAllocate inclusive.
				int points = UnityEngine.Random.Range(0, pointsToAllocate + 1);
				if (points == 0)
					continue;

				int curValue = GetAttributeValue(attrIndex);
				int newValue = curValue + points;
				if (newValue <= 9)
				{
					SetAttributeValue(attrIndex, newValue);
					pointsToAllocate -= points;
				}
				attrIndex++;
				if (attrIndex > 2)
					attrIndex = 0;
			}
		}
	}
	#endregion
	#region Events
	/// <summary>
	/// Each callback is invoked only after the matching state change, and only if something is
	/// subscribed.
	/// </summary>
	public Action<ColonistManager> CBColonistCountChanged;
	public Action<ColonistManager, GDColonist, EColonistSpawnSource> CBColonistSpawned;
	public Action<GDColonist> CBColonistRemoved;
	public Action<ColonistManager, GDColonist, GDGOAPAction> CBColonistActionComplete;
	public Action<GDColonist, GDJobRole> CBColonistAssignedJobRole;
	public Action<int> CBColonistCapChanged;

	#endregion
	#region Constructor
	public ColonistManager()
	{
		_colonists = new List<GDColonist>();
		_firstNames = new Dictionary<Enums.EGender, List<String>>();
		_lastNames = new List<String>();
		_skinColors = new Dictionary<String, List<String>>();
		_hairColors = new Dictionary<String, List<String>>();
		_colonistCaps = new Dictionary<GDColonistGroup, int>();
	}
	#endregion

	#region Colonist Management
	/// <summary>
	/// A null colonist is ignored. The facility subscriptions keep caps and oxygen current as the
	/// colonist moves, and oxygen is updated before the events fire so listeners see the new
	/// effects.
	/// </summary>
	public void AddColonist(GDColonist c, EColonistSpawnSource spawnSource)
	{
		if (c == null)
			return;

		_colonists.Add(c);
		c.CBColonistEnteredFacility += OnColonistEnterFacility;
		c.CBColonistLeftFacility += OnColonistExitFacility;
		UpdateOxygenDeprivation();

		if (CBColonistSpawned != null)
			CBColonistSpawned(this, c, spawnSource);

		if (CBColonistCountChanged != null)
			CBColonistCountChanged(this);
	}
	public void RemoveColonist(GDColonist c)
	{
		// While the world manager reports unloading, the list, the events and oxygen are left
		// untouched.
		if (Singleton<GameManager>.Instance.WorldMgr.UnLoading)
			return;

		_colonists.Remove(c);
		if (CBColonistRemoved != null)
			CBColonistRemoved(c);

		UpdateOxygenDeprivation();

		if (CBColonistCountChanged != null)
			CBColonistCountChanged(this);
	}
	/// <summary>
	/// Caps are refreshed before oxygen because the oxygen pass reads the caps.
	/// </summary>
	private void OnColonistEnterFacility(GDColonist obj)
	{
		UpdateColonistCaps();
		UpdateOxygenDeprivation();
	}
	private void OnColonistExitFacility(GDColonist obj)
	{
		UpdateColonistCaps();
		UpdateOxygenDeprivation();
	}
	public void ColonistJobRoleChanged(GDColonist colonist, GDJobRole jobRole)
	{
		if (CBColonistAssignedJobRole != null)
			CBColonistAssignedJobRole(colonist, jobRole);
	}
	public int ColonistCap(GDColonistGroup group)
	{
		// An unknown group returns 0, the same value the capacity checks treat as uncapped.
		if (_colonistCaps.ContainsKey(group))
			return _colonistCaps[group];

		return 0;
	}
	public Dictionary<GDColonistGroup, int> ColonistCaps
	{
		get
		{
			// Lazily builds the caps so callers reading them before GameWorld still see every
			// group.
			if (_colonistCaps.Count == 0)
				InitColonistCaps();

			return _colonistCaps;
		}
	}
	/// <summary>
	/// Counts colonists inside and outside facilities and needs exact equality. With a cap of 4,
	/// four colonists give true, while five give false and are reported by
	/// ColonistGroupOverCapacity instead.
	/// </summary>
	public bool ColonistGroupAtCapacity(String GroupId)
	{
		foreach (KeyValuePair<GDColonistGroup, int> kvp in _colonistCaps)
		{
			if (kvp.Key.Name != GroupId || kvp.Value == 0)
				continue;

			if (NumColonistsOfGroup(GroupId) == kvp.Value)
				return true;
		}
		return false;
	}
	public bool ColonistGroupOverCapacity(String GroupId)
	{
		foreach (KeyValuePair<GDColonistGroup, int> kvp in _colonistCaps)
		{
			if (kvp.Key.Name != GroupId || kvp.Value == 0)
				continue;

			if (NumColonistsOfGroup(GroupId) > kvp.Value)
				return true;
		}
		return false;
	}
	private void InitColonistCaps()
	{
		// Resets every group to its base PopulationCap from the database, discarding provider
		// bonuses until UpdateColonistCaps adds them back.
		_colonistCaps.Clear();

		List<GameData> groups = MF.Core.GM.DB.GetAllOfType(typeof(GDColonistGroup));
		foreach (GDColonistGroup g in groups)
		{
			_colonistCaps.Add(g, g.PopulationCap);
		}
	}
	public void UpdateColonistCaps()
	{
		if (_colonistCaps.Count == 0)
			InitColonistCaps();

		// Looping over a copy lets the loop write new values into _colonistCaps without changing
		// the collection being enumerated.
		Dictionary<GDColonistGroup, int> caps = new Dictionary<GDColonistGroup, int>(_colonistCaps);
		foreach(KeyValuePair<GDColonistGroup, int> pair in caps)
		{
			// The cap is the base plus the Amount of each built, operational provider for this
			// group; for example, a base of 2 with two providers of 4 gives 10.
			int capVal = pair.Key.PopulationCap;
			//get housing and comms
			HashSet<EntityComponent> capProviders = MF.Core.GM.ComponentsMgr.FindComponents<CColonistCapProvider>();
			foreach (CColonistCapProvider h in capProviders)
			{
				if (GenUtil.IsEntityBuilt(h.ParentAsEntity) == false)
					continue;

				if (GenUtil.IsEntityOperational(h.ParentAsEntity) == false)
					continue;

				if (h.ColonistGroupId == pair.Key.Name)
					capVal += h.Amount;
			}
			// Only a positive total that differs from the stored one is written, so a total of 0
			// leaves the old cap in place. The event carries just the number, not the group.
			if (capVal > 0 && capVal != pair.Value)
			{
				_colonistCaps[pair.Key] = capVal;
				if (CBColonistCapChanged != null)
					CBColonistCapChanged(capVal);

				UpdateOxygenDeprivation();
			}
		}
		caps.Clear();
		caps = null;
	}
	/// <summary>
	/// Returns early with no colonists. Otherwise, for each capped group it compares in-facility
	/// colonists with the cap and adds or clears oxygen deprivation.
	/// </summary>
	private void UpdateOxygenDeprivation()
	{
		if (ColonistsCount == 0)
			return;

		foreach (KeyValuePair<GDColonistGroup, int> pair in _colonistCaps)
		{
			if (pair.Value == 0)
				continue;

			int numCols = NumColonistsOfGroup(pair.Key.Name, false);

			if (numCols > pair.Value)
			{
				// Only the shortfall not yet covered is added; for example, cap 3 with 5 inside
				// and 1 already deprived gives 1 more.
				int numToLose = numCols - pair.Value - NumColonistsWithOxygenDeprivation(pair.Key);
				if(numToLose <= 0)
					continue;

				// Holds living in-facility colonists of every group; the loop below filters by
				// group, and the shuffle makes the choice random.
				List<GDColonist> potentialCols = _colonists.Where(c => c.IsDead == false && c.IsInFacility).ToList();
				potentialCols.Shuffle();

				int added = 0;
				for (int i = 0; i < potentialCols.Count; i++)
				{
					if (potentialCols[i].Group != pair.Key)
						continue;

					if (added >= numToLose)
						break;

					potentialCols[i].AddAttributeEffect("oxygen_deprivation");
					added++;
				}
			}
			else
			{
				// At or under the cap, the effect is removed from every colonist of the group,
				// inside or outside a facility.
				int numToGain = NumColonistsWithOxygenDeprivation(pair.Key);
				if (numToGain > 0)
				{
					foreach(GDColonist col in _colonists)
					{
						if (col.Group.Name == pair.Key.Name)
							col.RemoveAttributeEffect("oxygen_deprivation");
					}
				}
			}
		}
	}
	private int NumColonistsWithOxygenDeprivation(GDColonistGroup group)
	{
		// Counts across the whole group, not only colonists inside facilities.
		int numCols = NumColonistsOfGroup(group.Name);
		if (numCols == 0)
			return 0;

		int numWithDep = 0;
		foreach(GDColonist c in _colonists)
		{
			if (c.Group.Name != group.Name)
				continue;

			if (c.HasAttributeEffect("oxygen_deprivation"))
				numWithDep++;
		}

		return numWithDep;
	}
	public int NumColonistsAssignedWithJob(string jobRoleId)
	{
		int num = 0;
		foreach (GDColonist c in _colonists)
		{
			// A colonist is counted once if its controller reports the role.
			if(c.JobRolesController.HasJobRole(jobRoleId))
				num++;
		}
		return num;
	}
	#endregion
	#region Properties
	public List<GDColonist> Colonists
	{
		// Returns the list itself, so callers that change it skip AddColonist's subscriptions and
		// events.
		get {return _colonists;}
	}
	public int ColonistsCount
	{
		get { return _colonists.Count; }
	}
	public int NumColonistsOfGroup(String groupId, bool includeOutOfFacility = true)
	{
		return _colonists.Where(c =>
		{
			// With includeOutOfFacility false, only colonists whose IsInFacility is true are
			// counted.
			return c.Group.Name == groupId && (includeOutOfFacility ? true : c.IsInFacility);
		}).Count();
	}
	#endregion
	#region Public Methods
	public GDColonist GetNextColonist(GDColonist colonist)
	{
		// Null selects the first colonist and a single colonist returns itself. Otherwise the
		// result is the one after the match, wrapping around, so with three colonists index 2
		// gives index 0. A colonist not in the list gives the first.
		if (_colonists.Count == 0)
			return null;

		if (colonist == null)
			return _colonists[0];

		if (_colonists.Count <= 1)
			return colonist;

		int index = 0;
		for (int i = 0; i < _colonists.Count; i++)
		{
			if (_colonists[i] == colonist)
			{
				index = i + 1;
				if (index >= _colonists.Count)
					index = 0;
			}
		}

		return _colonists[index];
	}

	public GDColonist GetPreviousColonist(GDColonist colonist)
	{
		// Mirrors GetNextColonist, wrapping from index 0 to the last colonist.
		if (_colonists.Count == 0)
			return null;

		if (colonist == null)
			return _colonists[0];

		if (_colonists.Count <= 1)
			return colonist;

		int index = 0;
		for (int i = 0; i < _colonists.Count; i++)
		{
			if (_colonists[i] == colonist)
			{
				index = i - 1;
				if (index < 0)
					index = _colonists.Count - 1;
			}
		}

		return _colonists[index];
	}
	#endregion
	#region Private Methods

	private void LoadNames()
	{
		// Clears first so reloading mods does not duplicate names, then merges every
		// GDColonistNames record.
		if (_firstNames != null)
			_firstNames.Clear();

		if (_lastNames != null)
			_lastNames.Clear();

		List<GDColonistNames> cNames = MF.Core.GM.DB.FindAllOfType<GDColonistNames>();
		foreach (GDColonistNames names in cNames)
		{
			AddFirstNames(names.FirstNames);
			AddLastNames(names.LastNames);
		}
	}
	private void LoadColors()
	{
		_skinColors.Clear();
		_hairColors.Clear();
		List<GameData> cols = MF.Core.GM.DB.GetAllOfType(typeof(GDColonistGroup));
		foreach (GDColonistGroup g in cols)
		{
			// A group with no palette gets no entry, so GetRandomSkinColor or GetRandomHairColor
			// returns the fallback for it.
			GDColorPalette skinPalette = MF.Core.GM.DB.FindDataByType<GDColorPalette>("skincolors_" + g.Name);
			if (skinPalette != null)
			{
				if (!_skinColors.ContainsKey(g.Name))
					_skinColors.Add(g.Name, new List<string>());

				_skinColors[g.Name].AddRange(skinPalette.HexColors);
			}
			GDColorPalette hairPalette = MF.Core.GM.DB.FindDataByType<GDColorPalette>("haircolors_" + g.Name);
			if (hairPalette != null)
			{
				if (!_hairColors.ContainsKey(g.Name))
					_hairColors.Add(g.Name, new List<string>());

				_hairColors[g.Name].AddRange(hairPalette.HexColors);
			}
		}
	}
	/// <summary>
	/// Appends to any existing gender list, keeping duplicates; a null dictionary is ignored.
	/// </summary>
	public void AddFirstNames(Dictionary<Enums.EGender, List<string>> firstNames)
	{
		if (firstNames == null)
			return;

		int num = 0;

		foreach (KeyValuePair<Enums.EGender, List<string>> kvp in firstNames)
		{
			if (!_firstNames.ContainsKey(kvp.Key))
				_firstNames.Add(kvp.Key, new List<string>());

			foreach (string str in kvp.Value)
			{
				_firstNames[kvp.Key].Add(str);
				num++;
			}
		}
	}
	public void AddLastNames(List<String> lastNames)
	{
		if (lastNames == null)
			return;

		// A null list is ignored; duplicates are kept.
		_lastNames.AddRange(lastNames);
	}
	/// <summary>
	/// Appends each key's colors to the existing pool, creating the list on first use.
	/// </summary>
	public void AddSkinColors(Dictionary<String, List<String>> skinColors)
	{
		foreach (KeyValuePair<String, List<String>> kvp in skinColors)
		{
			if (!_skinColors.ContainsKey(kvp.Key))
				_skinColors.Add(kvp.Key, new List<string>());

			foreach (String str in kvp.Value)
			{
				_skinColors[kvp.Key].Add(str);
			}
		}
	}
	/// <summary>
	/// Same merge as AddSkinColors, for hair color pools.
	/// </summary>
	public void AddHairColors(Dictionary<String, List<String>> haircolors)
	{
		foreach (KeyValuePair<String, List<String>> kvp in haircolors)
		{
			if (!_hairColors.ContainsKey(kvp.Key))
				_hairColors.Add(kvp.Key, new List<string>());

			foreach (String str in kvp.Value)
			{
				_hairColors[kvp.Key].Add(str);
			}
		}
	}
	public GDColonist FindColonist(int InstanceID)
	{
		// Linear scan; returns null when no colonist has that instance id.
		foreach (GDColonist c in _colonists)
		{
			if (c.InstanceID == InstanceID)
				return c;
		}

		return null;
	}
	public GDColonist FindColonist(Cell c)
	{
		foreach (GDColonist col in _colonists)
		{
			// Returns the first colonist whose entity's primary cell is the given cell.
			if (col.ColonistEntity.PrimaryCell == c)
				return col;
		}

		return null;
	}
	public void ColonistCompleteAction(GDColonist c, GDGOAPAction action)
	{
		if (CBColonistActionComplete != null)
			CBColonistActionComplete(this, c, action);
	}

		public GDColonist SpawnLoadColonist(string type, int instanceId)
	{
		// Used by OnLoadGame to rebuild a saved colonist with its saved instance id. It is
		// registered as WorldGen, and null is returned if the database cannot create it.
		GDColonist c = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(type, instanceId) as GDColonist;
		if (c != null)
			AddColonist(c, EColonistSpawnSource.WorldGen);
		return c;
	}
	public GDColonist SpawnColonist(Cell location, EColonistSpawnSource spawnSource, ColonistSpawnData spawnData)
	{
		//Create Colonist
		GDColonist c = MF.Core.GM.DB.GetInstanceOf(spawnData.ColonistTypeId, -1) as GDColonist;
		c.Smarts.SetCurrentValue(spawnData.Smarts);
		c.Muscles.SetCurrentValue(spawnData.Muscles);
		c.Athletics.SetCurrentValue(spawnData.Athletics);

		//Give colonist potential quirks (traits gathered at birth), between 0 and 2
		AddStartingQuirks(c);

		return c;
	}
	public GDColonist SpawnColonist(Cell location, EColonistSpawnSource spawnSource, string type)
	{
		// Passes -1 as the instance id.
		return SpawnColonist(location, spawnSource, -1, type);
	}
	public GDColonist SpawnColonist(Cell location, EColonistSpawnSource spawnSource, int instanceId = -1, string type="")
	{
		string typeToSearch = type;
		// With no type given, Range(0,2) returns 0 or 1, so male and female types are equally
		// likely.
		if (String.IsNullOrEmpty(type))
		{
			switch(UnityEngine.Random.Range(0,2))
			{
				case 0: typeToSearch = "male_colonist"; break;
				case 1: typeToSearch = "female_colonist"; break;
			}
		}

		GDColonist c = MF.Core.GM.DB.GetInstanceOf(typeToSearch, instanceId) as GDColonist;
		if (c == null)
		{
			Debug.LogError(this + " :: Error Spawning GDColonist Of Type: " + typeToSearch);
			return null;
		}

		//Create Colonist
		if (c != null)
		{
			//Each attribute starts with a random value between 2-8
			AddStartingAttributeValues(c);
			// The count runs before AddColonist, so the first human spawned gets its attributes
			// raised to meet every allowed job.
			if (c.Group.Name == "cgrp_human" && NumColonistsOfGroup("cgrp_human") == 0)
				AddAttributesForAllAllowedJobs(c);

			//Spawn Colonist Entity
			c.SpawnColonistEntity(location);
			// Spawn and count events fire here, before quirks and starting jobs are added below.
			AddColonist(c, spawnSource);
		}


		//Give colonist potential quirks (traits gathered at birth), between 0 and 2
		AddStartingQuirks(c);

		//Give colonist some starting jobs
		AssignStartingJobs(c);

		return c;
	}

	public GDColonist SpawnFromRandomProfile(string groupId, EColonistSpawnSource spawnSource, bool addColonist = true)
	{
		// The group needs at least one profile; with none, Range(0,0) returns 0 and indexing the
		// empty list throws.
		List<GDColonistSpawnProfile> pros = MF.Core.GM.DB.FindAllOfType<GDColonistSpawnProfile>().
			Where(sp => sp.GroupId == groupId).ToList();

		GDColonistSpawnProfile profile = pros[UnityEngine.Random.Range(0, pros.Count)];
		GDColonist c = MF.Core.GM.ColonistMgr.SpawnFromProfile(profile);
		if (addColonist)
			AddColonist(c, spawnSource);

		return c;
	}

	public GDColonist SpawnFromProfile(GDColonistSpawnProfile profile)
	{
		// Picks a random colonist template of the profile's group, creates an instance, then
		// applies the profile's outfit colors, job roles and attribute ranges. The result is not
		// added to the manager here.
		GDColonistGroup group = MF.Core.GM.DB.FindDataByType<GDColonistGroup>(profile.GroupId, false);
		List<GDColonist> validCols = MF.Core.GM.DB.GetAllOfType(typeof(GDColonist)).
			Cast<GDColonist>().Where(c => c.GroupId == group.Name).ToList();

		int index = UnityEngine.Random.Range(0, validCols.Count);

		GDColonist template = validCols[index];
		if (template == null)
			return null;
					
		GDColonist c = MF.Core.GM.DB.GetInstanceOf(template.Name) as GDColonist;
		for (int i = 0; i < profile.DefaultOutfitColors.Length; i++)
		{
			c.SetOutfitColor(i, profile.DefaultOutfitColors[i]);
		}
		for(int i = 0; i < profile.DefaultJobRoles.Length; i++)
		{
			// Default roles fill slots in profile order; only the first also gets a priority from
			// Range(2,8), which is 2 to 7.
			c.JobRolesController.SetAssignedJobRole(profile.DefaultJobRoles[i], i);
			if (i == 0) //Set the first available slot as high Prio
			{
				c.JobRolesController.SetJobRole(profile.DefaultJobRoles[i], UnityEngine.Random.Range(2, 8));
			}
		}
		c.Smarts.SetCurrentValue(UnityEngine.Random.Range(profile.AttrSmartsMin, profile.AttrSmartsMax));
		c.Muscles.SetCurrentValue(UnityEngine.Random.Range(profile.AttrMusclesMin, profile.AttrMusclesMax));
		c.Athletics.SetCurrentValue(UnityEngine.Random.Range(profile.AttrAthleticsMin, profile.AttrAthleticsMax));
		AddStartingQuirks(c);

		return c;
	}

	private void AddStartingAttributeValues(GDColonist c)
	{
		// Integer Range excludes 9, so each attribute starts between 2 and 8.
		c.Smarts.SetCurrentValue(UnityEngine.Random.Range(2, 9));
		c.Muscles.SetCurrentValue(UnityEngine.Random.Range(2, 9));
		c.Athletics.SetCurrentValue(UnityEngine.Random.Range(2, 9));

		List<GDJobRole> roles = MF.Core.GM.DB.FindAllOfType<GDJobRole>();

		bool canDo = false;
		foreach (GDJobRole jr in roles)
		{
			if (!c.JobAllowed(jr))
				continue;

			if (jr.CanBeAssignedTo(c))
			{
				canDo = true;
				break;
			}
		}

		// If no allowed role is assignable, roles are shuffled until an allowed one comes first,
		// and each attribute below that role's minimum is raised to it. The loop ends only once an
		// allowed role is drawn.
		if (!canDo)
		{
			Debug.Log(c.ColonistName + " :: Can't do any jobs from random attribute assingment. Fixing...");
			while (!canDo)
			{
				roles.Shuffle();
				GDJobRole role = roles[0];
				if (c.JobAllowed(role))
				{
					foreach (KeyValuePair<string, float> kvp in role.MinSkills)
					{
						GDAttribute attr = c.Attributes.Get(kvp.Key);
						if (attr.Current < kvp.Value)
							attr.SetCurrentValue(kvp.Value);
					}
					Debug.Log(c.ColonistName + " :: Couldn't do any jobs from random attribute assingment. Fixed.");
					canDo = true;
					break;
				}
			}
		}
	}

	public void Fix_CantDoAnyJobs(GDColonist c)
	{
		// Applies the same check and repair as the end of AddStartingAttributeValues to an
		// existing colonist.
		List<GDJobRole> roles = MF.Core.GM.DB.FindAllOfType<GDJobRole>();

		bool canDo = false;
		foreach (GDJobRole jr in roles)
		{
			if (!c.JobAllowed(jr))
				continue;

			if (jr.CanBeAssignedTo(c))
			{
				canDo = true;
				break;
			}
		}

		if (!canDo)
		{
			Debug.Log(c.ColonistName + " :: Can't do any jobs from random attribute assingment. Fixing...");
			while (!canDo)
			{
				roles.Shuffle();
				GDJobRole role = roles[0];
				if (c.JobAllowed(role))
				{
					foreach (KeyValuePair<string, float> kvp in role.MinSkills)
					{
						GDAttribute attr = c.Attributes.Get(kvp.Key);
						if (attr.Current < kvp.Value)
							attr.SetCurrentValue(kvp.Value);
					}
					Debug.Log(c.ColonistName + " :: Couldn't do any jobs from random attribute assingment. Fixed.");
					canDo = true;
					break;
				}
			}
		}
	}


	public bool CanDoAtleastOneJob(GDColonist c)
	{
		// True as soon as one role is both allowed for the colonist and assignable to it.
		List<GDJobRole> roles = MF.Core.GM.DB.FindAllOfType<GDJobRole>();

		bool canDo = false;
		foreach (GDJobRole jr in roles)
		{
			if (!c.JobAllowed(jr))
				continue;

			if (jr.CanBeAssignedTo(c))
			{
				canDo = true;
				break;
			}
		}

		return canDo;
	}

	//Meant to be used only by humans because all other colonist groups shouldnt start with lower stats
	private void AddAttributesForAllAllowedJobs(GDColonist c)
	{
		// Roles the colonist can already take are skipped. For each other allowed role, attributes
		// below its minimums are raised, leaving higher values unchanged.
		List<GDJobRole> roles = MF.Core.GM.DB.FindAllOfType<GDJobRole>();

		foreach (GDJobRole jr in roles)
		{
			if (!c.JobAllowed(jr))
				continue;

			if (jr.CanBeAssignedTo(c))
				continue;

			//Colonist can't do this job, add the difference to attributes
			foreach (KeyValuePair<string, float> kvp in jr.MinSkills)
			{
				GDAttribute attr = c.Attributes.Get(kvp.Key);
				if(attr.Current < kvp.Value)
					attr.SetCurrentValue(kvp.Value);
			}
		}
	}

	/// <summary>
	/// Same point-spreading rule as ColonistSpawnData.AddStartingAttributeValues, applied directly
	/// to the colonist's attributes with a cap of 9.
	/// </summary>
	private void AddStartingAttributeValues(int numPoints, GDColonist c)
	{
		int pointsToAllocate = numPoints;
		int attrIndex = 0;
		int maxChecks = 50;
		int numChecks = 0;
		while (pointsToAllocate > 0 && numChecks < maxChecks)
		{
			numChecks++;
			int points = UnityEngine.Random.Range(0, pointsToAllocate + 1);
			if (points == 0)
				continue;

			GDAttribute b = null;
			switch (attrIndex) {
				case 0:
					b = c.Smarts;
					break;
				case 1:
					b = c.Muscles;
					break;
				case 2:
					b = c.Athletics;
					break;
			}
			float total = b.Current + points;
			if (total <= 9)
			{
				b.SetCurrentValue(total);
				pointsToAllocate -= points;
			}
			attrIndex++;
			if (attrIndex > 2)
				attrIndex = 0;
		}
	}
	private void AddStartingQuirks(GDColonist c)
	{
		// Makes 0, 1 or 2 draws from all quirks. A draw is applied only when its required group
		// matches the colonist's, so fewer may land, and the same quirk can be drawn twice.
		int numQuirks = UnityEngine.Random.Range(0, 3);
		if (numQuirks > 0)
		{
			List<GameData> quirks = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDQuirk));
			for (int i = 0; i < numQuirks; i++)
			{
				int index = UnityEngine.Random.Range(0, quirks.Count);
				GDQuirk q = quirks[index] as GDQuirk;


				if (q != null && q.RequiredColonistGroup.Name == c.Group.Name)
				{
					GDAttribute attr = c.Attributes.Get(q.AttributeID);
					if (attr != null && attr.Effectors != null)
					{
						if (attr.Effectors.Keys.Where(e =>
						{
							return false;
						}).Any())
						{
							continue;
						}
					}
					c.AddAttributeEffect(quirks[index].Name);
					// A quirk that changes c_health's maximum also fills current health to the new
					// maximum.
					if (q.Target == Enums.EAttrEffectTarget.Max)
					{
						GDAttribute colAttr = c.FindAttribute(q.AttributeID);
						if (colAttr != null && colAttr.Name == "c_health")
							colAttr.SetCurrentValue(colAttr.Max);
					}
				}
			}
		}
	}

	private void AssignStartingJobs(GDColonist c)
	{
		List<GDJobRole> roles = MF.Core.GM.DB.FindAllOfType<GDJobRole>();
		//I need it sorted so jobs that have lower chance of failure go first
		//If Colonist can do them, they should do them
		roles = roles.OrderByDescending(jr => jr.SuccessChance(c.JobRolesController)).ToList();
		int numAssignedRoles = 0;
		foreach (GDJobRole jr in roles)
		{
			// An empty AllowedJobs list permits every role.
			if (c.AllowedJobs.Count > 0 && !c.AllowedJobs.Contains(jr.Name))
					continue;
			
			if (!jr.CanBeAssignedTo(c))
				continue;

			// At most three roles are assigned, into slots 0, 1 and 2.
			if (numAssignedRoles >= 3)
				break;

			c.JobRolesController.SetAssignedJobRole(jr, numAssignedRoles);
			numAssignedRoles++;
		}
	}
	public String GetRandomName(Enums.EGender gender)
	{
		String firstName = String.Empty;

		//Get a First Name
		int nameIndex = 0;
		// When both the gender and Either have lists, whichever the dictionary enumerates first is
		// used.
		foreach (KeyValuePair<Enums.EGender, List<String>> kvp in _firstNames)
		{
			if (kvp.Key == gender || kvp.Key == Enums.EGender.Either)
			{
				nameIndex = UnityEngine.Random.Range(0, kvp.Value.Count);
				firstName = kvp.Value[nameIndex];
				break;
			}
		}

		//Get a Last Name
		nameIndex = UnityEngine.Random.Range(0, _lastNames.Count);
		// Needs at least one last name; with none, Range(0,0) gives 0 and this indexing throws
		// outside the try.
		String lastName = _lastNames[nameIndex];

		try
		{
			// Capitalizes the first letters, so "ada" and "stone" become "Ada Stone". An empty
			// first name throws here, and the catch leaves both names as drawn.
			firstName = Char.ToUpper(firstName[0]) + firstName.Substring(1);
			lastName = Char.ToUpper(lastName[0]) + lastName.Substring(1);
		}
		catch
		{
		}

		return firstName + " " + lastName;
	}
	public string GetRandomSkinColor(GDColonistGroup group)
	{
		// Requires a non-empty pool for the group's name; otherwise the fixed fallback string is
		// returned.
		if (_skinColors.ContainsKey(group.Name) && _skinColors[group.Name].Count > 0)
		{
			int index = UnityEngine.Random.Range(0, _skinColors[group.Name].Count);
			return _skinColors[group.Name][index];
		}

		//Nothing found, return a fallback color
		return "#FF0000";
	}
	public string GetRandomHairColor(GDColonistGroup group)
	{
		if (_hairColors.ContainsKey(group.Name) && _hairColors[group.Name].Count > 0)
		{
			int index = UnityEngine.Random.Range(0, _hairColors[group.Name].Count);
			return _hairColors[group.Name][index];
		}

		//Nothing found, return a fallback color
		return "#FF0000";
	}


	public void RequestPortrait(GDColonist c)
	{
		// Does nothing outside GameWorld, where the renderer has not been created.
		if (_portraitRenderer != null)
			_portraitRenderer.RequestPortrait(c);
	}


	#endregion

	#region Update
	public void UpdateRaw(float deltaTime)
	{
		//Switch Colonists
		EColonist c = MF.Core.GM.SelectionMgr.SelectedEntity as EColonist;
		GDColonist selectedCol = c != null ? c.ColonistData : null;
		GDColonist nextCol = null;
		if (MF.Core.GM.InputMgr.GetButtonUp("ink_nextcolonist"))
		{
			nextCol = GetNextColonist(selectedCol);
		}
		// If both buttons are released in one frame, this check runs second, so previous wins.
		if (MF.Core.GM.InputMgr.GetButtonUp("ink_prevcolonist"))
		{
			nextCol = GetPreviousColonist(selectedCol);
		}

		// Selection changes only when the target differs from the current entity.
		if (nextCol != null && nextCol.ColonistEntity != c)
		{
			MF.Core.GM.SelectionMgr.SetSelectedClickEntity(nextCol.ColonistEntity);
		}
	}
	public void Update(float deltaTime)
	{
		// The list must not change during this loop, since List enumeration throws on
		// modification.
		foreach (GDColonist c in _colonists)
		{
			c.Update(deltaTime);
		}
	}
	#endregion
	public void OnModsLoaded()
	{
		// Names load before colors; both pools are rebuilt from the current database.
		LoadNames();
		LoadColors();
	}
	public void OnGameModeChange(GameMode mode)
	{
		if(mode == GameMode.GameWorld)
		{
			// Resetting to base caps before adding providers stops bonuses carried from an earlier
			// world from stacking.
			InitColonistCaps();
			UpdateColonistCaps();

			GameObject prefrenderer = MF.Core.GM.DB.GetResource<GameObject>("Camera/ColonistPortraitRenderer");
			GameObject go = GameObject.Instantiate(prefrenderer, Vector3.zero, Quaternion.identity);
			_portraitRenderer = go.GetComponent<ColonistPortraitRenderer>();
		}
		else
		{
			// Leaving GameWorld destroys the renderer if one exists.
			if (_portraitRenderer != null)
				_portraitRenderer.Destroy();
		}
	}

	#region Save/Load
	public void Reset()
	{
		// Always takes the first entry, so removal never skips items. This bypasses
		// RemoveColonist, so no removal or count events fire.
		while(_colonists.Count > 0)
		{
			GDColonist c = _colonists[0];
			if (c != null)
				if (!c.Destroyed)
					c.Destroy();
			_colonists.Remove(c);
		}

		// With the list empty, the oxygen pass returns at once, leaving only the cap refresh.
		UpdateColonistCaps();
	}
	public String XmlId()
	{
		// Section key for this manager's data in save files.
		return "mgr_colonists";
	}
	public void OnSaveGame(XmlWriter writer)
	{
		//Colonists
		writer.WriteStartElement("colonists");

		// Iterates the GameManager singleton's colonist manager rather than this instance.
		foreach (GDColonist c in Singleton<GameManager>.Instance.ColonistMgr.Colonists)
		{
			c.OnSaveGame(writer);
		}

		writer.WriteEndElement();
	}
	public void OnLoadGame(XmlNode node)
	{
		// Each "c" element under "colonists" holds the type id in "id" and the instance id in
		// "iid". A missing "iid" leaves -1, and a value that fails to parse is logged.
		XmlNodeList colonists = node.SelectNodes("colonists/descendant::c");
		foreach (XmlNode n in colonists)
		{
			String id = String.Empty;
			int iid = -1;
			foreach (XmlAttribute attr in n.Attributes)
			{
				if (attr.Name == "id")
					id = attr.Value;

				if (attr.Name == "iid")
				{
					if (!int.TryParse(attr.Value, out iid))
						Debug.LogError(this + " :: Error Loading Colonist Instance Id. New Instance Id Generated");
				}
			}

			GDColonist c = MF.Core.GM.ColonistMgr.SpawnLoadColonist(id, iid);
			// The colonist is already registered by SpawnLoadColonist before it reads the rest of
			// its node.
			if (c != null)
				c.OnLoadGame(n);
		}
	}
	#endregion
}
