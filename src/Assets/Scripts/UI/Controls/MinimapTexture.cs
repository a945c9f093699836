using System;
using UnityEngine;

/// <summary>
/// The texture a minimap shows: one pixel per map cell (or tile), colored by the map's owner through the
/// pixel color function, given the pixel's x (0 at the left) and y (0 at the bottom). RefreshMinimap repaints it.
/// </summary>
public class MinimapTexture
{
    private Texture2D _texture;
    private int _width;
    private int _height;
    private Func<int, int, Color> _pixelColor;

    public MinimapTexture(int width, int height, Func<int, int, Color> pixelColor)
    {
        _width = Mathf.Max(1, width);
        _height = Mathf.Max(1, height);
        _pixelColor = pixelColor;

        _texture = new Texture2D(_width, _height);
        _texture.filterMode = FilterMode.Point;
    }

    public Texture2D GetTexture()
    {
        return _texture;
    }

    /// <summary>
    /// Recolors every pixel from the map's current state.
    /// </summary>
    public void RefreshMinimap()
    {
        if (_pixelColor == null)
        {
            return;
        }

        Color[] pixels = new Color[_width * _height];
        for (int y = 0; y < _height; y++)
        {
            for (int x = 0; x < _width; x++)
            {
                pixels[y * _width + x] = _pixelColor(x, y);
            }
        }

        _texture.SetPixels(pixels);
        _texture.Apply();
    }
}
