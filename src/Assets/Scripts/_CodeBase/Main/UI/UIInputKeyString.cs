/*
 * Shows the short name of a bound input key on this object's Text or TextMeshProUGUI component and
 * refreshes whenever the key's binding changes. An unknown key id shows "?".
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIInputKeyString : MonoBehaviour
{
  public string InputKeyId;

  GDInputKey _inputKey;

  void Start()
  {
    _inputKey = MF.Core.GM.InputMgr.GetInputKey(InputKeyId);
    if(_inputKey != null)
    {
      _inputKey.CBInputKeyChanged += OnInputKeyValueChanged;
    }

    UpdateInputKeyString();
  }

  void OnDestroy()
  {
    if(_inputKey != null)
    {
      _inputKey.CBInputKeyChanged -= OnInputKeyValueChanged;
    }
  }

  void OnInputKeyValueChanged(GDInputKey inputKey)
  {
    UpdateInputKeyString();
  }

  void UpdateInputKeyString()
  {
    string s = "?";

    if(_inputKey != null)
    {
      s = GLookup.KeyCodeToShortString(_inputKey.CurrentKeyCode);
    }

    // Legacy Text is checked first. TextMeshProUGUI is used only when no Text is present, and with
    // neither, nothing is written.
    var uiText = GetComponent<Text>();
    if(uiText != null)
    {
      uiText.text = s;
      return;
    }

    var tmText = GetComponent<TextMeshProUGUI>();
    if(tmText != null)
    {
      tmText.text = s;
      return;
    }
  }
}
