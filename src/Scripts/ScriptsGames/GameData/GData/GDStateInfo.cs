/*
 * Holds a display colour parsed from the hex string in the state_color property on load, or white
 * when that property is absent.
 */
using UnityEngine;

using MF.Core;

public class GDStateInfo : GameData
{
    public GDStateInfo() : base()
    {
    }

    public Color StateColor { get; private set; }

    public override void OnLoaded()
    {
        base.OnLoaded();

        if (HasPropertyValue("state_color"))
        {
            StateColor = this.GetPropertyValue<string>("state_color").HexStrToColor();
        }
        else
        {
            StateColor = Color.white;
        }
    }
}
