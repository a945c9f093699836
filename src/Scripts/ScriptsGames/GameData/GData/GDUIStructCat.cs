/*
 * Only a constructor; all its data and behaviour come from GameData.
 */
using UnityEngine;

using MF.Core;

public class GDUIStructCat : GameData
{    
    public GDUIStructCat() : base()
    {
    }
}
