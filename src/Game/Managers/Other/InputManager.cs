using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Game input by input key id: the key of each id comes from its GDInputKey data (key_code, or the player's
/// key remap setting applied to it).
/// </summary>
public class InputManager : IManager
{
    public InputManager()
    {
    }

    public GDInputKey GetInputKey(string inputKeyId)
    {
        if (string.IsNullOrEmpty(inputKeyId))
            return null;

        return MF.Core.GM.DB.FindDataByType<GDInputKey>(inputKeyId, true);
    }

    /// <summary>
    /// True in the frame the key of the input key id is released. Keys typed into a text field do not count.
    /// </summary>
    public bool GetButtonUp(string inputKeyId)
    {
        GDInputKey inputKey = GetInputKey(inputKeyId);
        if (inputKey == null || TextInputFocus())
            return false;

        return Input.GetKeyUp(inputKey.CurrentKeyCode);
    }

    private bool TextInputFocus()
    {
        if (EventSystem.current == null)
            return false;

        return MF.Core.GM.UIMgr.InputFocus;
    }

    public void OnGameModeChange(GameMode mode)
    {
    }

    public void Reset()
    {
    }
}
