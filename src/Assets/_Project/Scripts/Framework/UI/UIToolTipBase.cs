using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Base of the tooltip windows that describe a game data object: the TooltipData's gameData becomes the
/// described entity and the inheriting class fills its fields in OnEntitySet.
/// </summary>
public class UIToolTipBase : MonoBehaviour, ITooltip
{
    public Text HeaderText;
    public TextMeshProUGUI HeaderTextTM;

    protected GameData _entity;

    public void SetToolTipData(TooltipData data)
    {
        if (data == null || data.gameData == null)
        {
            return;
        }

        _entity = data.gameData;
        OnEntitySet();
    }

    protected virtual void OnEntitySet()
    {
        SetHeaderText(_entity.DisplayName);
    }

    public void SetHeaderText(string text)
    {
        if (HeaderText != null)
        {
            HeaderText.text = text;
        }

        if (HeaderTextTM != null)
        {
            HeaderTextTM.text = text;
        }
    }
}
