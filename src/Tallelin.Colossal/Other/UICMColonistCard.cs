/*
 * Fills one colonist card in the facility management colonist list and keeps it current while it
 * exists. SetData must run first: it stores the colonist and section, fills the static fields,
 * builds one progress meter per available need attribute, and subscribes to the colonist's
 * attribute, job role and action events. Those handlers redraw only the affected widgets, and
 * OnDestroy unsubscribes them. Hovering lifts the card into the section's active container and
 * leaves a placeholder in its old slot. Leaving the card puts it back in that slot.
 */
using UnityEngine; 
using UnityEngine.UI; 
using TMPro;
using UnityEngine.EventSystems;

public class UICMColonistCard : UIWindowPanel, IPointerEnterHandler, IPointerExitHandler
{
  
	public EditLabel NameText;
	public Text AgeText;
	public Image GenderIcon;
	public RawImage PortraitImage;
	public UISectionItemText SmartsText;
	public UISectionItemText MusclesText;
	public UISectionItemText AthleticsText;
	public UICMCCardJobBtn JobButton0;
	public UICMCCardJobBtn JobButton1;
	public UICMCCardJobBtn JobButton2;
	public UICMCCardEquipmentBtn EquipmentBtn0;
	public UICMCCardEquipmentBtn EquipmentBtn1;
	public UICMCCardEquipmentBtn EquipmentBtn2;
	public TextMeshProUGUI ActionDescription;
	public GameObject MeterGrid;
	public GameObject AttributeMeterPrefab;

	/// <summary>
	/// The colonist whose events this card subscribes to in SetData and unsubscribes from in
	/// OnDestroy.
	/// </summary>
	private GDColonist _colonist;
	/// <summary>
	/// One meter per need attribute built by SetupAttributeMeter. Each meter's CustomData holds its
	/// attribute's Name so it can be matched later.
	/// </summary>
	private System.Collections.Generic.List<UISectionItemProgress> _attributeMeters;
	private Animator _animator;
	/// <summary>
	/// Empty RectTransform that holds the card's old sibling slot while the card is lifted out on
	/// hover. It is null when the card is not lifted.
	/// </summary>
	private GameObject _placeholder;
	private UIFacManagerSectionColonists _colonistsSection;
	/// <summary>
	/// Hover handling is skipped while this is false. It becomes true once the facility management
	/// window reports that it has finished opening.
	/// </summary>
	private bool _interactable;


