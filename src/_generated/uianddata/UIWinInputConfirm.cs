/*
 * Dialog that shows a description, a prefilled text input and cancel and confirm buttons. Init
 * fills in all the texts and hooks both button events. Either button passes the current input text
 * to its callback, if one is set, and then tears the window down through Destroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIWinInputConfirm : UIWindowPanel
{
    public Text             DescriptionText;
    public UISectionItemInput Input;
    public UISectionItemButton CancelBtn;
    public UISectionItemButton ConfirmBtn;

    
    public Action<UIWinInputConfirm, string> CBConfirmClicked;
    public Action<UIWinInputConfirm, string> CBCancelClicked;

    public void Init(string descriptionText, string inputLabelText, string inputFieldText, string cancelText, string confirmText)
    {
        DescriptionText.text = descriptionText;
        Input.SetDescriptor(inputLabelText);
        Input.inputField.SetValue(inputFieldText);
        CancelBtn.SetDescriptor(cancelText);
        ConfirmBtn.SetDescriptor(confirmText);

        CancelBtn.OnButtonClick += OnCancelBtnClicked;
        ConfirmBtn.OnButtonClick += OnConfirmBtnClicked;
    }

    public override void Destroy()
    {
        base.Destroy();
        Input.Destroy();
        CancelBtn.Destroy();
        ConfirmBtn.Destroy();
        // Both callbacks are cleared after the child items are destroyed, so the window holds no
        // reference to the caller's handlers afterwards.
        CBCancelClicked = null;
        CBConfirmClicked = null;
    }

    private void OnConfirmBtnClicked(UISectionItemButton btn)
    {
        if(CBConfirmClicked != null)
        {
            CBConfirmClicked(this, Input.InputValue());
        }
        Destroy();
    }

    private void OnCancelBtnClicked(UISectionItemButton btn)
    {
        if(CBCancelClicked != null)
        {
            // Cancel also passes the current input text, so the caller can see what was typed even
            // when the dialog is dismissed.
            CBCancelClicked(this, Input.InputValue());
        }
        Destroy();
    }
}
