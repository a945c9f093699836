using UnityEngine;

using CALRIRO.Core;

public class GDUIStructCat : GameData
{    
    public GDUIStructCat() : base()
    {
    }
}