	// Set data 
	public void SetData(GDColonist c, UIFacManagerSectionColonists colonistsSection){
		// If the window is still opening, hover is disabled until its open-complete callback
		// fires. OnFacManOpenComplete then unsubscribes itself.
		if( !MF.Core.GM.UIMgr.GameHUD.UIFacilityManagement.IsOpenComplete ) {
			_interactable = false;
			MF.Core.GM.UIMgr.GameHUD.UIFacilityManagement.CBOpenComplete += this.OnFacManOpenComplete;
		} else {
			_interactable = true;
		}
            
		_colonist = c;
        _attributeMeters = new System.Collections.Generic.List<UISectionItemProgress>(); 
        _colonistsSection = colonistsSection;

		NameText.SetDescriptor( _colonist.ColonistName ); 
        NameText.CBEditComplete += this.OnNameEditComplete; 
        // An age of zero or less shows the translated error text inside the age label instead of a
        // number.
        if( _colonist.Age > 0 ) {
            AgeText.text = ExtString.Translate("cmanwin.ccard.age", _colonist.Age ); 
        }
        else {
            AgeText.text = ExtString.Translate("cmanwin.ccard.age", ExtString.Translate("uigen.error") ); 
        }
		
		// SetData caches the Animator used by the hover triggers. The pointer handlers therefore
		// rely on SetData having run.
		_animator = GetComponent<Animator>(); 

		// Portrait image  
		_colonist.UpdatePortrait();
		PortraitImage.texture = c.PortraitTexture; 

		// Each of the three gender values has its own icon. Any other value leaves the sprite
		// unchanged.
		switch( _colonist.Gender ) {
			case Enums.EGender.Male: 
				GenderIcon.sprite =  Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconGenderMale");
				break; 
			case Enums.EGender.Female: 
				GenderIcon.sprite =  Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconGenderFemale");
				break; 
			case Enums.EGender.Either: 
				GenderIcon.sprite =  Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconGenderRobot");
				break; 
		}

		// Skills
		SmartsText.SetDescriptor( _colonist.Smarts.Current.ToString()); 
		SmartsText.TooltipData.Text = _colonist.Smarts.TooltipText;
		_colonist.Smarts.CBValueChanged += this.OnAttributeValueChanged; 
		MusclesText.SetDescriptor( _colonist.Muscles.Current.ToString()); 
		MusclesText.TooltipData.Text = _colonist.Muscles.TooltipText;
        _colonist.Muscles.CBValueChanged += this.OnAttributeValueChanged; 
		AthleticsText.SetDescriptor( _colonist.Athletics.Current.ToString()); 
        AthleticsText.TooltipData.Text = _colonist.Athletics.TooltipText;
        _colonist.Athletics.CBValueChanged += this.OnAttributeValueChanged; 
		
		// Jobs buttons 
		for( int i = 0; i < _colonist.JobRolesController.AssignedJobRoles.Length; i++ ) {
			GDJobRole jr = _colonist.JobRolesController.AssignedJobRoles[i];
			switch( i ) {
				case 0: JobButton0.SetData( _colonist, jr, 0 );	break; 
				case 1: JobButton1.SetData( _colonist, jr, 1 ); break; 
				case 2: JobButton2.SetData( _colonist, jr, 2 ); break; 
			}
		}
		_colonist.JobRolesController.CBJobRolesChanged += this.OnJobRolesChanged;
        ActionDescription.text = _colonist.CurrentActionDescription;
		_colonist.CBGOAPActionChanged += this.OnColonistActionChanged; 

		// Equipment per select slot 
		EquipmentBtn0.SetData( _colonist, 0 );
		EquipmentBtn1.SetData( _colonist, 1 ); 
		EquipmentBtn2.SetData( _colonist, 2 );
				

        // Any meters left in the grid are cleared before the five meters are rebuilt.
        // SetupAttributeMeter skips attributes that are null, so the grid can hold fewer than
        // five.
        GenUtil.DestroyChildren(MeterGrid.transform);
        SetupAttributeMeter( _colonist.Health, GenUtil.HexStrToColor("#BD2121", 1f )); 
        SetupAttributeMeter( _colonist.Fatigue, GenUtil.HexStrToColor("#E3D517", 1f )); 
        SetupAttributeMeter( _colonist.Hunger, GenUtil.HexStrToColor("#25C43A", 1f ));
        SetupAttributeMeter( _colonist.Stress, GenUtil.HexStrToColor("#BD4DD6", 1f )); 
        SetupAttributeMeter( _colonist.Power, GenUtil.HexStrToColor("#E3D517", 1f )); 

	}


	/// <summary>
	/// Runs once: after enabling hover it removes itself from the window's callback.
	/// </summary>
	private void OnFacManOpenComplete( UIWinManagementInterface facman ){
		_interactable = true; 
		facman.CBOpenComplete -= this.OnFacManOpenComplete;  
	}

	/// <summary>
	/// Writes the edited name straight back to the colonist.
	/// </summary>
	void OnNameEditComplete( EditLabel editLabel, string value )
    {
        _colonist.ColonistName = value; 
    }

	void OnEquipmentChanged( UICMCCardEquipmentBtn equipBtn )
	{
	}

	void OnColonistActionChanged( GDColonist colonist, GDGOAPAction action )
	{
		 ActionDescription.text = _colonist.CurrentActionDescription;
	}

	 public void OnPortraiButtonClicked()
   	 {
        if( _colonist.ColonistEntity != null )
        {
            MF.Core.GM.SelectionMgr.SetSelectedClickEntity( _colonist.ColonistEntity );
        }
    }	

	 /// <summary>
	 /// Redraws all three job buttons from the controller. It reads indices 0 to 2, so the
	 /// controller is expected to hold at least three assigned roles.
	 /// </summary>
	 void OnJobRolesChanged( CJobRolesController jrc )
	{
		JobButton0.SetJobRole( jrc.AssignedJobRoles[0] ); 
		JobButton1.SetJobRole( jrc.AssignedJobRoles[1] ); 
		JobButton2.SetJobRole( jrc.AssignedJobRoles[2] ); 
	}

