using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An asset holding a named set of sprites (Resources/SpriteCollections/). A sprite's id is its name.
/// </summary>
public class SpriteCollection : ScriptableObject
{
    public List<Sprite> Sprites = new List<Sprite>();

    private Dictionary<string, Sprite> _spriteLookup;

    /// <summary>
    /// Returns the sprite with the given name, or null when the collection doesn't have it.
    /// </summary>
    public Sprite GetSprite(string spriteID)
    {
        if (string.IsNullOrEmpty(spriteID))
        {
            return null;
        }

        if (_spriteLookup == null)
        {
            _spriteLookup = new Dictionary<string, Sprite>();
            if (Sprites != null)
            {
                foreach (Sprite sprite in Sprites)
                {
                    if (sprite != null && !_spriteLookup.ContainsKey(sprite.name))
                    {
                        _spriteLookup.Add(sprite.name, sprite);
                    }
                }
            }
        }

        Sprite result;
        return _spriteLookup.TryGetValue(spriteID, out result) ? result : null;
    }
}
