/*
 * On Start, gives the minimap the planet map camera, minimap texture and physical map size, with
 * width and height truncated to ints, then refreshes its texture.
 */
using MF.Core;
using UnityEngine;

public class UIPlanetMiniMapArea : MonoBehaviour
{
    public UIMiniMap Minimap;

    void Start()
    {
        Init();
    }

    private void Init()
    {
        Minimap.SetData(GM.PlanetMapCamera.Camera, GM.PlanetMap.MiniMapTexture, (int)GM.PlanetMap.MapPhysicalWidth, (int)GM.PlanetMap.MapPhysicalHeight);
        Minimap.RefreshTexture();
    }
}
