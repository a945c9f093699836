/*
 * Offers a single choice of job role for the colonist that owns the CJobRolesController data
 * object. The first entry carries no role. It is followed by each role in JobRoleLevels that the
 * colonist is allowed, each enabled or not by CanBeAssignedTo. Any selection event turns off all
 * other entries, resolves the role by the name kept in CustomData, and raises CBJobSelected with
 * it.
 */
using System;
using System.Collections.Generic;

public class UISectionSelectJobRole : UISectionContainer
{
    CJobRolesController _JRC;
    List<UISectionItemJobRoleSelectItem> _jobToggles;
    GDJobRole _selectedJobRole;

    public Action<GDJobRole> CBJobSelected;

    public UISectionSelectJobRole() {}

    public override void Build()
    {
        base.Build();
        HideHeader();

        _JRC = _dataObject as CJobRolesController;
        _jobToggles = new List<UISectionItemJobRoleSelectItem>();

        UISectionItemJobRoleSelectItem jobItem = _parentWin.AddItem("UI/SectionItems/UISectionItemJobRoleSelectItem", this) as UISectionItemJobRoleSelectItem;
        // This entry gets no CustomData, so choosing it resolves to a null role.
        jobItem.SetData(null, null, true);
        jobItem.CBSelectedChanged += OnSelectItemChanged;
        _jobToggles.Add(jobItem);

        GDColonist colonist = _JRC.Parent as GDColonist;

        foreach (KeyValuePair<string, float> kvp in _JRC.JobRoleLevels) {
            GDJobRole jr = MF.Core.GM.DB.FindDataByType<GDJobRole>(kvp.Key);

            if (!colonist.JobAllowed(jr)) {
                continue;
            }

            UISectionItemJobRoleSelectItem item = _parentWin.AddItem("UI/SectionItems/UISectionItemJobRoleSelectItem", this) as UISectionItemJobRoleSelectItem;
            item.SetData(colonist, jr, jr.CanBeAssignedTo(colonist));
            item.CustomData = jr.Name;
            item.TooltipData.Type = ToolTipType.WordWrap;
            item.TooltipData.Text = jr.TooltipText;
            item.CBSelectedChanged += OnSelectItemChanged;

            _jobToggles.Add(item);
        }
    }

    public GDJobRole SelectedJobRole
    {
        get { return _selectedJobRole; }
    }

    void OnSelectItemChanged( UISectionItemJobRoleSelectItem item, bool value )
    {
        // The handler clears every other entry itself, which is what keeps the choice to one
        // entry.
        foreach (UISectionItemJobRoleSelectItem child in _jobToggles) {
            if (child == item) { continue; }
            child.Selected = false;
        }

        // Empty CustomData marks the no-role entry; every other entry holds its role's Name.
        if (string.IsNullOrEmpty(item.CustomData)) {
            _selectedJobRole = null;
        }
        else {
            _selectedJobRole = MF.Core.GM.DB.FindDataByType<GDJobRole>(item.CustomData);
        }

        if (CBJobSelected != null) {
            CBJobSelected(_selectedJobRole);
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        
        _jobToggles.Clear();
        _jobToggles = null;
    }
}
