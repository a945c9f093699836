using UnityEngine;

using CALRIRO.Core;


public class GDTag : GameData
{
    public GDTag() : base()
    {
    }
}
