/*
 * Holds one colonist's game data (appearance, name, attributes, inventory, job roles, outfit
 * colors and death state), kept apart from the EColonist scene entity that is spawned from it and
 * can be destroyed and respawned. OnCreated reads template properties, adds the passenger, job
 * role, stats and quirk components, and hooks attribute change callbacks. It returns early for
 * template objects, which leaves most fields null. Boarding a vehicle destroys the entity and
 * unboarding respawns it at the facility elevator, while entity cell and GOAP action events are
 * re-raised as colonist callbacks. OnSaveGame writes one "c" XML element. OnLoadGame reads it back
 * and dereferences the job role controller and outfit arrays, so OnCreated must have run first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class GDColonist: GameData
{
	protected int						_age;
	private Enums.EGender 				_gender;	
	private GDColonistGroup				_group;
	private string						_groupId;
	private string						_skinColor;
	private string						_hairColor;
	private string						_hairEntityId;
	private string[]					_accessoryIds;
	private CInventory					_inventory;
	private bool                  		_dead;
	private string                  	_entityId;
	private EColonist               	_colonistEntity;
	private int                 		_numOutfitColors;
	private string[]					_defaultOutfitColors;
	private string[]                	_outfitColors;			// Array of Hex Color Strings

	private List<string>				_allowableJobs;
	private CVehiclePassenger			_passenger;
	private CJobRolesController			_jobRoleController;
	private CAttributesColonist 		_attributes;
	private List<GDAilment>				_ailments;

	private RenderTexture				_portraitTexture;
	private Sprite						_portraitSprite;
	private Vector3						_portraitCameraOffset;
	private Vector3						_portaitCameraRotation;

	protected string					_colonistName = string.Empty;

	public System.Action<GDColonist, string>			CBDeath;
	public System.Action<GDColonist, Sprite> 			CBPortraitSpriteReady;
	public System.Action<GDColonist, string> 			CBNameChanged;
	public System.Action<GDColonist> 					CBColonistLeftFacility;
	public System.Action<GDColonist> 					CBColonistEnteredFacility;
	public System.Action<GDColonist, Cell> 				CBEnterCell;
	public System.Action<GDColonist, EColonist> 		CBColonistEntityCreated;
	public System.Action<GDColonist> 					CBColonistEntityDestroyed;
	public System.Action<GDColonist, GDGOAPAction> 		CBGOAPActionChanged;
	public System.Action<GDColonist, int, Color>		CBOutfitColorChanged;


	public System.Action<GDColonist>					CBTakeDamage;
	public System.Action<GDColonist>					CBRepairDamage;

	/// <summary>
	/// Default level cap; OnCreated replaces it with the "profession_cap" property for non-template
	/// colonists.
	/// </summary>
	private int							_jobLevelCap = 10;

	public GDColonist()
	{
		_infoUISectionClass = "UISectionColonistInfo";
	}

	public string 					AudioHurtPath										{ get; private set; }
	public string 					AudioDeathPath										{ get; private set; }

	public string 					ColonistName 
	{
		get{return _colonistName;}
		set
		{
			if(_colonistName != value)
			{
				_colonistName = value;

				if(CBNameChanged != null) CBNameChanged(this, _colonistName);
			}		
		}	
	}

	public override string 			DisplayName 
	{
		get 
		{
			return base.DisplayName;
		}
	}

	public override string 			TooltipText 
	{
		get 
		{			
			return string.Format("<b>{0}</b>", _colonistName);
		}
	}

	public int 						Age 												{get{return _age;} set{_age = value;}}
	public string [] 				AccessoryIds 										{get{return _accessoryIds;}}
	public string					HairHexColor 										{get{return _hairColor;}}
	public string					HairEntityId 										{get{return _hairEntityId;}}
	public string					SkinHexColor 										{get{return _skinColor;}}
	public int 						NumOutfitColors 									{get{return _numOutfitColors;}}
	public string[] 				OutfitColors 										{get{return _outfitColors;}}

	public Enums.EGender 			Gender 												{get{return _gender;}}
	public string 					GenderStr
	{
		get
		{
			string genderStr = string.Empty;
			switch(_gender)
			{
			case Enums.EGender.Male:
				genderStr = "cgender.male.name".Translate();
				break;
			case Enums.EGender.Female:
				genderStr = "cgender.female.name".Translate();
				break;
			case Enums.EGender.Either:
				genderStr = "cgender.either.name".Translate();
				break;
			}
			return genderStr;
		}
	}
	public GDColonistGroup			Group 												{get{return _group;}}
	public string					GroupId												{get{return _groupId;}}
	public string                	EntityId                                            {get{return _entityId;}}

    public EColonist              	ColonistEntity                                      {get{return _colonistEntity;}}
	public int                    	ProfessionCap                                       {get{return _jobLevelCap;}}
	/// <summary>
	/// The setter raises CBPortraitSpriteReady with the stored sprite, not the texture, and stores
	/// the new texture only after the listeners have run.
	/// </summary>
	public RenderTexture          	PortraitTexture                                     
	{
		get{return _portraitTexture;}
		set
		{
			if(CBPortraitSpriteReady != null) CBPortraitSpriteReady(this, _portraitSprite);
			_portraitTexture = value;
		}
	}

	public Sprite					PortraitSprite 
	{
		get{return _portraitSprite;}
		set
		{
			_portraitSprite = value;
			if(CBPortraitSpriteReady != null) CBPortraitSpriteReady(this, _portraitSprite);
		}
	}

	public Vector3					PortraitCameraOffset 								{get{return _portraitCameraOffset;}}
	public Vector3					PortraitCameraRotation 								{get{return _portaitCameraRotation;}}
	/// <summary>
	/// The checks run in order, so a dead colonist who is aboard a vehicle still reports the
	/// expedition label. Idle is reported whenever any link from the entity to its current GOAP
	/// action is missing.
	/// </summary>
	public string CurrentActionDescription 
	{
		get 
		{
			if(!IsInFacility ) return "uiseccinfo.actionexpedition.label".Translate();
			if(IsDead) return "uiseccinfo.actiondead.label".Translate();
			if(_colonistEntity == null || _colonistEntity.AIController == null || 
				_colonistEntity.AIController.GOAPAgent == null || _colonistEntity.AIController.GOAPAgent.CurrentAction == null)
			{
				return "uiseccinfo.actionidle.label".Translate();
			}
			else
			{
				return _colonistEntity.AIController.GOAPAgent.CurrentAction.Action.ActionDescription();
			}
		}
	}

	/// <summary>
	/// Reads _passenger, which only OnCreated assigns, so template objects have no passenger to
	/// query.
	/// </summary>
	public bool 					IsInFacility 										{get{return !_passenger.IsBoarded();}}
	public CVehiclePassenger 		PassengerData 										{get{return _passenger;}}
	public CInventory 				Inventory 											{get{return _inventory;}}

	/// <summary>
	/// Running doubles the base speed; athletics adds its bonus on top either way. Example: base 2
	/// and athletics 4 give a bonus of 0.2, so running is 2*2 + 2*0.2 = 4.4 and walking is 2 + 0.4
	/// = 2.4.
	/// </summary>
	public float MoveSpeed()
	{
		float moveSpeed = _attributes.GetByTag("c_movespeed").Current;
		if(ShouldRun())
		{
			moveSpeed = (moveSpeed * 2) + (moveSpeed * AthleticsSpeedBonus());
		}
		else
		{
			moveSpeed += (moveSpeed * AthleticsSpeedBonus());
		}
		return moveSpeed;
	}

	/// <summary>
	/// Each athletics point adds 5% of base move speed.
	/// </summary>
	public float AthleticsSpeedBonus()
	{
		return _attributes["c_athletics"].Current * 0.05f;
	}

	public GDAttribute WorkSpeed
	{
		get{return _attributes["c_workspeed"];}
	}

	/// <summary>
	/// Higher work speed gives a shorter delay: delay = clamp(max - speed, min, max), scaled by the
	/// job level's multiplier from GLookup, or 1 if the level has no entry. Example: min 0.2, max 2
	/// and speed 1.5 give 0.5; speed 2 gives 0, which is clamped up to 0.2. Without a work speed
	/// attribute the defaults 1, 0.2 and 2 give a delay of 1.
	/// </summary>
	public float ActionWorkDelayTime(GDGOAPAction action)
	{
		// Get the Job Role Associated With This Action
		GDJobRole jr = _jobRoleController.GetJobRoleWithAction(action.Name);
		// No job role owns this action, so the error is logged and a neutral delay of 1 is
		// returned.
		if(jr == null)
		{
			Debug.LogError(this + " :: Error Getting Attribute Bonus. No Job Role Found containing action '" + action.Name + "'");
			return 1f;
		}

		// Fractional levels are floored so they match the integer keys of the multiplier table.
		int jobLevel = Mathf.FloorToInt(_jobRoleController.JobRoleLevel(jr.Name));
		float speed = _attributes["c_workspeed"] == null ? 1f : _attributes["c_workspeed"].Current;
		float min = _attributes["c_workspeed"] == null ? 0.2f : _attributes["c_workspeed"].Min;
		float max = _attributes["c_workspeed"] == null ? 2f : _attributes["c_workspeed"].Max;
		float delay = Mathf.Clamp(max - speed, min, max);
		float lvlDelayMult = GLookup.ActionLevelDelayMultiplier.ContainsKey(jobLevel) ? GLookup.ActionLevelDelayMultiplier[jobLevel] : 1f;
		float time = delay * lvlDelayMult;
		return time;
	}

	/// <summary>
	/// Resolved lazily, because the override can be read before OnCreated has cached the component.
	/// </summary>
	public override CAttributes 	Attributes 											
	{ 
		get
		{
			if(_attributes == null)
				_attributes = this.FindComponent<CAttributesColonist>();

			return _attributes;
		}
	}

	public GDAttribute 				Health												{get{return _attributes["c_health"];}}
	public GDAttribute 				Hunger												{get{return _attributes["c_hunger"];}}
	public GDAttribute 				Fatigue												{get{return _attributes["c_sleep"];}}
	public GDAttribute 				Power												{get{return _attributes["c_power"];}}
	public GDAttribute 				Stress												{get{return _attributes["c_stress"];}}
	public GDAttribute 				Smarts												{get{return _attributes["c_smarts"];}}
	public GDAttribute 				Muscles												{get{return _attributes["c_muscles"];}}
	public GDAttribute 				Athletics											{get{return _attributes["c_athletics"];}}
	public CJobRolesController 		JobRolesController 									{get{return _jobRoleController;}}	
	public float  					JobLevelCap											{get{return _jobLevelCap;}}

	/// <summary>
	/// Only the group id is read here; OnCreated resolves it to the GDColonistGroup object.
	/// </summary>
	public override void 			OnLoaded()
	{
		base.OnLoaded ();

		_groupId = GetPropertyValue<string>("group");
	}

	public override void 			OnCreated ()
	{
		base.OnCreated ();

		// Template objects keep only the base data; none of the components or appearance below are
		// created for them.
		if(IsTemplateObject)
			return;

		_entityId                   				= GetPropertyValue<string>("entity_id");
		_jobLevelCap                				= GetPropertyValue<int>("profession_cap");
		_numOutfitColors 							= GetPropertyValue<int>("num_outfitcolors");
		// Default colors come as one "/"-separated string of hex colors.
		_defaultOutfitColors						= ExtString.CleanXmlStr(GetPropertyValue<string>("default_outfitcolors")).Split( new char[]{'/'} );


		// Slots that have no default get black. Example: with 3 colors and defaults
		// "#ff0000/#00ff00", slot 2 becomes "#000000".
		if(_numOutfitColors > 0)
		{
			_outfitColors = new string[NumOutfitColors];
			for(int i = 0; i < NumOutfitColors; i++)
			{
				if(i >= _defaultOutfitColors.Length)
					_outfitColors[i] = "#000000";
				else
					_outfitColors[i] = _defaultOutfitColors[i];
			}			
		}

		// A count mismatch is only logged; loading carries on with the padded array.
		if(_defaultOutfitColors.Length != _numOutfitColors)
		{
			Debug.LogError(this + " :: Error Loading Colonist Default Outfit Colors. Default count doesn't match number of outfit colors!");
		}

		// Boarding and unboarding drive Hide and Show; Destroy removes these handlers again.
		_passenger = AddComponent(new CVehiclePassenger()) as CVehiclePassenger;
		_passenger.CBBoarded += OnPassengerBoarded;
		_passenger.CBUnboarded += OnPassengerUnBoarded;

		_allowableJobs = new List<string>();
		InitAllowableJobs();

		// Inventory
		_inventory = FindComponent<CInventory>();
		// Inventory limits are not enforced here; MaxItems is later set from muscles, and
		// ShouldRun reads OverCapacity.
		_inventory.AllowOverCapacity = true;
		_inventory.ShowUIAllowedItems = false;

		// Job Roles
		_jobRoleController = AddComponent(new CJobRolesController()) as CJobRolesController;

		// Colonist Stats (Happiness / Health)
		AddComponent(new CColonistStats(true));		// Portrait Card Stats
		AddComponent(new CColonistStats(false));	// Inventory Card Stats

		AddComponent(new CColonistQuirks());		// Colonist Quirks

		// Attributes
		_attributes = FindComponent<CAttributesColonist>();
		// Muscle changes recompute inventory capacity in OnAttributeValueChanged.
		if(_attributes["c_muscles"] != null)
			_attributes["c_muscles"].CBValueChanged += OnAttributeValueChanged;

		// Health, hunger, sleep and stress all route to OnNeedsValueChanged, but only a health
		// change leads to damage, repair or death there.
		if(_attributes["c_health"] != null)
		{
			_attributes["c_health"].UseMaxValue = true;
			_attributes["c_health"].CBValueChanged += OnNeedsValueChanged;
		}
		if(_attributes["c_hunger"] != null)
		{
			_attributes["c_hunger"].UseMaxValue = true;
			_attributes["c_hunger"].CBValueChanged += OnNeedsValueChanged;
		}
		if(_attributes["c_sleep"] != null)
		{
			_attributes["c_sleep"].UseMaxValue = true;
			_attributes["c_sleep"].CBValueChanged += OnNeedsValueChanged;
		}
		if(_attributes["c_stress"] != null)
		{
			_attributes["c_stress"].UseMaxValue = true;
			_attributes["c_stress"].CBValueChanged += OnNeedsValueChanged;
		}

		// Gender
		_gender = GetPropertyValue<Enums.EGender>("gender");

		// NameType/Name/Misc
		_colonistName = Singleton<GameManager>.Instance.ColonistMgr.GetRandomName(_gender);
		// Group lookup uses _groupId, which OnLoaded has already read; the group then selects the
		// skin and hair colors below.
		_group = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDColonistGroup>(_groupId);

		// Set Hair
		InitHairEntity();				

		// Set Skin and Hair Colors
		_skinColor = Singleton<GameManager>.Instance.ColonistMgr.GetRandomSkinColor(_group);
		_hairColor = Singleton<GameManager>.Instance.ColonistMgr.GetRandomHairColor(_group);

		// Create Portrait Texture		
		_portraitTexture = new RenderTexture(128, 128, 24);
		_portraitTexture.name = "PortaitTexture";
		// When a property is absent, the portrait camera offset or rotation stays at the zero
		// vector.
		if(HasPropertyValue("portrait_cam_offset"))		_portraitCameraOffset = ExtVector3.FromXml(_portraitCameraOffset, GetPropertyValue<string>("portrait_cam_offset"));
		if(HasPropertyValue("portrait_cam_rotation"))	_portaitCameraRotation = ExtVector3.FromXml(_portaitCameraRotation, GetPropertyValue<string>("portrait_cam_rotation"));

		// Enums.EColonistAccessory Accessories
		_accessoryIds = new string[3];
		// Fills up to three accessory slots from a shuffled list. An accessory is skipped if it is
		// the wrong gender, already chosen, or shares a tag with one already chosen. Every
		// accessory that passes those filters uses up a slot even if its spawn roll fails, so a
		// failed roll leaves that slot null. Example: if the first eligible accessory fails its
		// roll, slot 0 stays null and the next one is tried for slot 1.
		int count = 0;
		var eAccs = MF.Core.GM.DB.GetAllOfType(typeof(EColonistAccessory));
		eAccs.Shuffle();

		var usedTags = new List<string>();
		foreach( var acc in eAccs )
		{
			if(count >= _accessoryIds.Length)
				break;

			var eAcc = acc as EColonistAccessory;

			if(eAcc.Gender != _gender || _accessoryIds.Contains(eAcc.Name))
				continue;

			if(eAcc.Tags.Intersect(usedTags).Any())
				continue;

			if(NumUtil.RandomChanceTriggerPercent(eAcc.SpawnChance))
			{
				_accessoryIds[count] = eAcc.Name;
				// Records this accessory's tags so later accessories with any of the same tags are
				// rejected.
				usedTags.AddRange(eAcc.Tags.Where(t => !usedTags.Contains(t)));
			}
			count++;
		}
	}

	/// <summary>
	/// Clears the listed callbacks, detaches from the passenger, destroys the entity (which raises
	/// CBColonistEntityDestroyed) and finally removes the colonist from the colonist manager.
	/// </summary>
	public override void 			Destroy()
	{
		base.Destroy();
		CBDeath = null;
		CBPortraitSpriteReady = null;
		CBNameChanged = null;
		CBTakeDamage = null;
		CBRepairDamage = null;
		CBOutfitColorChanged = null;
		if(_passenger != null)
		{
			_passenger.CBBoarded -= OnPassengerBoarded;
			_passenger.CBUnboarded -= OnPassengerUnBoarded;
		}
		DestroyColonistEntity();
		// Remove from ColonistMgr
		MF.Core.GM.ColonistMgr.RemoveColonist(this);
	}

	protected override void 		OnAttributeEffectAdded(GDAttribute attribute, GDAttributeEffect effect)
	{
		effect.OnAddedToAttribute(attribute, ColonistEntity);
	}

	/// <summary>
	/// Returns the existing entity unchanged if one exists, so repeated calls never create a second
	/// entity. Returns null, after logging, if the entity id cannot be instantiated. With a null
	/// location the entity keeps its default position.
	/// </summary>
	public EColonist 				SpawnColonistEntity(Cell location)
	{
		// If We Already Have An Entity, Just Return it
		if(_colonistEntity != null)
			return _colonistEntity;

		// Otherwise Spawn a new Colonist Entity
		_colonistEntity = MF.Core.GM.DB.GetInstanceOf<EColonist>(_entityId, -1, true);

		if(_colonistEntity == null)
		{
			Debug.LogError(this + " :: Error Spawning Colonist Entity. Entity Id: " + _entityId);
			return null;
		}

		_colonistEntity.SetColonistData(this);
		if(location != null)
			ColonistEntity.SetPosition(location.WorldPosition);
		
		ColonistEntity.UpdateVisuals();

		ColonistEntity.CBEnterCell += OnEntityEnterCell;
		// The entity's cell and GOAP action events are forwarded through OnEntityEnterCell and
		// OnEntityGOAPActionChanged as colonist-level callbacks.
		ColonistEntity.AIController.GOAPAgent.CBActionChanged += OnEntityGOAPActionChanged;

		if(CBColonistEntityCreated != null) CBColonistEntityCreated(this, ColonistEntity);
		return _colonistEntity;
	}

	/// <summary>
	/// The field is nulled before CBColonistEntityDestroyed is raised, so listeners already see
	/// ColonistEntity as null.
	/// </summary>
	private void 					DestroyColonistEntity()
	{		
		if(_colonistEntity == null)
			return;

		_colonistEntity.Destroy();
		_colonistEntity = null;
		if(CBColonistEntityDestroyed != null) CBColonistEntityDestroyed(this);
	}

	private void					OnEntityEnterCell(GameEntity entity, Cell cell)
	{
		if(CBEnterCell != null) CBEnterCell(this, cell);
	}

	private void					OnEntityGOAPActionChanged(CGOAPAgent agent, GDGOAPAction action)
	{
		if(CBGOAPActionChanged != null) CBGOAPActionChanged(this, action);
	}

	/// <summary>
	/// Hiding destroys the entity outright; Show spawns a fresh one.
	/// </summary>
	public void 					Hide()
	{
		DestroyColonistEntity();
	}

	/// <summary>
	/// Does nothing if an entity already exists, even if the location differs.
	/// </summary>
	public void 					Show(Cell location)
	{
		if(_colonistEntity == null)
			SpawnColonistEntity(location);
	}

	/// <summary>
	/// Picks a random hair of the colonist's gender, so _gender must already be set in OnCreated.
	/// If no hair matches, _hairEntityId stays null.
	/// </summary>
	private void					InitHairEntity()
	{
		var dbHairs = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(EHair));
		var dbMatchingHairs = dbHairs.Where(h => (h as EHair).Gender == Gender).ToList();


		if(dbMatchingHairs.Count() > 0)
		{
			int tRand = UnityEngine.Random.Range(0, dbMatchingHairs.Count());
			_hairEntityId = dbMatchingHairs[tRand].Name;
		}
	}

	/// <summary>
	/// "allow_jobs" is a "/"-separated list of job role names; if it is absent or empty the list
	/// stays empty.
	/// </summary>
	private void 					InitAllowableJobs()
	{
		if(!HasPropertyValue("allow_jobs"))
			return;

		string idStr = ExtString.CleanXmlStr(GetPropertyValue<string>("allow_jobs"));

		if(!string.IsNullOrEmpty(idStr))
		{
			string[] ids = idStr.Split('/');

			foreach(string s in ids)
				_allowableJobs.Add(s);
		}
	}

	public List<string>				AllowedJobs 										{get{return _allowableJobs;}}
	/// <summary>
	/// An empty allowed list means that every job role is allowed.
	/// </summary>
	public bool 					JobAllowed(GDJobRole jr)
	{
		if(AllowedJobs.Count > 0 && !AllowedJobs.Contains(jr.Name))
			return false;

		return true;
	}

	private void					OnPassengerBoarded(CVehiclePassenger passenger)
	{
		Hide();
		if(CBColonistLeftFacility != null) CBColonistLeftFacility(this);
	}

	/// <summary>
	/// Respawns at the elevator's first border cell. If no elevator is found, the colonist stays
	/// hidden, but CBColonistEnteredFacility is still raised.
	/// </summary>
	private void					OnPassengerUnBoarded(CVehiclePassenger passenger)
	{
		EStructure facilityElevator = MF.Core.GM.WorldMgr.FindFacilityEntity<EStructure>("elevator");
		if(facilityElevator != null)
			Show(facilityElevator.BorderCells[0]);
		if(CBColonistEnteredFacility != null) CBColonistEnteredFacility(this);
	}

	/// <summary>
	/// Running requires the current action to ask for it. It also requires either an empty item
	/// inventory, or an inventory that is not over capacity while muscles are at least 8. Without
	/// an entity the colonist never runs.
	/// </summary>
	public bool						ShouldRun()
	{
		if(ColonistEntity == null)
			return false;
		
		bool actionShouldRun = ColonistEntity.AIController.GOAPAgent.CurrentAction == null ? 
			false : ColonistEntity.AIController.GOAPAgent.CurrentAction.Settings.ShouldRun;
		
		bool strongAndNoFood = (!_inventory.OverCapacity && _attributes["c_muscles"].Current >= 8);
		
		return actionShouldRun && (this.Inventory.ItemInventory.Empty || strongAndNoFood);
	}

	private void					OnAttributeValueChanged(GDAttribute attribute, GDAttributeEffect effect, Enums.EAttrEffectTarget target, float value)
	{
		if(attribute == _attributes["c_muscles"])
		{
			// Capacity grows by 5 items per muscle point. Example: muscles 6 gives 50 + 30 = 80.
			int maxCapacity = 50 + Mathf.RoundToInt(_attributes["c_muscles"].Current * 5);
			_inventory.MaxItems = maxCapacity;
		}
	}

	/// <summary>
	/// Ignored once dead. A negative health delta raises CBTakeDamage, and a zero or positive delta
	/// raises CBRepairDamage. Reaching the minimum health kills the colonist, naming the effect as
	/// the cause or a translated "unknown causes" text when no effect is given.
	/// </summary>
	private void					OnNeedsValueChanged(GDAttribute attribute, GDAttributeEffect effect, Enums.EAttrEffectTarget target, float value)
	{
		if(_dead)
			return;

		if(attribute != null && attribute.Name == _attributes["c_health"].Name)
		{
			if(attribute.ChangeDelta < 0)
			{
				if(CBTakeDamage != null) CBTakeDamage(this);
			}
			else
			{
				if(CBRepairDamage != null) CBRepairDamage(this);
			}
			if(_attributes["c_health"].Current <= _attributes["c_health"].Min)
			{
				if(effect == null)
				{
					Die("ui.notice.unknowncauses".Translate());
				}
				else
				{
					Die(effect.DisplayName);
				}
			}
		}
	}

	/// <summary>
	/// Checked in order: health, hunger, sleep, power. Hunger counts only if some food inventory is
	/// found for the entity's position, so that check reads ColonistEntity. Power counts when its
	/// current percent is below its action threshold.
	/// </summary>
	public bool						ShouldHandleCriticalNeed()
	{
		if(_attributes["c_health"].RequireFullfillmentAction)
			return true;
		if(_attributes["c_hunger"] != null && _attributes["c_hunger"].RequireFullfillmentAction && 
			Singleton<GameManager>.Instance.InventoryMgr.BestQualityFoodInventory(ColonistEntity.Transform.Position) != null)
			return true;
		if(_attributes["c_sleep"]  != null && _attributes["c_sleep"].RequireFullfillmentAction)
			return true;
		if(Power != null && Power.CurrentPercent < Power.ActionThreshold )
			return true;

		return false;
	}

	/// <summary>
	/// A zero amount returns early. A negative amount raises health, since it is subtracted.
	/// </summary>
	public void						TakeDamage(float dmgAmount)
	{
		if(dmgAmount == 0)
			return;
		
		if(Health == null)
		{
			"Error Taking Damage for {0}. Health Attribute Doesn't Exist!".LogError(_colonistName);
			return;
		}
		Health.SetCurrentValue( Health.Current - dmgAmount );
	}

	public void						RepairDamage(float repairAmount)
	{
		if(Health == null)
			return;
		Health.SetCurrentValue(Health.Current + repairAmount);
	}

	/// <summary>
	/// The same list instance is cleared and refilled on every call, so a list returned earlier
	/// changes on the next call.
	/// </summary>
	public List<GDAilment>			Ailments()
	{
		if(_ailments == null)
			_ailments = new List<GDAilment>();

		_ailments.Clear();

		// An ailment affecting several attributes is added once per attribute.
		foreach(GDAttribute attribute in _attributes.List.Values)
		{
			foreach(EffectItemData item in attribute.Effectors.Values)
			{
				if(item.Effect is GDAilment)
				{
					_ailments.Add( (GDAilment)item.Effect );
				}
			}
		}
		return _ailments;
	}

	public void						CureAilments()
	{
		var ailments = Ailments();

		foreach(GDAilment problem in ailments)
		{
			RemoveAttributeEffect(problem.Name);
		}
	}

	/// <summary>
	/// The flag is set before CBDeath is raised, so a second call, including one made from a
	/// listener, returns at once.
	/// </summary>
	public void						Die(string causeStr)
	{
		if(_dead)
			return;

		_dead = true;

		if(CBDeath != null) CBDeath(this, causeStr);
	}

	public bool						IsDead 													{get{return _dead;}}
	public void						UpdatePortrait()
	{
		MF.Core.GM.ColonistMgr.RequestPortrait(this);
	}


	/// <summary>
	/// An out-of-range id or an unparsable hex string is ignored without raising anything. A valid
	/// color is stored as the string given, listeners receive the parsed Color, and a new portrait
	/// is requested.
	/// </summary>
	public void 					SetOutfitColor(int id, string hexColor)
	{
		if(id < 0 || id >= NumOutfitColors)
			return;

		Color c;
		if(!ColorUtility.TryParseHtmlString(hexColor, out c))
		{
			return;
		}

		if(id >= 0 && id < _numOutfitColors)
		{
			_outfitColors[id] = hexColor;
		}

		if(CBOutfitColorChanged != null) CBOutfitColorChanged(this, id, c);

		UpdatePortrait();
	}

	/// <summary>
	/// Falls back to the default color when the stored string does not parse, and to black for an
	/// out-of-range id or when neither string parses.
	/// </summary>
	public Color                	GetOutfitColor(int id)
	{
		if(id > -1 && id < _numOutfitColors)
		{
			Color c;
			if(ColorUtility.TryParseHtmlString(_outfitColors[id], out c))
			{
				return c;
			}
			else if(ColorUtility.TryParseHtmlString(_defaultOutfitColors[id], out c))
			{
				return c;
			}
		}
		return Color.black;
	}

	/// <summary>
	/// Writes the colonist as a "c" element. Entity x and z are stored as "px" and "py". Outfit
	/// colors are written 1-based and normalized to "#RRGGBB". Each job's experience is written
	/// with an "idx" attribute only when that job is assigned. The attribute, inventory, equipment
	/// and passenger components then write their own data.
	/// </summary>
	public override void			OnSaveGame(XmlWriter writer)
	{
		writer.WriteStartElement("c");
			writer.WriteAttributeString("id", _name);
			writer.WriteAttributeString("iid", InstanceID.ToString());

			if(_colonistEntity != null)
			{
				writer.WriteElementString("px", _colonistEntity.Transform.Position.x.ToString());
				writer.WriteElementString("py", _colonistEntity.Transform.Position.z.ToString());
			}

			writer.WriteElementString("color", _skinColor);
			writer.WriteElementString("hcolor", _hairColor);
			// Empty accessory slots are dropped, so the saved list can hold fewer than three ids.
			writer.WriteElementString("acc_ids", string.Join("/", _accessoryIds.Where(a => !string.IsNullOrEmpty(a)).ToArray()));
			writer.WriteElementString("cn", ColonistName);
			writer.WriteElementString("age", _age.ToString());

			writer.WriteElementString("dead", _dead.ToString());

			for(int i = 1; i < _numOutfitColors + 1; ++i)
			{
				var outfitColor = GetOutfitColor(i-1);
				writer.WriteElementString("outfit_color_" + i, "#" + ColorUtility.ToHtmlStringRGB(outfitColor));
			}

			foreach(var xp in _jobRoleController.JobRoleExperience)
			{
				writer.WriteStartElement("job");
					writer.WriteAttributeString("id", xp.Key);
					writer.WriteAttributeString("xp", xp.Value.ToString());

					var jIndex = _jobRoleController.AssignedJobIndex(xp.Key);
					if(jIndex >= 0)
						writer.WriteAttributeString("idx", jIndex.ToString());
				writer.WriteEndElement();
			}

			_attributes.OnSaveGame(writer);

			_inventory.OnSaveGame(writer);

			var equipment = this.FindComponent<CEquipment>();
			if(equipment != null)
			{
				equipment.OnSaveGame(writer);
			}

			var passenger = this.FindComponent<CVehiclePassenger>();
			if(passenger != null)
			{
				passenger.OnSaveGame(writer);
			}


		writer.WriteEndElement();
	}

	/// <summary>
	/// Rebuilds the saved state in a fixed order. The entity is spawned in the cell at the saved
	/// position and then moved to the exact position, with "py" restored as z. Colors and
	/// accessories are then refreshed on the entity. A saved death calls Die(null), which raises
	/// CBDeath with a null cause. Outfit colors go through SetOutfitColor, so each one raises
	/// CBOutfitColorChanged and requests a portrait.
	/// </summary>
	public override void			OnLoadGame(XmlNode node)
	{
		XmlElement e = (XmlElement)node;

		XmlNode nPX = e.SelectSingleNode("px");
		XmlNode nPY = e.SelectSingleNode("py");
		if(nPX != null && nPY != null)
		{
			var loadLoc = new Vector3(float.Parse(nPX.InnerXml), 0, float.Parse(nPY.InnerXml));
			_colonistEntity = SpawnColonistEntity(MF.Core.GM.WorldMgr.GetFacility().CellAt(loadLoc));
			if(_colonistEntity != null)
			{
				_colonistEntity.SafeSetPosition(loadLoc);
			}
		}

		XmlNode nSkinColor = e.SelectSingleNode("color");
		_skinColor = nSkinColor.InnerXml;

		XmlNode nHairColor = e.SelectSingleNode("hcolor");
		_hairColor = nHairColor.InnerXml;

		XmlNode nAcc = e.SelectSingleNode("acc_ids");
		if(nAcc != null)
		{
			var accIds = nAcc.InnerXml.Split('/');
			// Fewer than three saved ids are copied into a new three-slot array and the rest left
			// null. Example: an empty saved list splits into one empty string, which lands in slot
			// 0.
			if(accIds.Length == 3)
				_accessoryIds = accIds;
			else
			{
				_accessoryIds = new string[3];
				for(int i = 0; i < accIds.Length; ++i)
					_accessoryIds[i] = accIds[i];
			}
		}
		// Visuals are refreshed only after the colors and accessories above have been restored.
		if(_colonistEntity != null)
			_colonistEntity.UpdateVisuals();

		// Colonist name 
		var nCName = e.SelectSingleNode("cn").ToXElement();
		_colonistName = nCName.Value;

		// Age
		XmlNode nAge = e.SelectSingleNode("age");
		_age = int.Parse(nAge.InnerXml);

		// Dead
		XmlNode nDead = e.SelectSingleNode("dead");
		if(nDead != null && bool.Parse(nDead.InnerXml))
			Die(null);

		// XP
		XmlNodeList nXps = e.SelectNodes("job");
		foreach(XmlNode nXp in nXps)
		{
			var jobId = nXp.Attributes.GetNamedItem("id").Value;
			var jobXp = float.Parse(nXp.Attributes.GetNamedItem("xp").Value);
			_jobRoleController.SetProfessionExperience(jobId, jobXp);
			var jobIdx = nXp.Attributes.GetNamedItem("idx");
			if(jobIdx != null)
			{
				var idx = int.Parse(jobIdx.Value);
				_jobRoleController.SetAssignedJobRole(jobId, idx);
			}
		}

		// Uses _numOutfitColors from OnCreated; saved colors beyond that count are not read.
		for(int i = 1; i < _numOutfitColors + 1; ++i)
		{
			XmlNode nOutfit = e.SelectSingleNode("outfit_color_" + i);
			if(nOutfit != null)
			{
				SetOutfitColor(i-1, nOutfit.InnerXml);			
			}
		}

		// Components
		LoadComponents(e);
	}
}
