/*
 * Builds a river mesh across hex map tiles. SetRiverData turns the river's tiles into local-space
 * control points, fits an open Bezier curve through them on the XZ plane and samples it into a
 * VertexPath. UpdateRiverMesh then extrudes that path into a flat ribbon with a width per tile and
 * colors per vertex. SetRiverData has to run first, because it creates the child mesh object and
 * the path that UpdateRiverMesh reads.
 */
using System.Collections.Generic;
using UnityEngine;
using PathCreation;

public class HexMapRiverRenderer : MonoBehaviour
{
    public List<Vector3> TestPoints;

    private RiverData _riverData;
    public Material riverMaterials;

    /// <summary>
    /// Half-width range for the ribbon, rolled again for each tile the path enters; endTileWidth
    /// replaces it inside the end tile.
    /// </summary>
    private float minWidth = 0.1f;
    private float maxWidth = 0.2f;
    private float endTileWidth = 0.25f;
    /// <summary>
    /// Upper bound of the random X and Z jitter added to each river tile's control point, so the
    /// curve does not pass exactly through tile centres.
    /// </summary>
    private float maxOffset = 0.4f;

    private float minOffset;    
    private VertexPath _riverPath;
    private GameObject riverGameObject;
    private MeshRenderer meshRenderer;
    private MeshFilter meshFilter;
    private Vector3 _endPoint, _endPointLeft;
    private Mesh mesh;

    private Color riverWaterColor;
    private Color endRiverColor;

    public float textureTiling = 1.0f;

    public void SetRiverData(RiverData rd)
    {
        _riverData = rd;

        Init();

        List<Vector3> points = new List<Vector3>();

        points.Add(this.transform.InverseTransformPoint(_riverData.StartTile.WorldCoords3));

        Vector3 offset = Vector3.zero;
        foreach (PlanetMapTile tile in _riverData.RiverTiles)
        {                        
            offset.x = UnityEngine.Random.Range(minOffset, maxOffset);            
            offset.z = UnityEngine.Random.Range(minOffset, maxOffset);                     

            points.Add(this.transform.InverseTransformPoint(tile.WorldCoords3) + offset);
            
        }

            // RiverTiles must hold at least one tile here. The final control point lies one inner
            // radius from the last river tile, in the direction of the end tile.
            _endPoint = _riverData.EndTile.WorldCoords3 - _riverData.RiverTiles[_riverData.RiverTiles.Count -1].WorldCoords3;                        
            _endPoint = _endPoint.normalized;
            
            _endPointLeft = _endPoint.Left(Vector3.up);

            _endPoint *= HexMetrics.innerRadius;
            _endPoint = this.transform.InverseTransformPoint(_riverData.RiverTiles[_riverData.RiverTiles.Count - 1].WorldCoords3 + _endPoint);
            points.Add(_endPoint);
                       
        if(_riverData.EndTile != null && _riverData.EndTile.Biome != null)
        {
            endRiverColor = _riverData.EndTile.Biome.TileColor;
        }
        else
        {
            endRiverColor = riverWaterColor;
        }
        
        // The curve is open and constrained to the XZ plane. VertexPath samples it with a 3 degree
        // angle tolerance and a minimum spacing of 0.1 between vertices.
        BezierPath bezierPath = new BezierPath(points, false, PathSpace.xz);
               
        _riverPath = new VertexPath(bezierPath, transform, 3f, 0.1f);


    }
    void Init()
    {
        // This guard makes Init run only once; later SetRiverData calls reuse the same child
        // object and mesh.
        if (riverGameObject != null)
        {
            return;
        }        

        riverWaterColor = GenUtil.HexStrToColor("#3884b6", 1);

        riverGameObject = new GameObject("RiverMesh");
        riverGameObject.transform.SetParent(this.transform);
        riverGameObject.transform.localPosition = Vector3.zero;
        riverGameObject.layer = 17;


        meshRenderer = riverGameObject.AddComponent<MeshRenderer>();
        meshFilter = riverGameObject.AddComponent<MeshFilter>();
        if(mesh == null)
        {
            mesh = new Mesh();
            mesh.name = "RiverMesh";
        }      

        meshRenderer.sharedMaterial = Singleton<GameManager>.Instance.PlanetMapData.Renderer.HexRiverWaterMaterial;
        meshFilter.sharedMesh = mesh;
    }

    

