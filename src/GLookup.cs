using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Constants shared by the game's code: layers, graph indices, fact ids, item value ids, tags, lookup tables.
/// </summary>
public static class GLookup
{
    // Unity layers (the cameras render them apart)
    public const int CAMERA_LAYER_POWERCONDUIT = 10;
    public const int CAMERA_LAYER_PLANET = 17;
    public const int CAMERA_LAYER_COLONISTPORTRAIT = 19;

    // A* graphs: 0 is the facility grid, 1 the planet surface
    public const int AI_GRAPHINDEX_PLANETSURFACE = 1;

    // game global facts
    public const string FACTID_HIDEALLTIPS = "ui_hidealltips";
    public const string FACTID_PREFIX_SHOWNTIP = "ui_showntip";
    public const string FACTID_PREFIX_STORYVISITCOUNT = "story_visitcount";
    public const string FACTID_PREFIX_STORYCOMPLETECOUNT = "story_completecount";

    // ids in the 'values' of item data (GDItem.GetValue)
    public const string ITEM_ID_VALUE_SATIATION = "satiation";
    public const string ITEM_ID_VALUE_NUTRITION = "nutrition";
    public const string ITEM_ID_VALUE_FUEL_AMT = "fuel_amt";
    public const string ITEM_ID_VALUE_BAIT_EFF = "bait_eff";

    public const string TAG_ROOMBOUNDARY = "tg_roomboundary";

    /// <summary>
    /// Cell layers from the lowest to the highest seen from above.
    /// </summary>
    public static readonly Enums.ECellLayer[] CellLayerVisibilityOrder = new Enums.ECellLayer[] {
        Enums.ECellLayer.Ground,
        Enums.ECellLayer.WaterConduit,
        Enums.ECellLayer.PowerConduit,
        Enums.ECellLayer.Floor,
        Enums.ECellLayer.Item,
        Enums.ECellLayer.Structure
    };

    /// <summary>
    /// Job role level -> multiplier of the time an action of that job role takes (5% faster per level above 1).
    /// </summary>
    public static readonly Dictionary<int, float> ActionLevelDelayMultiplier = new Dictionary<int, float> {
        { 1, 1.00f },
        { 2, 0.95f },
        { 3, 0.90f },
        { 4, 0.85f },
        { 5, 0.80f },
        { 6, 0.75f },
        { 7, 0.70f },
        { 8, 0.65f },
        { 9, 0.60f },
        { 10, 0.55f }
    };

    private static readonly Dictionary<string, string> _keyShortNames = new Dictionary<string, string> {
        { "Escape", "Esc" },
        { "Return", "Enter" },
        { "Backspace", "Bksp" },
        { "Delete", "Del" },
        { "Insert", "Ins" },
        { "PageUp", "PgUp" },
        { "PageDown", "PgDn" },
        { "CapsLock", "Caps" },
        { "UpArrow", "Up" },
        { "DownArrow", "Down" },
        { "LeftArrow", "Left" },
        { "RightArrow", "Right" },
        { "LeftShift", "LShift" },
        { "RightShift", "RShift" },
        { "LeftControl", "LCtrl" },
        { "RightControl", "RCtrl" },
        { "LeftAlt", "LAlt" },
        { "RightAlt", "RAlt" },
        { "Minus", "-" },
        { "Plus", "+" },
        { "Equals", "=" },
        { "Comma", "," },
        { "Period", "." },
        { "Slash", "/" },
        { "Backslash", "\\" },
        { "Semicolon", ";" },
        { "Quote", "'" },
        { "BackQuote", "`" },
        { "LeftBracket", "[" },
        { "RightBracket", "]" },
        { "KeypadPlus", "Num+" },
        { "KeypadMinus", "Num-" },
        { "KeypadMultiply", "Num*" },
        { "KeypadDivide", "Num/" },
        { "KeypadPeriod", "Num." },
        { "KeypadEnter", "NumEnter" },
        { "Mouse0", "LMB" },
        { "Mouse1", "RMB" },
        { "Mouse2", "MMB" }
    };

    /// <summary>
    /// A short name of a key for the UI: "1" for Alpha1, "Num1" for Keypad1, "Esc" for Escape, "A" for A.
    /// </summary>
    public static string KeyCodeToShortString(KeyCode keyCode)
    {
        string name = keyCode.ToString();

        string shortName;
        if (_keyShortNames.TryGetValue(name, out shortName))
            return shortName;

        if (name.StartsWith("Alpha") && name.Length == 6)
            return name.Substring(5);

        if (name.StartsWith("Keypad") && name.Length == 7)
            return "Num" + name.Substring(6);

        return name;
    }
}
