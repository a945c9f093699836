/*
 * Shows a confirmation dialog with an OK button and an optional Cancel button. The caller sets the
 * mode and subscribes to the callbacks. Show then sets the header and labels, hooks the buttons
 * and shows Cancel only in OKCancel mode. Each button calls its callback with the window and then
 * destroys it. Destroy clears both callbacks.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIWinOKCancel : UIWindowPanel {
    public enum EWinOkCancelMode {
        OK, // One button and ok
        OKCancel, // Two buttons ok and cancel
    }

    public TextMeshProUGUI InfoText;
    public UISectionItemButton OkBtn;
    public UISectionItemButton CancelBtn;

    /// <summary>
    /// Show reads this, so SetMode must come before Show. If SetMode is never called, it defaults
    /// to OK, which has one button.
    /// </summary>
    private EWinOkCancelMode _mode;

    public Action<UIWinOKCancel> CBOkButtonClicked;
    public Action<UIWinOKCancel> CBCancelButtonClicked;

    public UIWinOKCancel() {
    }

    public void SetMode( EWinOkCancelMode mode ) {
        _mode = mode;
    }

    public override void Show() {
        base.Show();

        SetHeaderText(ExtString.Translate("uigen.confirm"));

        OkBtn.Init();
        OkBtn.SetStyle(UISectionItemButton.EButtonStyle.Primary);
        OkBtn.SetDescriptor(ExtString.Translate("uigen.ok"));
        OkBtn.OnButtonClick += OkBtnClicked;

        CancelBtn.Init();
        CancelBtn.SetDescriptor(ExtString.Translate("uigen.cancel"));
        CancelBtn.OnButtonClick += CancelBtnClicked;

        switch(_mode) {
            case EWinOkCancelMode.OK:
                OkBtn.gameObject.SetActive(true);
                CancelBtn.gameObject.SetActive(false);
                break;
            case EWinOkCancelMode.OKCancel:
                OkBtn.gameObject.SetActive(true);
                CancelBtn.gameObject.SetActive(true);
                break;
        }

    }

    public override void Destroy() {
        base.Destroy();
        // The callbacks are cleared after the base destroy, so the window fires nothing further.
        CBCancelButtonClicked = null;
        CBOkButtonClicked = null;
    }

    //-----------------------------------------------------------------
    //  BUTTON CALLBACKS
    //-----------------------------------------------------------------
    public void OkBtnClicked(UISectionItemButton btn) {
        // Either callback may have no subscriber, so each is null-checked before it is called.
        if(CBOkButtonClicked != null) {
            CBOkButtonClicked(this);
        }
        // The window is destroyed after the callback, so the callback can still use the window it
        // receives.
        Destroy();
    }

    public void CancelBtnClicked(UISectionItemButton btn) {
        if(CBCancelButtonClicked != null) {
            CBCancelButtonClicked(this);
        }
        Destroy();
    }
}
