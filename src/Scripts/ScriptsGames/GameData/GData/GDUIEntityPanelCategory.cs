using UnityEngine;

using CALRIRO.Core;

public class GDUIEntityPanelCategory : GameData
{
    public GDUIEntityPanelCategory() : base()
    {
    }
}
