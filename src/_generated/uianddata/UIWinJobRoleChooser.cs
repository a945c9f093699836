/*
 * Panel for choosing the job role of one slot on a CJobRolesController. SetData stores the
 * controller and the slot index and sets a header naming the slot, then calls Init and Refresh.
 * BuildSections passes the stored controller to the role list, so those fields must be set first.
 * Apply writes the selected role into the slot, reports it through CBJobRoleChosen and destroys
 * the panel, while Cancel only destroys it.
 */
using MF;
using System;

public class UIWinJobRoleChooser : UISectionPanel
{
    private UISectionSelectJobRole _jobRoleList;
    private CJobRolesController _JRC;
    private int _targetIndex;
    public Action<GDJobRole, int> CBJobRoleChosen;

    public void SetData(CJobRolesController jrc, int targetIndex)
    {
        _JRC = jrc;
        _targetIndex = targetIndex;
        string s = string.Empty;
        // Indices 0 to 2 name the primary, secondary or tertiary slot. Any other index leaves the
        // slot name inserted into the header empty.
        switch (targetIndex)
        {
            case 0:
                s = "uiwin.jobchooser.header.primary".Translate();
                break;
            case 1:
                s = "uiwin.jobchooser.header.secondary".Translate();
                break;
            case 2:
                s = "uiwin.jobchooser.header.tertiary".Translate();
                break;
            default:
                break;
        }
        SetHeaderText("uiwin.jobchooser.header".Translate(s));
        Init();
        Refresh();
    }

    protected override void BuildSections()
    {
        base.BuildSections();

        _jobRoleList = AddSection<UISectionSelectJobRole>(string.Empty, string.Empty, _JRC, "UI/UISectionV2");
    }

    public void OnApplyButtonClicked()
    {
        _JRC.SetAssignedJobRole(_jobRoleList.SelectedJobRole, _targetIndex);
        if (CBJobRoleChosen != null)
        {
            CBJobRoleChosen(_jobRoleList.SelectedJobRole, _targetIndex);
        }
        Destroy();
    }

    public void OnCancelButtonClicked()
    {
        Destroy();
    }

    public override void Destroy()
    {
        base.Destroy();
        CBJobRoleChosen = null;
    }
}
