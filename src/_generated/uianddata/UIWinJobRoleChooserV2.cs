/*
 * Section-panel version of the job role picker. SetData records the controller and slot index,
 * titles the panel with the slot name, initialises the panel, and adds a role list plus cancel and
 * apply buttons. Choosing a role in the list assigns it to the slot at once, reports it through
 * CBJobRoleChosen and destroys the panel. The apply button is hidden and its handler is never
 * subscribed to its click event. Cancel destroys the panel without assigning anything.
 */
using MF;
using System;
using UnityEngine;

public class UIWinJobRoleChooseV2 : MonoBehaviour
{
    public UISectionPanelGeneric SectionPanel;
    public UISectionItemButton CancelButton;
    public UISectionItemButton ApplyButton;
    private UISectionSelectJobRole _jobRoleList;
    private CJobRolesController _JRC;
    private int _targetIndex;
    public Action<GDJobRole, int> CBJobRoleChosen;

    public void SetData(CJobRolesController jrc, int targetIndex)
    {
        _JRC = jrc;
        _targetIndex = targetIndex;
        string s = string.Empty;
        // Index 0, 1 or 2 picks the slot name for the header; other indices leave it empty.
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
        SectionPanel.SetHeaderText("uiwin.jobchooser.header".Translate(s));
        SectionPanel.Init();
        BuildContent();
    }

    private void BuildContent()
    {
        _jobRoleList = SectionPanel.AddSection<UISectionSelectJobRole>(string.Empty, string.Empty, _JRC, "UI/UISectionV2");
        _jobRoleList.CBJobSelected += OnJobSelected;

        CancelButton.Init();
        CancelButton.SetDescriptor("uigen.cancel".Translate());
        CancelButton.OnButtonClick += OnCancelButtonClicked;


        ApplyButton.Init();
        ApplyButton.SetDescriptor("uigen.apply".Translate());
        ApplyButton.gameObject.SetActive(false);
    }

    public void Destroy()
    {
        // The callback is dropped before the panel is destroyed, so the window keeps no reference
        // to the caller's handler.
        CBJobRoleChosen = null;
        SectionPanel.Destroy();
    }

    private void OnJobSelected(GDJobRole obj)
    {
        _JRC.SetAssignedJobRole(_jobRoleList.SelectedJobRole, _targetIndex);
        if (CBJobRoleChosen != null)
        {
            CBJobRoleChosen(_jobRoleList.SelectedJobRole, _targetIndex);
        }
        Destroy();
    }

    private void OnApplyButtonClicked(UISectionItemButton obj)
    {
        _JRC.SetAssignedJobRole(_jobRoleList.SelectedJobRole, _targetIndex);
        if (CBJobRoleChosen != null)
        {
            CBJobRoleChosen(_jobRoleList.SelectedJobRole, _targetIndex);
        }
        Destroy();
    }

    private void OnCancelButtonClicked(UISectionItemButton obj)
    {
        Destroy();
    }
}
