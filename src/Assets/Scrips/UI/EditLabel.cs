/*
 * Shows a label that can be switched into an input field for editing. The edit button copies the
 * current label text into the field, swaps the visible groups and listens for the end of editing.
 * OK, or finishing the edit, writes the field back to the label, restores the label view and
 * reports the text through CBEditComplete. Cancel only swaps the groups back and leaves the label
 * unchanged.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditLabel : UISectionItem
{
    public Text label;
    public TextMeshProUGUI labelTM;

    public GameObject inputGroup;
    public GameObject labelGroup;

    public InputField inputField;
    public Button editButton;

    public Action<EditLabel, string> CBEditComplete;

    private bool _editEnabled = true;

    private void Start() {
        HideInput();
    }

    public bool EditEnabled {
        get { return _editEnabled; }
        set {
            this._editEnabled = value;
            this.editButton.gameObject.SetActive(_editEnabled);
        }
    }

    private void HideInput() {
        this.inputGroup.SetActive(false);
        this.labelGroup.SetActive(true);
    }
    private void ShowInput() {
        this.inputGroup.SetActive(true);
        this.labelGroup.SetActive(false);
    }

    public override void SetDescriptor(string descriptor) {
        if (this.label != null) {
            this.label.text = descriptor;
        }
        if (this.labelTM != null) {
            this.labelTM.text = descriptor;
        }
        this.inputField.text = descriptor;
    }

    public void OnEditBtnClicked() {
        if (this.label != null) {
            this.inputField.text = this.label.text;
        }
        // When both kinds of label are set, the TextMeshPro text wins because it is copied last.
        if (this.labelTM != null) {
            this.inputField.text = this.labelTM.text;
        }
        this.ShowInput();
        this.inputField.onEndEdit.AddListener(this.OnEndEdit);
        this.inputField.ActivateInputField();
    }

    public void OnOkBtnClicked() {
        ApplyEdit();

    }

    public void OnCancelBtnClicked() {
        this.HideInput();
    }

    private void OnEndEdit(string text) {
        this.ApplyEdit();
    }

    private void ApplyEdit() {
        if (this.label != null) {
            this.label.text = this.inputField.text;
        }
        if (this.labelTM != null) {
            this.labelTM.text = this.inputField.text;
        }
        // Clearing listeners first means a later end-of-edit from this field cannot run ApplyEdit
        // again until the edit button adds the listener back.
        this.inputField.onEndEdit.RemoveAllListeners();
        this.HideInput();
        if (this.CBEditComplete != null) {
            this.CBEditComplete(this, this.inputField.text);
        }
    }
}
