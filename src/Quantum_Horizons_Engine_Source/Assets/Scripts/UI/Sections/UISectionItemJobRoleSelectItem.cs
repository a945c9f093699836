using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A job role the user can pick for a colonist: icon, name and the colonist's level in it, chosen with a toggle.
/// Without a job role it is the "none" choice. CBSelectedChanged is called when the user selects it.
/// </summary>
public class UISectionItemJobRoleSelectItem : UISectionItem
{
    [Header("Job Role Select Item")]
    public Toggle toggle;
    public Image Icon;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI LevelText;

    public Action<UISectionItemJobRoleSelectItem, bool> CBSelectedChanged;

    public override void OnInit()
    {
        base.OnInit();
        toggle.onValueChanged.AddListener(OnToggleValueChanged);
    }

    public void SetData(GDColonist colonist, GDJobRole jobRole, bool enabled)
    {
        if (jobRole == null)
        {
            NameText.text = ExtString.Translate("uigen.none");
            Icon.gameObject.SetActive(false);
            LevelText.text = string.Empty;
        }
        else
        {
            NameText.text = jobRole.DisplayName;
            Icon.sprite = jobRole.SpriteIcon;
            Icon.gameObject.SetActive(true);

            if (colonist != null && colonist.JobRolesController != null)
            {
                LevelText.text = Mathf.FloorToInt(colonist.JobRolesController.JobRoleLevel(jobRole.Name)).ToString();
            }
            else
            {
                LevelText.text = string.Empty;
            }
        }

        SetEnabled(enabled);
    }

    /// <summary>
    /// Whether the item is selected; setting it doesn't call CBSelectedChanged.
    /// </summary>
    public bool Selected
    {
        get { return toggle.isOn; }
        set { toggle.SetValue(value); }
    }

    public override void SetEnabled(bool enabled)
    {
        base.SetEnabled(enabled);
        toggle.interactable = enabled;

        Color c = enabled ? Color.white : new Color(0.6f, 0.6f, 0.6f, 1f);
        NameText.color = c;
        LevelText.color = c;
        Icon.color = c;
    }

    private void OnToggleValueChanged(bool value)
    {
        if (!value)
        {
            return;
        }

        if (!_enabled)
        {
            toggle.SetValue(false);
            return;
        }

        if (CBSelectedChanged != null)
        {
            CBSelectedChanged(this, value);
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        CBSelectedChanged = null;
        toggle.onValueChanged.RemoveAllListeners();
    }
}
