/*
 * Fills one UI row for a colonist with its editable name, age, gender icon, portrait, needs,
 * attributes and one toggle per job role found in the game data database. Init must run first,
 * since it caches the colonist and its job roles controller, which every toggle, priority and name
 * callback then reads or changes. Pointer enter and exit set a flag and restart a coroutine that
 * eases the row's height between 80 and 85.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UICMColonistJobRoleItem : UIElementBase
{
	public EditLabel NameLabel; 
	public Text AgeText; 
	public Image GenderIcon;
	public RawImage Portrait; 
	public GameObject JobRoleTogglesContainer; 
	public GameObject JobRoleToggleTemplate; 
	public CanvasGroup ExpandSectionGroup; 
	public UIColonistNeedSmall HealthNeed; 
	public UIColonistNeedSmall HungerNeed; 
	public UIColonistNeedSmall FatigueNeed; 
	public UIColonistNeedSmall StressNeed;
	public UIColonistAttributeSmall SmartsAttr;
	public UIColonistAttributeSmall MusclesAttr;
	public UIColonistAttributeSmall AthleticsAttr;
	
	GDColonist _colonist;
	CJobRolesController _jrc; 
	RectTransform _rectTransform; 
	/// <summary>
	/// Set by pointer enter and exit and read by ExpandRoutine to pick the target height.
	/// </summary>
	bool _showxpandInfo; 
	/// <summary>
	/// Cancelled in StartRoutine before a new one starts, so only one routine writes the row's size
	/// at a time.
	/// </summary>
	YieldRoutine _expandRoutine;

	/// <summary>
	/// Callbacks wired here and in InitProfessionToggles use _colonist and _jrc, so this must run
	/// before the row takes input.
	/// </summary>
	public void Init( GDColonist c )
	{
		_colonist = c;
		_jrc = _colonist.FindComponent<CJobRolesController>();
		_rectTransform = GetComponent<RectTransform>();
		// The template stays hidden as a row itself; each clone is switched on separately once set
		// up.
		JobRoleToggleTemplate.SetActive(false);

		NameLabel.label.text = _colonist.ColonistName;
		NameLabel.CBEditComplete += this.OnNameEditComplete; 
		NameLabel.inputField.characterLimit = 18; 
		AgeText.text = ExtString.Translate("cmanwin.jritem_age.label", _colonist.Age );


		// A gender with no matching case leaves the sprite as it was.
		switch( c.Gender ) {
			case Enums.EGender.Male: GenderIcon.sprite =  Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconGenderMale"); 		break; 
			case Enums.EGender.Female: GenderIcon.sprite =  Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconGenderFemale");	break; 
			case Enums.EGender.Either: GenderIcon.sprite =  Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconGenderRobot");		break;
		}

		// The portrait is refreshed first so the texture read next is current.
		c.UpdatePortrait();
		Portrait.texture = c.PortraitTexture; 
		
		InitProfessionToggles();		
		InitNeeds(); 

	}

    void OnNameEditComplete( EditLabel edit, string text )
    {
        _colonist.ColonistName = text; 
    }

	void InitProfessionToggles()
	{
		System.Collections.Generic.List<GameData> roles = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType( typeof(GDJobRole)) ; 
		for( int i = 0; i < roles.Count; i++ ) {
			GDJobRole role = roles[i] as GDJobRole;  
			GameObject instance = GameObject.Instantiate( JobRoleToggleTemplate, JobRoleTogglesContainer.transform );
			UICMJobRoleToggle jrToggle = instance.GetComponent<UICMJobRoleToggle>(); 
			jrToggle.TooltipData.Type = ToolTipType.WordWrap;
			UpdateTooltip(jrToggle, role);
			// The level is rounded down for display, so a level of 2.7 shows as "2".
			jrToggle.SetDescriptor(Mathf.FloorToInt(_jrc.JobRoleLevel(role.Name)).ToString());
			jrToggle.priorityLabel.text = _jrc.GetJobRolePriority(role.Name).ToString();
			// The priority value is used directly as an index into PriorityColors.
			jrToggle.priorityLabel.color = GColors.PriorityColors[_jrc.GetJobRolePriority(role.Name)];
			instance.SetActive(true);
			// Roles the colonist has no level for stay off and disabled, get no CustomData and no
			// callbacks, so the handlers only ever receive roles present in JobRoleLevels.
			if( !_jrc.JobRoleLevels.ContainsKey( role.Name) ) {
				// player doesn't have the requirements
				jrToggle.SetValue( false, true ); 
				jrToggle.SetEnabled(false); 
			}
			else {
				jrToggle.SetEnabled(true); 
				jrToggle.CustomData = role.Name; 
				if( _jrc.IsJobRoleActive(role.Name) ) {
					jrToggle.SetValue( true );
				}
				else {
					jrToggle.SetValue( false ); 
				}
				jrToggle.OnValueChanged += this.OnToggleChanged;
				jrToggle.CBIncPriority += this.OnIncPriorityClicked;
				jrToggle.CBDecPriority += this.OnDecPriorityClicked;
			}
		}
	}

	// Tooltip includes an estimation of the work speed bonus
	void UpdateTooltip(UICMJobRoleToggle jrToggle, GDJobRole jobRole){
		// With a delay multiplier of 0.8 for the level, the bonus is (1 - 0.8) * 100, floored to
		// 20, giving "+20%"; levels not in the table, or multipliers of 1 or more, add no line.
		int level = Mathf.FloorToInt(_jrc.JobRoleLevel(jobRole.Name));
		int workSpeedPercentBonus = 0; 
		if(GLookup.ActionLevelDelayMultiplier.ContainsKey(level)){
			workSpeedPercentBonus = Mathf.FloorToInt((1.0f - GLookup.ActionLevelDelayMultiplier[level])*100f);
		}
		string tooltip = jobRole.TooltipText;
		if(workSpeedPercentBonus > 0){
			tooltip = tooltip + $"\nWork Speed: +{workSpeedPercentBonus}%";
		}
		jrToggle.TooltipData.Text = tooltip;
	}

	void InitNeeds()
	{
		// The expand section is made fully visible and able to take clicks.
		ExpandSectionGroup.alpha = 1f; 
		ExpandSectionGroup.blocksRaycasts = true;  
		
		HealthNeed.Init(_colonist, _colonist.Health);
		HungerNeed.Init(_colonist, _colonist.Hunger);
		FatigueNeed.Init(_colonist, _colonist.Fatigue);
		StressNeed.Init(_colonist, _colonist.Stress);
		SmartsAttr.Init(_colonist, _colonist.Smarts);
		MusclesAttr.Init(_colonist, _colonist.Muscles);
		AthleticsAttr.Init(_colonist, _colonist.Athletics);
	}

	void OnToggleChanged( UICMJobRoleToggle t )
	{
Singleton<GameManager>.Instance.AudioMgr.PlayUIOneShot("Audio/UI/sfx_UIToggleClick", 1.0f, 1.0f);
		// on: the first free job slot; off: the slot it holds
		int index = t.toggle.isOn ? System.Array.IndexOf( _jrc.AssignedJobRoles, null ) : _jrc.AssignedJobIndex( t.CustomData );
		// Turning on stores the role looked up by the name kept in CustomData; turning off writes
		// null into the slot it held.
		_jrc.SetAssignedJobRole( t.toggle.isOn ? Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDJobRole>( t.CustomData, false ) : null, index );
	}

	void OnIncPriorityClicked( UICMJobRoleToggle t )
	{
		// The label shows the returned priority while the color is read back from the controller.
		int priority = _jrc.IncreaseJobPriority( t.CustomData ); 
		t.priorityLabel.text = priority.ToString();
		t.priorityLabel.color = GColors.PriorityColors[_jrc.GetJobRolePriority(t.CustomData)];
	}

	void OnDecPriorityClicked( UICMJobRoleToggle t )
	{
		int priority = _jrc.DecreaseJobPriority( t.CustomData );
		t.priorityLabel.text = priority.ToString();
		t.priorityLabel.color = GColors.PriorityColors[_jrc.GetJobRolePriority(t.CustomData)];
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		_showxpandInfo = true; 
		StartRoutine();
	}

	public override void OnPointerExit(PointerEventData eventData)
	{
		_showxpandInfo = false; 
		StartRoutine();
	}

	void StartRoutine()
	{
		if( _expandRoutine != null ) {
			_expandRoutine.Cancel();
			_expandRoutine = null;
		}

		_expandRoutine = new YieldRoutine( ExpandRoutine(), true );
	}

	public void OnMasterBtnClicked()
	{
	}

	IEnumerator ExpandRoutine()
	{
		// Width is kept as it is; only the height is animated.
		float cw = _rectTransform.sizeDelta.x; 
		float ch = _rectTransform.sizeDelta.y;
		float defaultHeight = 80f; 
		float expandedHeight =  85f; 

		float targetHeight = _showxpandInfo ? expandedHeight : defaultHeight; 

		// Each frame moves the height a fraction 10 * delta toward the target; at 60 fps about
		// 0.167, so 80 becomes about 80.83, and it snaps once within 0.001 so the exact comparison
		// can end the loop.
		while( ch != targetHeight ) {
			ch = Mathf.Lerp( ch, targetHeight, 10.0f * Singleton<GameManager>.Instance.TimeMgr.DeltaTimeRaw ); 
			if( Mathf.Abs(ch - targetHeight) < 0.001f ) {
				ch = targetHeight; 
			}

			// Stops if the transform is gone before the animation finishes.
			if( _rectTransform == null ) {
				yield break; 
			}
			_rectTransform.sizeDelta = new Vector2(cw,ch); 
			yield return null;
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		// Removes the name handler added in Init.
		NameLabel.CBEditComplete -= this.OnNameEditComplete; 
	}

    public void OnColonistInfoBtnClicked()
    {
        // Hands the colonist's entity to the selection manager as the clicked selection.
        Singleton<GameManager>.Instance.SelectionMgr.SetSelectedClickEntity(_colonist.ColonistEntity);
    }
}
