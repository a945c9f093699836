/*
 * Shows a single translated "open" button that calls OpenContainer on the CItemCanister taken from
 * the section's data object.
 */
using UnityEngine;

public class UISectionItemCanister : UISectionContainer
{

    private CItemCanister _itemCanister;
    private UISectionItemButton _openBtn;

    public UISectionItemCanister() : base()
    {

    }


    public override void Build()
    {
        base.Build();
        // The data object is cast once and kept for later rebuilds. A failed cast leaves it null.
        if (_itemCanister == null)
        {
            _itemCanister = _dataObject as CItemCanister;
        }

        _openBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        _openBtn.SetDescriptor(ExtString.Translate("uiseccanister.open.label"));
        // Destroy removes this handler again.
        _openBtn.OnButtonClick += OnOpenBtnClicked;
    }

    public override void Destroy()
    {
        base.Destroy();

        if (_openBtn != null)
        {
            _openBtn.OnButtonClick -= OnOpenBtnClicked;
        }
    }

    private void OnOpenBtnClicked(UISectionItemButton btn)
    {
        _itemCanister.OpenContainer();
    }


}
