/*
 * Draws a fog overlay on a quad laid over the facility grid, backed by a texture with one pixel
 * per cell. When the world is generated, InitFOW builds the fully opaque black texture, builds the
 * quad that shows it, subscribes to explored-cell updates and clears the pixel of each cell
 * already explored. Each later update makes its cell's pixel transparent. gm must be set before
 * the texture and quad are built, since both read the facility size from it.
 */
using System;
using UnityEngine;

class FogOfWar : MonoBehaviour
{
    Mesh mesh;
    Texture2D texture;
    GameManager gm;
    Color _clearColor;

    void Start ()
    {
        Singleton<GameManager>.Instance.WorldMgr.OnGameWorldGenerated += OnWorldGenerated;
        _clearColor = new Color(0,0,0,0);
    }

    void OnDestroy()
    {
        if (Singleton<GameManager>.Instance != null) 
        {
            Singleton<GameManager>.Instance.WorldMgr.OnGameWorldGenerated -= OnWorldGenerated;
            // The explored-cells subscription is only added in InitFOW; removing it here also
            // covers objects destroyed before the world was generated, since removing an absent
            // handler does nothing.
            MF.Core.GM.WorldMgr.OnExploredCellsUpdated -= OnExploredCellsUpdated;
        }
    }

    void OnWorldGenerated(FaciltyData w) 
    { 
        InitFOW();
    }    
    
    void OnGameLoaded (SaveGame obj)
    {
        InitFOW();
    }

    void InitFOW()
    {
        gm = Singleton<GameManager>.Instance;       
        // The texture must exist before InitQuad, which assigns it to the renderer's material.
        InitTexture();
        InitQuad();        
        Singleton<GameManager>.Instance.WorldMgr.OnExploredCellsUpdated += OnExploredCellsUpdated;        
        // Cells explored before this subscription existed would never reach the handler, so they
        // are replayed here.
        foreach (Cell c in Singleton<GameManager>.Instance.WorldMgr.ExploredFacilityCells) OnExploredCellsUpdated(c);
    }

    void OnExploredCellsUpdated(Cell c)
    {
        UpdateMeshTexture(c);
    }

    void InitTexture()
    {        
        int w = gm.GetFacilityData().Size.x;
        int h = gm.GetFacilityData().Size.y;

        texture = new Texture2D(w, h);
        Color[] colors = new Color[w*h];
        // Opaque black, alpha 1, hides a cell; the clear colour with alpha 0 reveals it.
        for ( int i = 0; i < colors.Length; ++i ) colors[i] = new Color(0,0,0,1);

        texture.SetPixels(colors);
        texture.Apply();
    }    

    void UpdateMeshTexture(Cell c)
    {        
        int w = gm.GetFacilityData().Size.x;
        int h = gm.GetFacilityData().Size.y;

        try
        {
            // The cell's grid x,y is used directly as the pixel coordinate. Apply uploads the
            // whole texture for every single cell.
            texture.SetPixel(c.GridPosition.x, c.GridPosition.y, _clearColor);
            texture.Apply();
        }
        catch (Exception e)
        {
            Debug.LogError(this + " :: Error Updating FOW Mesh. Details: " + e.ToString());
        }
    }

    void InitQuad()
    {        
        mesh = new Mesh { name = "FOW_MESH" };
        Vector3[] vertices = new Vector3[4];
        Vector2[] uv = new Vector2[4];
        int[] tris = new int[6];

        // The quad runs from -1 to size-1+1 on each axis. For a 10-wide facility, x spans -1..10,
        // so it covers cell centres 0..9 with a one-unit margin.
        float mx = gm.GetFacilityData().Size.x-1;
        float my = gm.GetFacilityData().Size.y-1;
        float xOffset = 1f;

        vertices[0] = new Vector3(-xOffset,0,-xOffset);
        vertices[1] = new Vector3(mx+xOffset,0,-xOffset);
        vertices[2] = new Vector3(-xOffset,0,my+xOffset);
        vertices[3] = new Vector3(mx+xOffset,0,my+xOffset);

        uv[0] = new Vector2(0,0);
        uv[1] = new Vector2(1,0);
        uv[2] = new Vector2(0,1);
        uv[3] = new Vector2(1,1);

        // The two triangles 0-2-1 and 1-2-3 split the quad along its 1–2 diagonal.
        tris[0] = 0;
        tris[1] = 2;
        tris[2] = 1;
        tris[3] = 1;
        tris[4] = 2;
        tris[5] = 3;

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = tris;
        mesh.RecalculateNormals();
        GetComponent<MeshFilter>().mesh = mesh;
        GetComponent<MeshRenderer>().material.mainTexture = texture;            
    }
}
