/*
 * Shows the progress of uploading a mod to the Steam Workshop: a label, a progress bar, and OK and
 * View on Workshop buttons whose visibility the caller toggles. SetData must receive a mod before
 * the Workshop button is used, because that handler passes the stored mod to the Steam manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWinUploadSteamItemProgress : UIWindowPanel
{
    public Text ProgressText;
    public UISectionItemProgress ProgressBar;
    public UISectionItemButton ViewOnWorkshopBtn;
    public UISectionItemButton OkButton;

    private GameMod _mod;


    private void Start()
    {
        OkButton.SetDescriptor(ExtString.Translate("uigen.ok"));
        OkButton.OnButtonClick += OnOkButtonClicked;


        ViewOnWorkshopBtn.SetDescriptor(ExtString.Translate("modmgr.viewonsteamworkshop.btn"));
        ViewOnWorkshopBtn.OnButtonClick += OnViewOnWorkshopBtnClicked;
    }


    public void SetData(GameMod mod)
    {
        _mod = mod;
        // A null mod is logged, and the window destroys itself instead of showing a label.
        if (_mod == null)
        {
            Debug.LogError(this + " :: Error Setting Data. Mod is null. Destroying self.");
            Destroy();
            return;
        }

        // The mod's display name is inserted into the translated progress label.
        ProgressText.text = ExtString.Translate("modmgr.uploadtosteam.progress.label", _mod.DisplayName);
    }

    public void SetActiveOkButton(bool active)
    {
        OkButton.gameObject.SetActive(active);
    }

    public void SetActiveViewOnSteamWorkshopButton(bool active)
    {
        ViewOnWorkshopBtn.gameObject.SetActive(active);
    }

    public override void Destroy()
    {
        OkButton.OnButtonClick -= OnOkButtonClicked;
        ViewOnWorkshopBtn.OnButtonClick -= OnViewOnWorkshopBtnClicked;

        base.Destroy();
    }


    private void OnViewOnWorkshopBtnClicked(UISectionItemButton btn)
    {
        MF.Core.GM.SteamMgr.ViewModOnWorkshop(_mod);
    }

    private void OnOkButtonClicked(UISectionItemButton btn)
    {
        Destroy();
    }

    public void SetText(string text)
    {
        ProgressText.text = text;
    }

    public void SetProgress(float progress)
    {
        ProgressBar.SetProgress(progress);
    }
}
