/*
 * Lists one surface outpost as a name text plus an icon button. SetData fills both and hooks up
 * the button, and clicking it makes the outpost the selected entity. Destroy tears down the
 * button, which also clears its click handler.
 */
using MF;
using UnityEngine;
using UnityEngine.UI;

public class UISectionItemBuilding : UISectionItem
{
    public UISectionItemText NameText;
    public UISectionItemButton BuildingButton;

    private ESurfaceOutpost _building;

    public override void OnInit()
    {
        base.OnInit();
    }

    public void SetData(ESurfaceOutpost outpost)
    {
        _building = outpost;

        NameText.SetDescriptor(outpost.DisplayName);

        BuildingButton.Init();
        BuildingButton.SetIcon(outpost.SpriteIcon);
        BuildingButton.OnButtonClick += OnBuildingButtonClicked;
    }

    public override void Destroy()
    {
        BuildingButton.Destroy();

        base.Destroy();
    }

    public ESurfaceOutpost BuildingData
    {
        get { return _building; }
    }

    private void OnBuildingButtonClicked(UISectionItemButton button)
    {
        if(_building == null)
        {
            return;
        }

        MF.Core.GM.SelectionMgr.SetSelectedClickEntity(_building);
    }
}
