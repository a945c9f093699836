/*
 * Defines no members of its own beyond a constructor that calls the GameData base.
 */
using UnityEngine;

using MF.Core;

public class GDUIEntityPanelCategory : GameData
{
    public GDUIEntityPanelCategory() : base()
    {
    }
}