    public void UpdateRiverMesh()
    {
        // Each path point gets two vertices, one on each bank. There are two triangles per
        // segment, plus two more to close a loop. For example, 3 points give 6 vertices and 4
        // triangles.
        Vector3[] verts = new Vector3[_riverPath.NumPoints*2];
        Vector2[] uvs = new Vector2[verts.Length];
        Vector3[] normals = new Vector3[verts.Length];
        Color[] colors = new Color[verts.Length];
        int numTris = 2 * (_riverPath.NumPoints - 1) + ((_riverPath.isClosedLoop) ? 2 : 0);
        int[] tris = new int[numTris * 3];
        int vertIndex = 0;
        int triIndex = 0;

        // These indices form the quad between one pair of vertices (v, v+1) and the next pair
        // (v+2, v+3), split into two triangles. The modulo below wraps the last pair onto the
        // first for a closed loop.
        int[] indices = { 0, 2, 1, 1, 2, 3 };

        PlanetMapTile iterTile = null;

        float halfW = UnityEngine.Random.Range(minWidth, maxWidth);
        for (int i = 0; i < _riverPath.NumPoints; i++)
        {
            Vector3 centre = _riverPath.GetPoint(i);
            PlanetMapTile tileAtPoint = MF.Core.GM.PlanetMap.GetTileAtWorldPos(centre);

            // The width changes only when a sampled point falls in a different tile, so it stays
            // constant within a tile and steps at tile borders.
            if (iterTile == null || iterTile != tileAtPoint)
            {
                iterTile = tileAtPoint;
                if (iterTile == _riverData.EndTile)
                {
                    halfW = endTileWidth;
                }
                else
                {
                    halfW = UnityEngine.Random.Range(minWidth, maxWidth);
                }                
            }            

            Vector3 up = _riverPath.up;
            // The last point uses the end direction's side vector rather than the curve tangent,
            // so the river's final edge faces the end tile.
            Vector3 offsetDir = (i == _riverPath.NumPoints-1) ? -_endPointLeft : Vector3.Cross(up, _riverPath.GetTangent(i));            

            Vector3 offset = centre - offsetDir * halfW;
            Vector3 offset2 = centre + offsetDir * halfW;

            verts[vertIndex] = offset;
            verts[vertIndex + 1] = offset2;            
            
            uvs[vertIndex] = new Vector2(0, _riverPath.length*_riverPath.times[i]);
            uvs[vertIndex + 1] = new Vector2(1, _riverPath.length*_riverPath.times[i]);
            normals[vertIndex] = up;
            normals[vertIndex + 1] = up;

            // Points over explored tiles are opaque water, and the last point takes the end tile's
            // biome color. Points over unexplored or missing tiles keep the water RGB but have
            // zero alpha.
            if (iterTile != null && iterTile.Explored)
            {
                if (i == _riverPath.NumPoints - 1)
                {
                    colors[vertIndex] = this.endRiverColor;
                    colors[vertIndex + 1] = this.endRiverColor;
                }
                else
                {
                    colors[vertIndex] = this.riverWaterColor;
                    colors[vertIndex + 1] = this.riverWaterColor;
                }                
            }
            else
            {
                colors[vertIndex] = riverWaterColor*new Color(1, 1, 1, 0f);
                colors[vertIndex + 1] = riverWaterColor*new Color(1, 1, 1, 0f);
            }

            if (i < _riverPath.NumPoints - 1 || _riverPath.isClosedLoop)
            {
                for (int j = 0; j < indices.Length; j++)
                {
                    tris[triIndex + j] = (vertIndex + indices[j]) % verts.Length;
                }
            }
            
            vertIndex += 2;
            triIndex += 6;
        }
            
        // Clearing first drops the old triangles, so assigning a vertex array of a different size
        // does not leave indices pointing past its end.
        mesh.Clear();
        mesh.vertices = verts;
        mesh.uv = uvs;
        mesh.normals = normals;
        mesh.colors = colors;
        mesh.SetTriangles(tris, 0);
        mesh.RecalculateBounds();
    }
}