	/// <summary>
	/// A meter's attribute is unsubscribed only when a meter with that attribute's Name exists. The
	/// three skills are unsubscribed separately, because SetData subscribed them directly rather
	/// than through meters.
	/// </summary>
	void OnDestroy(){
		if( _colonist != null ) {
            foreach( GDAttribute attribute in _colonist.Attributes.List.Values ) {
                foreach( UISectionItemProgress attrMeter in _attributeMeters  ) {
                    if( attrMeter.CustomData == attribute.Name ) {
                        attribute.CBValueChanged -= this.OnAttributeValueChanged; 
                    }
                }
            }

			_colonist.Smarts.CBValueChanged -= this.OnAttributeValueChanged;
			_colonist.Muscles.CBValueChanged -= this.OnAttributeValueChanged;
			_colonist.Athletics.CBValueChanged -= this.OnAttributeValueChanged;
			_colonist.JobRolesController.CBJobRolesChanged -= this.OnJobRolesChanged; 
            _colonist.CBGOAPActionChanged -= this.OnColonistActionChanged;
		}

        if( _attributeMeters != null ) {
            _attributeMeters.Clear();
            _attributeMeters = null;
        }
	}

    /// <summary>
    /// Builds one meter from the prefab under MeterGrid, showing the attribute's display name,
    /// tooltip, fill percent and colour. It tags the meter with the attribute Name and subscribes
    /// to changes.
    /// </summary>
    void SetupAttributeMeter( GDAttribute attribute, Color color )
    {
        if( attribute == null ) return; 

        UISectionItemProgress instance = Instantiate( AttributeMeterPrefab, MeterGrid.transform ).GetComponent<UISectionItemProgress>();
        instance.TooltipData.Type = ToolTipType.WordWrap;
        instance.TooltipData.Text = attribute.TooltipText;
        instance.HideTitle();
        instance.SetInnerText(attribute.DisplayName);
        instance.SetProgress(attribute.CurrentPercent); 
        instance.SetColor(color);
        instance.CustomData = attribute.Name; 
        _attributeMeters.Add(instance);
        attribute.CBValueChanged += this.OnAttributeValueChanged;
    }

    /// <summary>
    /// Shared handler for the need attributes and the three skills. It refreshes the meter whose
    /// CustomData matches the changed attribute, then always rewrites all three skill texts,
    /// whichever attribute fired.
    /// </summary>
    void OnAttributeValueChanged( GDAttribute attribute, GDAttributeEffect effect, Enums.EAttrEffectTarget target, float value )
    {
        foreach( UISectionItemProgress attrMeter in _attributeMeters  ) {
            if( attrMeter.CustomData == attribute.Name ) {
                attrMeter.SetProgress(attribute.CurrentPercent);
                attrMeter.TooltipData.Text = attribute.TooltipText;
            }
        }

        SmartsText.SetDescriptor( _colonist.Smarts.Current.ToString());
		SmartsText.TooltipData.Text = _colonist.Smarts.TooltipText;
		MusclesText.SetDescriptor( _colonist.Muscles.Current.ToString()); 
		MusclesText.TooltipData.Text = _colonist.Muscles.TooltipText;
        AthleticsText.SetDescriptor( _colonist.Athletics.Current.ToString()); 
        AthleticsText.TooltipData.Text = _colonist.Athletics.TooltipText;
    }

    /// <summary>
    /// Moves the card into ActiveCardContainer, so it leaves the list's layout. A placeholder is
    /// created at the old parent and sibling index to keep the gap.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if( !_interactable )
            return;

        int siblingIdx = gameObject.transform.GetSiblingIndex(); 
        Transform parent0 = gameObject.transform.parent;
        gameObject.transform.SetParent( _colonistsSection.ActiveCardContainer.transform ); 

        // A RectTransform is added so the placeholder can take part in UI layout.
        _placeholder = new GameObject("Placeholder", new System.Type[] { typeof( RectTransform) } ); 
        _placeholder.transform.SetParent(parent0);
        _placeholder.transform.SetSiblingIndex(siblingIdx);

        // The opposite trigger is reset first so a queued exit does not play after the enter.
        _animator.ResetTrigger("OnExit");
        _animator.SetTrigger("OnEnter");
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if( !_interactable )
            return;

        // The card returns to the placeholder's current index, not the one saved on enter. The
        // placeholder is destroyed before the card is reparented.
        if (_placeholder != null)
        {
            int siblingIdx = _placeholder.transform.GetSiblingIndex(); 
            Transform parent0 = _placeholder.transform.parent;
            Destroy(_placeholder);
            gameObject.transform.SetParent(parent0);
            gameObject.transform.SetSiblingIndex(siblingIdx);
        }

        _animator.ResetTrigger("OnEnter");
        _animator.SetTrigger("OnExit");
    } 
}
