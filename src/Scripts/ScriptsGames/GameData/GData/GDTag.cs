/*
 * Adds nothing beyond the GameData base; all its data comes from the base type.
 */
using UnityEngine;

using MF.Core;


public class GDTag : GameData
{
    public GDTag() : base()
    {
    }
}
