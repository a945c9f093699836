/// <summary>
/// General information about a colonist: name and gender, age, colonist group and what the colonist is doing;
/// a robot is marked here to be recycled.
/// </summary>
public class UISectionColonistInfo : UISectionContainer
{
    GDColonist _colonist;

    UISectionItemIconText _nameLabel;
    UISectionItemIconText _actionLabel;

    public UISectionColonistInfo() { }

    public override void Build()
    {
        // The rest of the build needs the base setup to have run first.
        base.Build();

        // Handlers are attached only when the colonist is first resolved; later builds recreate
        // the items but keep those subscriptions.
        if (_colonist == null)
        {
            _colonist = FindColonist();
            if (_colonist == null)
            {
                return;
            }

            _colonist.CBNameChanged += OnNameChanged;
            _colonist.CBGOAPActionChanged += OnActionChanged;
        }

        // The name and action labels are kept in fields so the event handlers can update them
        // without a rebuild.
        _nameLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
        _nameLabel.SetLeftIcon(GenderIcon());
        _nameLabel.HideRightcon();
        _nameLabel.SetDescriptor(_colonist.ColonistName);
        _nameLabel.TooltipData.Type = ToolTipType.WordWrap;
        _nameLabel.TooltipData.Text = _colonist.TooltipText;

        UISectionItemIconText ageLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
        ageLabel.HideLeftIcon();
        ageLabel.HideRightcon();
        // The age is passed as an argument to the translated label text.
        ageLabel.SetDescriptor(ExtString.Translate("cmanwin.jritem_age.label", _colonist.Age));

        // A colonist without a group gets no group row at all, not an empty one.
        if (_colonist.Group != null)
        {
            UISectionItemIconText groupLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            groupLabel.SetLeftIcon(_colonist.Group.SpriteIcon);
            groupLabel.HideRightcon();
            groupLabel.SetDescriptor(_colonist.Group.DisplayName);
            groupLabel.TooltipData.Type = ToolTipType.WordWrap;
            groupLabel.TooltipData.Text = _colonist.Group.TooltipText;
        }

        _actionLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
        _actionLabel.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconWork"));
        _actionLabel.HideRightcon();
        _actionLabel.SetDescriptor(_colonist.CurrentActionDescription);

        // Only robots get the recycle toggle, so its handler can safely treat the colonist as a
        // robot.
        GDColonistRobot robot = _colonist as GDColonistRobot;
        if (robot != null)
        {
            UISectionItemToggle recycleToggle = _parentWin.AddItem(UISectionItemType.Toggle, this) as UISectionItemToggle;
            recycleToggle.SetDescriptor(ExtString.Translate("uiseccinfo.recycle.toggle"));
            recycleToggle.SetValue(robot.ReadyForRecycle, true);
            recycleToggle.OnValueChanged += OnRecycleToggleChanged;
        }
    }

    /// <summary>
    /// Copies the toggle's on/off state straight into the robot's recycle flag; the cast holds
    /// because this handler is attached only for GDColonistRobot.
    /// </summary>
    void OnRecycleToggleChanged(UISectionItemToggle toggle)
    {
        (_colonist as GDColonistRobot).ReadyForRecycle = toggle.toggle.isOn;
    }

    /// <summary>
    /// Resolution order: entity component parent, colonist entity, colonist data, then the info
    /// window's entity. An entity component whose parent is not a colonist yields null at once.
    /// </summary>
    GDColonist FindColonist()
    {
        EntityComponent component = _dataObject as EntityComponent;
        if (component != null)
        {
            return component.Parent as GDColonist;
        }

        EColonist colonistEntity = _dataObject as EColonist;
        if (colonistEntity != null)
        {
            return colonistEntity.ColonistData;
        }

        if (_dataObject is GDColonist)
        {
            return _dataObject as GDColonist;
        }

        // no data given: the colonist of the window
        IGameDataInfoWindow infoWindow = _parentWin as IGameDataInfoWindow;
        if (infoWindow != null)
        {
            GameData entity = infoWindow.GetEntity();
            if (entity is EColonist)
            {
                return (entity as EColonist).ColonistData;
            }
            return entity as GDColonist;
        }

        return null;
    }

    /// <summary>
    /// Any gender other than Male or Female, robots included, gets the robot icon.
    /// </summary>
    UnityEngine.Sprite GenderIcon()
    {
        switch (_colonist.Gender)
        {
            case Enums.EGender.Male:
                return MF.Core.GM.UIMgr.GetSprite("GenUI", "IconGenderMale");
            case Enums.EGender.Female:
                return MF.Core.GM.UIMgr.GetSprite("GenUI", "IconGenderFemale");
            default:
                return MF.Core.GM.UIMgr.GetSprite("GenUI", "IconGenderRobot");
        }
    }

    /// <summary>
    /// Uses the name passed with the event; the null check covers an event that arrives before the
    /// label exists.
    /// </summary>
    void OnNameChanged(GDColonist colonist, string name)
    {
        if (_nameLabel != null)
        {
            _nameLabel.SetDescriptor(name);
        }
    }

    /// <summary>
    /// The action argument is ignored and the text is re-read from the colonist, so the label
    /// matches CurrentActionDescription.
    /// </summary>
    void OnActionChanged(GDColonist colonist, GDGOAPAction action)
    {
        if (_actionLabel != null)
        {
            _actionLabel.SetDescriptor(_colonist.CurrentActionDescription);
        }
    }

    /// <summary>
    /// Removes the two colonist subscriptions made in Build; the null check covers a build that
    /// never found a colonist.
    /// </summary>
    public override void Destroy()
    {
        if (_colonist != null)
        {
            _colonist.CBNameChanged -= OnNameChanged;
            _colonist.CBGOAPActionChanged -= OnActionChanged;
        }
        base.Destroy();
    }
}
