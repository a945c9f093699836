/*
 * Shows one game mod's details and its Steam actions. SetMod swaps in the mod and, for a mod with
 * a Steam id, starts loading Steam details and subscribes OnModDetailsLoaded. Build then draws the
 * name and author, followed by either a loading line or the version, summary and a row of buttons.
 * The buttons open the mod's Workshop page or, after an OK/Cancel confirmation, upload it through
 * the Steam manager.
 */
using UnityEngine;
using System;
using TMPro;

public class UISectionModMgr_ModInfo : UISectionContainer
{
    private GameMod _mod;
    /// <summary>
    /// Set by SetMod while Steam details are pending; Build clears it as it draws the loading line,
    /// so the next Build shows the full details.
    /// </summary>
    bool _loadingSteamDetails;

    public UISectionModMgr_ModInfo()
    {
    }

    public override void Build()
    {
        base.Build();
        HideHeader();

        // Nothing beyond the hidden header is drawn until SetMod supplies a mod.
        if (_mod == null)
            return;

        UISectionItemText nameTxt = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        nameTxt.SetDescriptor(_mod.DisplayName);
        nameTxt.Text.fontSize = 18f;
        nameTxt.Text.fontStyle = FontStyles.Bold;

        UISectionItemText authorTxt = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        authorTxt.SetDescriptor(ExtString.Translate("modmgr.author.label", _mod.Author));

        if (_loadingSteamDetails == true)
        {
            _loadingSteamDetails = false;
            UISectionItemText loadTxt = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
            loadTxt.SetDescriptor("Loading Steam Details");

            loadTxt.Text.alignment = TextAlignmentOptions.Center;
        }
        else
        {
            UISectionItemText versionTxt = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
            versionTxt.SetDescriptor(ExtString.Translate("modmgr.version.label", _mod.Version));

            UISectionItemText summaryTxt = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
            summaryTxt.SetDescriptor(_mod.Summary);

            // Horizontal row that holds the Workshop and upload buttons side by side.
            UISectionItemHGroup b_HGrp = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;

            // Raw Steam ids are listed only with debug on inside the editor.
            if(MF.Core.GM.DebugMgr.DebugOn && Application.isEditor)
            {
                _parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor("Steam Id: " + _mod.SteamId);
                _parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor("Steam Owner Id: " + _mod.SteamOwnerId);
            }
            
            if (MF.Core.GM.SteamMgr.SteamEnabled && _mod.Source == GameModSource.SteamWorkshop)
            {
                // Buttons are created with no parent section and then placed into the row.
                UISectionItemButton viewOnWorkshopBtn = _parentWin.AddItem(UISectionItemType.Button, null) as UISectionItemButton;
                viewOnWorkshopBtn.SetDescriptor(ExtString.Translate("modmgr.viewmodonworkshop.btn"));
                viewOnWorkshopBtn.OnButtonClick += OnViewOnWorkshopBtnClicked;
                b_HGrp.AddItem(viewOnWorkshopBtn);
            }

            if (MF.Core.GM.SteamMgr.SteamEnabled)
            {
                // The upload button appears for a mod not yet on Steam (SteamId 0), labelled
                // upload, or for one owned by the logged-in user, labelled update.
                if (_mod.SteamId == 0 || MF.Core.GM.SteamMgr.LoggedInUserId == _mod.SteamOwnerId)
                {
                    UISectionItemButton btn = _parentWin.AddItem(UISectionItemType.Button, null) as UISectionItemButton;
                    if (_mod.SteamId == 0)
                    {
                        btn.SetDescriptor(ExtString.Translate("modmgr.uploadtosteam.btn"));
                    }
                    else
                    {
                        btn.SetDescriptor(ExtString.Translate("modmgr.updateonsteam.btn"));
                    }
                    btn.OnButtonClick += OnUploadButtonClicked;
                    b_HGrp.AddItem(btn);
                }
            }
        }
    }

    public void SetMod(GameMod mod)
    {
        if (_mod != null)
        {
            // Assigning null drops every handler on the previous mod's callback, not only this
            // section's.
            _mod.CBModDetailsChanged = null;
        }

        _mod = mod;

        // Mods without a Steam id skip loading and draw full details at once.
        if (_mod.SteamId > 0)
        {
            _loadingSteamDetails = true;
            _mod.CBModDetailsChanged += OnModDetailsLoaded;
            MF.Core.GM.SteamMgr.GetModSteamData(_mod);
        }

        Refresh();
    }

    private void OnModDetailsLoaded(GameMod mod)
    {
        // Unsubscribes so later detail changes on this mod no longer refresh the section.
        _mod.CBModDetailsChanged -= OnModDetailsLoaded;
        Refresh();
    }

    private void OnViewOnWorkshopBtnClicked(UISectionItemButton button)
    {
        MF.Core.GM.SteamMgr.ViewModOnWorkshop(_mod);
    }

    private void OnUploadButtonClicked(UISectionItemButton button)
    {
        UIWinOKCancel win = MF.Core.GM.UIMgr.SpawnOKCancelWin(ExtString.Translate("modmgr.uploadtosteam.win.label", _mod.DisplayName), UIWinOKCancel.EWinOkCancelMode.OKCancel);
        win.CBOkButtonClicked += OnConfirmUploadButtonClicked;
    }

    private void OnConfirmUploadButtonClicked(UIWinOKCancel confirmWin)
    {
        // The confirm window is closed before the upload begins.
        confirmWin.Destroy();
        MF.Core.GM.SteamMgr.UploadMod(_mod);
    }
}
