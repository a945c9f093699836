/*
 * Shows one popup tip with a close button and a "hide all" toggle. Closing with the toggle on asks
 * the UI manager to skip all later tip popups.
 */
using UnityEngine;

public class UIWinTipPopup : UIWindowPanel
{
    public UISectionItemText HeaderLabel;
    public UISectionItemText TipText;
    public UISectionItemButton CloseBtn;
    public UISectionItemToggle HideAllToggle;

    #region UI Functions

    public void SetTipData(GDPopupTip tipData)
    {
        // Without tip data the window destroys itself instead of showing empty text.
        if (tipData == null)
        {
            Destroy();
            return;
        }

        HeaderLabel.SetDescriptor(tipData.DisplayName);
        TipText.SetDescriptor(tipData.Description);

        CloseBtn.SetDescriptor(ExtString.Translate("uigen.close"));
        CloseBtn.SetIcon(null);
        CloseBtn.Init();

        HideAllToggle.SetDescriptor(ExtString.Translate("uigen.hideall"));

        Show();
    }

    public override void Show()
    {
        base.Show();
        // Show adds the window to the UI manager's escape list and Hide removes it, so the two
        // calls must stay paired.
        MF.Core.GM.UIMgr.RegisterEscapeWindow(this);
        CloseBtn.OnButtonClick += OnCloseButtonClicked;
    }

    public override void Hide()
    {
        base.Hide();
        MF.Core.GM.UIMgr.UnregisterEscapeWindow(this);
    }

    public override void Destroy()
    {
        base.Destroy();
        CloseBtn.Destroy();
    }

    private void OnCloseButtonClicked(UISectionItemButton btn)
    {
        if (HideAllToggle.toggle.isOn)
        {
            MF.Core.GM.UIMgr.SetSkipAllTipPopups(true);
        }

        Destroy();
    }

    #endregion
}
