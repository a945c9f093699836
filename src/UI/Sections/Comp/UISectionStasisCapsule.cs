/*
 * Builds a read-only status panel for a stasis capsule, adding one text row each for status,
 * occupant, occupant name, occupant role and system state. Each row's text depends on whether the
 * capsule is Opened, and the system row also depends on CanOpenCapsule. Warning rows are added for
 * blocked access and for being at colonist capacity. When the capsule can be opened, an open
 * button is added, and clicking it opens the capsule and calls Refresh so the panel shows the
 * opened state.
 */
using MF.Core;
public class UISectionStasisCapsule : UISectionContainer
{
  private CStasisCapsule _capsuleComponent;
  private UISectionItemButton _openCapsuleButton;

  public UISectionStasisCapsule() { }

  public override void Build()
  {
    base.Build();

    // The component is read from the section's data object only on the first Build; later builds
    // keep the cached reference.
    if (_capsuleComponent == null)
    {
      _capsuleComponent = _dataObject as CStasisCapsule;
    }

    UISectionItem statusItem = _parentWin.AddItem(UISectionItemType.Text, this);

    if (_capsuleComponent.Opened)
    {
      statusItem.SetDescriptor(ExtString.Translate("uiseccapsule.statusempty.label"));
    }
    else
    {
      statusItem.SetDescriptor(ExtString.Translate("uiseccapsule.statusoccupied.label"));
    }

    UISectionItem occupantItem = _parentWin.AddItem(UISectionItemType.Text, this);

    if (_capsuleComponent.Opened)
    {
      occupantItem.SetDescriptor(ExtString.Translate("uiseccapsule.occupantnone.label"));
    }
    else
    {
      occupantItem.SetDescriptor(ExtString.Translate("uiseccapsule.occupantcondition.label"));
    }

    // Name of the Colonist occupant
    UISectionItem occupantNameItem = _parentWin.AddItem(UISectionItemType.Text, this);

    if (_capsuleComponent.Opened)
    {
      occupantNameItem.SetDescriptor(ExtString.Translate("uiseccapsule.occupantnamenone.label"));
    }
    else
    {
      // The occupant's name is read only while the capsule is closed, because the opened branch
      // never touches ColonistToSpawn.
      occupantNameItem.SetDescriptor(ExtString.Translate("uiseccapsule.occupantname.label", _capsuleComponent.ColonistToSpawn.ColonistName));
    }

    // Role of the Colonist occupant
    UISectionItem occupantRoleItem = _parentWin.AddItem(UISectionItemType.Text, this);

    if (_capsuleComponent.Opened)
    {
      occupantRoleItem.SetDescriptor(ExtString.Translate("uiseccapsule.occupantrolenone.label"));
    }
    else
    {
      // Only the first assigned job role is shown, so a closed capsule needs at least one entry in
      // AssignedJobRoles. A null entry in that slot produces an empty role text rather than an
      // error.
      GDJobRole role = _capsuleComponent.ColonistToSpawn.JobRolesController.AssignedJobRoles[0];
      occupantRoleItem.SetDescriptor(ExtString.Translate("uiseccapsule.occupantrole.label", role == null ? string.Empty : role.DisplayName));
    }

    UISectionItem capsuleSystemItem = _parentWin.AddItem(UISectionItemType.Text, this);

    // CanOpenCapsule is tested before Opened, so the ready label takes precedence. The error label
    // appears only when the capsule is neither openable nor opened.
    if (_capsuleComponent.CanOpenCapsule())
    {
      capsuleSystemItem.SetDescriptor(ExtString.Translate("uiseccapsule.systemready.label"));
    }
    else if (_capsuleComponent.Opened)
    {
      capsuleSystemItem.SetDescriptor(ExtString.Translate("uiseccapsule.systemopen.label"));
    }
    else
    {
      capsuleSystemItem.SetDescriptor(ExtString.Translate("uiseccapsule.systemerror.label"));
    }

    if (_capsuleComponent.AccessBlocked)
    {
      UISectionItemIconText cryoBlockedIcon = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
      cryoBlockedIcon.SetLeftIcon(GM.UIMgr.GetSprite("GenUI", "IconWarning"));
      cryoBlockedIcon.SetDescriptor(ExtString.Translate("uiseccapsule.systemblocked.label"));
    }

    if (_capsuleComponent.AtOrOverColonistCapacity)
    {
      UISectionItemIconText capacityBlockedIcon = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
      capacityBlockedIcon.SetLeftIcon(GM.UIMgr.GetSprite("GenUI", "IconWarning"));
      capacityBlockedIcon.SetDescriptor(ExtString.Translate("uiseccapsule.systemcapacity.label"));
    }

    // Button
    if (_capsuleComponent.CanOpenCapsule())
    {
      _openCapsuleButton = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
      _openCapsuleButton.SetDescriptor(ExtString.Translate("uiseccapsule.open.btn"));
      _openCapsuleButton.OnButtonClick += OnOpenCapsuleClicked;
    }
  }

  private void OnOpenCapsuleClicked(UISectionItemButton btn)
  {
    // The check is repeated at click time because the capsule's state may have changed since the
    // panel was built. The handler is detached before OpenCapsule runs, so a second click on the
    // same button cannot open the capsule again.
    if (_capsuleComponent.CanOpenCapsule())
    {
      btn.OnButtonClick -= OnOpenCapsuleClicked;
      _capsuleComponent.OpenCapsule();
      Refresh();
    }
  }

  public override void Destroy()
  {
    base.Destroy();

    // The field keeps the button from the last Build that added one, and it is null if no build
    // ever added a button.
    if (_openCapsuleButton != null)
    {
      _openCapsuleButton.OnButtonClick -= OnOpenCapsuleClicked;
    }
  }
}
