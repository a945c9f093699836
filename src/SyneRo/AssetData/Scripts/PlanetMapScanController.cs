/*
 * Keeps a list of map tiles that fall within the vision range of surface outposts. The list is
 * rebuilt when the game enters GameWorld mode or an outpost is removed, and extended when an
 * outpost is added or finishes building. AddScanAmount accumulates progress toward a fixed total
 * and raises the progress and completion callbacks. SpawnPOIs places each not-yet-spawned
 * point-of-interest type on eligible tiles using biome lists and a random roll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MF.Core;
using UnityEngine;

public class PlanetMapScanController 
{
    #region  Constants 
    /// <summary>
    /// Scan progress needed for one completion, and the POI count at which CanScanForPOIs returns
    /// false.
    /// </summary>
    private float            _scanTotalAmount         = 30f; 
    private int              _maxPOIs                 = 4; 
    #endregion 

    #region  Fields 
    private float                  _scanProgress; 
    private GDLootTable            _poiLootTable     = null; 
    private List<PlanetMapTile>    _scannableTiles; 

    #endregion 

    #region  Properties 
    public List<PlanetMapTile>  ScannableTiles  { get { return _scannableTiles; } }
    public float  ScanCoveragePercent 
    {
        get 
        { 
            // Coverage is the scannable tile count over all map tiles; for example, 45 of 300
            // tiles gives 0.15.
            if(_scannableTiles.Count == 0) return 0f; 
            return (float)(_scannableTiles.Count) / (float)(GM.PlanetMap.TotalTiles);
        }
    }
    #endregion 

    #region  Events 
    public Action<PlanetMapScanController, float>   CBScanProgressChanged; 
    public Action<PlanetMapScanController>          CBScanProgressComplete; 
    #endregion 

    #region  Constructors 
    public PlanetMapScanController()
    {

        _scannableTiles = new List<PlanetMapTile>();
        // These subscriptions are removed in Destroy, which must be called before this object is
        // dropped.
        GM.PlanetMap.CBAddedSurfaceOutpost    += OnOutpostAdded; 
        GM.PlanetMap.CBRemoveSurfaceOutpost   += OnOutpostRemoved;

        GM.GameMgr.CBGameModeChanged += OnGameModeChanged; 

        List<GDMapPOI> poiTypes = GM.DB.FindAllOfType<GDMapPOI>(); 

        _poiLootTable = new GDLootTable(1, false, 500  ); 


        foreach(GDMapPOI it in poiTypes)
        {
            if(it.Repeatable == false && it.HasEncounteredBefore == true)
            {
                continue; 
            }

        }
    }
    
    /// <summary>
    /// Empties the tile list only; event subscriptions and scan progress are kept.
    /// </summary>
    public void Clear()
    {
        _scannableTiles.Clear(); 
    }
    public void Destroy()
    {
        _scannableTiles.Clear();

        GM.GameMgr.CBGameModeChanged -= OnGameModeChanged; 
        GM.PlanetMap.CBAddedSurfaceOutpost    -= OnOutpostAdded; 
        GM.PlanetMap.CBRemoveSurfaceOutpost   -= OnOutpostRemoved;
        CBScanProgressChanged = null;
        CBScanProgressComplete = null;
    }
    #endregion 

    #region  Methods 


    private void OnGameModeChanged(GameMode mode)
    {
        if(mode == GameMode.GameWorld)
        {
            UpdateScannableTiles();
        }
    }

    private void OnOutpostAdded(ESurfaceOutpost outpost)
    {
        if(GM.GameMgr.Mode != GameMode.GameWorld || outpost == null)
        {
            return;
        }

        // For an outpost still under construction, its tiles are added when build work reports
        // done, through a handler attached on each call.
        if(!GenUtil.IsEntityBuilt(outpost))
        {
            if(outpost.BuildInfo != null)
            {
                outpost.BuildInfo.CBWorkDone += (b) => {
                    AddScannableTiles(outpost);
                }; 
            }
        }
        else 
        {
            AddScannableTiles(outpost); 
        }
    }

    private void OnOutpostRemoved(ESurfaceOutpost outpost)
    {
        if(GM.GameMgr.Mode != GameMode.GameWorld || outpost == null)
        {
            return;
        }
        Debug.Log(this+ " :: On Entity Removed");
        // The whole list is rebuilt rather than having tiles removed, because one tile can lie
        // within range of several outposts.
        RemoveScannableTiles(outpost);
    }

    private void AddScannableTiles(ESurfaceOutpost outpost)
    {
        if(outpost.VisionRange > 0) 
        {

            List<PlanetMapTile> tilesInRange = GM.PlanetMap.GetTilesInRange(outpost.ActiveTile, outpost.VisionRange);
            // Distinct and Except keep tiles that are already listed from being added again.
            tilesInRange = tilesInRange.Distinct().Except(_scannableTiles).ToList();
            _scannableTiles.AddRange(tilesInRange);
        }
    }

    private void RemoveScannableTiles(ESurfaceOutpost outpost)
    {
        Debug.Log("removing scannable tiles.");
        UpdateScannableTiles(); 
    }

    public void UpdateScannableTiles()
    {
        // A full rebuild from every outpost that is not destroyed and has a vision range.
        _scannableTiles.Clear(); 

        var outposts = GM.PlanetMap.SurfaceOutposts.Values.ToList(); 
        foreach(ESurfaceOutpost outpost in outposts)
        {

            if(outpost.Destroyed == false && outpost.VisionRange > 0)
            {
                List<PlanetMapTile> tilesInRange = GM.PlanetMap.GetTilesInRange(outpost.ActiveTile, outpost.VisionRange); 
                // Except returns only distinct tiles not yet in the list, so overlapping ranges
                // add each tile once.
                _scannableTiles.AddRange(tilesInRange.Except(_scannableTiles)); 
            }
        }
    }
    #region  Scanning 


    public bool AddScanAmount(float amt)
    {
        _scanProgress += amt; 
        // For example, 28 plus 5 reaches 33, which is at least 30. That completes the scan,
        // progress returns to 0, and the excess 3 is discarded.
        if(_scanProgress >= _scanTotalAmount)
        {
            ScanComplete(); 
            // Returns true only on the call that completes a scan; that path reports progress from
            // ScanComplete rather than from the line below.
            return true; 
        }

        if(CBScanProgressChanged != null) CBScanProgressChanged(this, ScanProgressPercent); 
        return false; 
    }
    public float ScanProgressPercent 
    {
        get 
        {
            if(_scanProgress == 0f) return 0f; 
            return _scanProgress / _scanTotalAmount; 
        }
    }

   
    public bool CanScanForPOIs()
    {
        // Placement is capped by the number of POIs currently on the map, not by the number of
        // types.
        if (GM.PlanetMap.SurfacePOIs.Count >= _maxPOIs) 
        {
            return false; 
        }
        return true; 
    }
    private void ScanComplete()
    {
        _scanProgress = 0f; 
        if(CBScanProgressChanged != null) CBScanProgressChanged(this, ScanProgressPercent);
        if(CBScanProgressComplete != null) CBScanProgressComplete(this);
    }

    #endregion 

    #region  POIs 

    public void SpawnPOIs()
    {

        List<GDMapPOI> poiTypes = GM.DB.FindAllOfType<GDMapPOI>();
        
        //Filter Spawned Types 
        poiTypes = poiTypes.Where(
            p => 
            {
                // Types are matched by name against the ones the map already records as spawned.
                return !GM.PlanetMap.SpawnedPOIs.Contains(p.Name); 
            }).ToList();

        List<PlanetMapTile> spawnableTiles = new List<PlanetMapTile>(); 

        while(poiTypes.Count > 0)
        {
            GDMapPOI poi = poiTypes[0]; 
            poiTypes.RemoveAt(0); 

            bool spawned = false; 

            spawnableTiles.Clear(); 
            // Candidate tiles are rebuilt for each type, starting from all tiles that are not
            // mountains.
            spawnableTiles.AddRange(GM.PlanetMap.TilesList.Where(t => !t.IsMountain)); 


            // A whitelist takes precedence; the blacklist is used only when there is no whitelist.
            if(poi.BiomesWhitelist != null)
            {
                spawnableTiles.RemoveAll(t => !poi.BiomesWhitelist.Contains(t.Biome.Name)); 
            }
            else if(poi.BiomesBlacklist != null)
            {
                spawnableTiles.RemoveAll(t => poi.BiomesBlacklist.Contains(t.Biome.Name)); 
            }

            spawnableTiles.Shuffle();
            // Each of NumToSpawn attempts walks the shuffled tiles and places at most one
            // instance.
            for(int j = 0; j < poi.NumToSpawn; j++)
            {

                for(int i = 0; i < spawnableTiles.Count; i++)
                {

                    PlanetMapTile tile = spawnableTiles[i]; 

                    // The chance scales with the tile's distance modifier; a modifier of 0.4 gives
                    // a 40 percent roll.
                    float chance = 1f * tile.FacilityDistanceModifier;

                    // Tiles holding entities, bordering entities or on the map edge are never
                    // used.
                    if(tile.Entities.Count > 0 || tile.EntityCountInNeighboringTiles > 0 || tile.IsEdgeTile)
                    {
                        continue; 
                    }
                    if(NumUtil.RandomChanceTriggerPercent((chance) * 100f))
                    {
                        GM.PlanetMap.SpawnPOI(tile, poi); 
                        spawned = true; 
                        break;
                    }
                }
            }

            // A type is recorded as spawned if any instance was placed; otherwise a warning is
            // logged.
            if(spawned == true)
            {
                GM.PlanetMap.AddSpawnedPOI(poi.Name); 
            }
            else 
            {
                Debug.LogWarning(this + " :: Unable To Place POI: " + poi.Name); 
            }
        }


        Debug.Log(this+ " :: Spawned '" + GM.PlanetMap.SpawnedPOIs.Count+ "' POI Types"); 
    }
    public void AttemptSpawnPOI(PlanetMapTile tile)
    {
    }

    #endregion 


    #endregion 
}
