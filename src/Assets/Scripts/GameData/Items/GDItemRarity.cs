/*
 * Rarity data exposing its color property as a hex string, which GDItem uses to color tooltip
 * names.
 */
using UnityEngine;

public class GDItemRarity: GameData
{
    private string _color;

    public GDItemRarity() : base() {}

    public override void OnLoaded()
    {
        base.OnLoaded();        
        _color = GetPropertyValue<string>("color");
    }

    public string HexColor => _color;
}
