/*
 * Planet map decoration that, once given a tile, builds one group object holding a random number
 * of instances of its graphic, each offset, rotated and scaled at random, and parents it to the
 * tile's chunk. Spawn counts, scale range and offset radius come from data properties read on
 * load. The group is built only when the tile is explored and no object exists yet, so repeated
 * visual updates don't stack copies.
 */
using System;
using UnityEngine;
using MF.Core;


public class EPlanetTileDetail : PlanetEntity
{
    private int _minAmount;
    private int _maxAmount;
    private float _minScale;
    private float _maxScale;
    private float _positionOffsetRange;
    
    private PlanetMapTile _tile;

    public EPlanetTileDetail()
    {
        GenerateInstanceID = false;
        AddToFacilityInstances = false;
    }

    /// <summary>
    /// On Data Loaded.
    /// </summary>
    public override void OnLoaded()
    {
        base.OnLoaded();

        _minAmount = GetPropertyValue<int>("min_spawn");
        _maxAmount = GetPropertyValue<int>("max_spawn");
        // Missing scale and offset properties default to 1 and 0, which leaves copies unscaled and
        // stacked on the tile centre.
        _minScale = HasPropertyValue("min_scale") ? GetPropertyValue<float>("min_scale") : 1f;
        _maxScale = HasPropertyValue("max_scale") ? GetPropertyValue<float>("max_scale") : 1f;
        _positionOffsetRange = HasPropertyValue("pos_offset_range") ? GetPropertyValue<float>("pos_offset_range") : 0f;
    }

    public void SplatterDetail(PlanetMapTile tile)
    {
        _tile = tile;

        UpdateVisuals();
    }

    public override bool UpdateVisuals()
    {
        if (_tile == null || !_tile.Explored)
            return true;

        if (_gameObject.GameObject != null)
            return true;

        GameObject detail = new GameObject(string.Format("{0} {1}-{2}","TileDetailGroup", _tile.X, _tile.Y));
        detail.layer = (int)ELayer.Planet_Chunk;
        
        // Random Rolls
        int detailCount = UnityEngine.Random.Range(_minAmount, _maxAmount);
        if (detailCount > 0)
        {
            for (int i = 0; i < detailCount; i++)
            {
                // The unit-circle offset's x and y become local x and z, so copies spread across
                // the ground plane within pos_offset_range.
                Vector3 positionOffset = (Vector3)UnityEngine.Random.insideUnitCircle * _positionOffsetRange;
                float scale = UnityEngine.Random.Range(_minScale, _maxScale);

                GameObject det = _graphic.GetInstance();
                if (det == null)
                    return false;

                det.layer = (int)ELayer.Planet_Chunk;
                foreach (Transform t in det.transform)
                    t.gameObject.layer = (int)ELayer.Planet_Chunk;

                det.transform.SetParent(detail.transform);
                det.transform.localPosition = new Vector3(positionOffset.x, 0f, positionOffset.y);
                det.transform.rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
                det.transform.localScale = det.transform.localScale * scale;
            }
        }

        detail.transform.SetParent(GM.PlanetMap.Renderer.TileToChunk(_tile).chunkGO.transform);

        _gameObject.SetGameObject(detail);
        _transform.Position = new Vector3(_tile.WorldCoords.x, 0f, _tile.WorldCoords.y);
        _gameObject.SetTransform(_transform);

        return true;
    }
}
