/*
 * Tracks which planet map tiles have been resource-scanned, using one bool grid per depth. One
 * active tile is scanned at a time. PerformScan adds progress toward a fixed time; when the time
 * is reached, ScanCompleted marks the tile, refreshes its coverage rendering, raises callbacks,
 * and calls GetNextScanTile. GetNextScanTile starts from the facility tile, then grows outward
 * through explored tiles that border already scanned ground, choosing the one nearest the
 * facility. OnSaveGame and OnLoadGame store each grid as a run of 0/1 digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using static Enums;
using MF;

public class PMResourceScanController
{
    /// <summary>
    /// Element and attribute names used in the save XML.
    /// </summary>
    private static string XML_NODE_ID_SCANDATA      = "sd"; 
    private static string XML_ATTR_ID_DEPTH         = "d"; 
    
    #region  Fields 
    /// <summary>
    /// Each grid is indexed by tile X and Y and sized MapIndexWidth by MapIndexHeight; true means
    /// scanned at that depth.
    /// </summary>
    private Dictionary<ESurfaceResDepth, bool[,]>   _scanRecord; 
    private PlanetMapTile                           _activeScanTile; 
    private ESurfaceResDepth                       _activeScanDepth;  
    
    /// <summary>
    /// Progress builds toward _maxScanTime and is reset to zero once a tile completes.
    /// </summary>
    private float                                   _scanProgress; 
    private float                                   _maxScanTime; 
    #endregion 

    #region  Events 
    public Action<ESurfaceResDepth, PlanetMapTile>      CBPlanetMapTileScanComplete; 
    public Action<float>                                CBScanProgressChanged; 
    public Action<PlanetMapTile>                        CBActiveScanTileChanged; 
    #endregion 

    #region  Properties 
    public PlanetMapTile                ActiveScanTile  { get { return _activeScanTile; } }
    /// <summary>
    /// For example, a progress of 2.5 against a maximum of 10 gives 0.25. The result is clamped to
    /// the range 0 to 1.
    /// </summary>
    public float                        ScanProgressPercent => Mathf.Clamp01(_scanProgress / _maxScanTime);

    #endregion 

    #region  Construction 
    
    public PMResourceScanController()
    {
        _scanRecord         = new Dictionary<ESurfaceResDepth, bool[,]>(); 
        _maxScanTime        = 10f;

        // Only SubSurface is used as the active depth, in the constructor and after loading.
        _activeScanDepth = ESurfaceResDepth.SubSurface;

        _scanRecord.Add(ESurfaceResDepth.SubSurface, new bool[MF.Core.GM.PlanetMap.MapIndexWidth, MF.Core.GM.PlanetMap.MapIndexHeight]); 
        _scanRecord.Add(ESurfaceResDepth.Deep, new bool[MF.Core.GM.PlanetMap.MapIndexWidth, MF.Core.GM.PlanetMap.MapIndexHeight]);
        // Every grid is empty at this point, so the first active tile is the facility tile.
        GetNextScanTile(_activeScanDepth); 
    }

   
    public void Destroy()
    {
        CBPlanetMapTileScanComplete     = null; 
        _activeScanTile                 = null; 
    }
    #endregion 

    
    public bool IsScannedFor(ESurfaceResDepth depth, PlanetMapTile tile)
    {
        // Throws if the depth has no grid or the tile's coordinates fall outside it.
        return _scanRecord[depth][tile.X, tile.Y];
    }
    

    /// <summary>
    /// Flattens the 2D grid so a single Contains check finds any unscanned cell.
    /// </summary>
    public bool ScanCompleteForDepth        (ESurfaceResDepth depth)        => !_scanRecord[depth].OfType<bool>().Contains(false);

    public bool AnyAvailableTilesToScanForDepth(ESurfaceResDepth depth)
    {
        if(ScanCompleteForDepth(depth))
        {
            return false;
        }
        // Only explored, unscanned tiles count as available.
        return MF.Core.GM.PlanetMap.TilesList
           .Where(t => t.Explored && !IsScannedFor(depth, t)).Any();
    }

    #region  Progress Methods 


    public float ScanTotalForDepthPercent(ESurfaceResDepth depth)
    {
        // Coverage is the number of true cells over all cells; for example, 50 scanned cells in a
        // 10 by 20 grid gives 0.25.
        int count = _scanRecord[depth].OfType<bool>().Where(b => b == true).Count(); 
        
        int total = _scanRecord[depth].GetLength(0) * _scanRecord[depth].GetLength(1); 


        return (float)count / (float)total; 
    }

    #endregion 

    #region  Logic 


    private void GetNextScanTile(ESurfaceResDepth depth)
    {
        PlanetMapTile prev = _activeScanTile;

        // With no coverage yet, scanning starts at the facility tile.
        if(ScanTotalForDepthPercent(depth) == 0)
        {
            _activeScanTile = MF.Core.GM.PlanetMap.FacilityTile; 
        }
        else 
        {
            var scannableTiles = 
                MF.Core.GM.PlanetMap.TilesList
                .Where(t => t != null && t.Explored && !IsScannedFor(depth, t) && this.NeighorScannedCount(depth, t) > 0).ToList(); 
            scannableTiles = scannableTiles.OrderBy(t => Vector3.Distance(t.WorldCoords3, MF.Core.GM.PlanetMap.FacilityTile.WorldCoords3)).ToList(); 
            _activeScanTile = scannableTiles.FirstOrDefault(); 
        }
        if(MF.Core.GM.PlanetMap != null && MF.Core.GM.PlanetMap.Renderer != null)
        {
                  // The previous tile is redrawn so it no longer appears as the active scan, and
                  // then the new one is redrawn.
                  if(prev != null && prev != ActiveScanTile)
                    {
                        MF.Core.GM.PlanetMap.Renderer.UpdateForMapMode(EMapMode.ScanCoverage, prev);
                    }
                    
            MF.Core.GM.PlanetMap.Renderer.UpdateForMapMode(EMapMode.ScanCoverage, _activeScanTile);
        } 
        
        if(CBActiveScanTileChanged != null) CBActiveScanTileChanged(_activeScanTile); 

     
    }
    /// <summary>
    /// Missing neighbours are ignored; the result is true only when every existing neighbour is
    /// scanned.
    /// </summary>
    bool AllNeighborsScanned(ESurfaceResDepth depth, PlanetMapTile tile)
    {
        foreach(PlanetMapTile t in tile.Neighbors)
        {
            if(t == null) continue; 
            if(!IsScannedFor(depth, t))
            {
                return false; 
            }
        }
        return true; 
    }
    /// <summary>
    /// Missing neighbours count as scanned. For example, a map-edge tile with two null neighbours
    /// and one scanned neighbour returns 3.
    /// </summary>
    int NeighorScannedCount(ESurfaceResDepth depth, PlanetMapTile tile)
    {
        int count = 0; 
        foreach(PlanetMapTile t in tile.Neighbors)
        {
            if(t == null)
            {
                count ++; 
                continue; 
            }
            if(IsScannedFor(depth, t))
            {
                count++; 
            }
        }

        return count; 
    }

    #endregion 


    #region  Commands 

    /// <summary>
    /// Marks every tile scanned and raises the completion callback for each tile. Progress is
    /// reset, but the active tile is not changed.
    /// </summary>
    public void ScanAllTiles(ESurfaceResDepth depth)
    {   
        foreach(PlanetMapTile t in MF.Core.GM.PlanetMap.TilesList)
        {
            _scanRecord[depth][t.X, t.Y] = true; 
            MF.Core.GM.PlanetMap.Renderer.UpdateForMapMode(EMapMode.ScanCoverage, t); 

            if(CBPlanetMapTileScanComplete != null) CBPlanetMapTileScanComplete(depth, t); 

        }
        _scanProgress = 0f; 
    }

    public void PerformScan(ESurfaceResDepth depth, float amount)
    {
        // With no active tile, a new one is looked for and the given amount is dropped.
        if(_activeScanTile == null)
        {
            GetNextScanTile(depth);
            return;
        }

        _scanProgress += amount; 


        // Listeners are notified before the reset, so a completing step reports 1.
        if(CBScanProgressChanged != null) CBScanProgressChanged(ScanProgressPercent); 

        if(_scanProgress >= _maxScanTime)
        {
            // Any excess is discarded; for example, progress of 9.5 plus 1 reaches 10.5, which
            // completes the tile and sets progress back to 0.
            _scanProgress = 0f; 
            ScanCompleted(depth);  
        }
    }
    private void ScanCompleted(ESurfaceResDepth depth)
    {
        if(_activeScanTile == null)
        {
            GetNextScanTile(depth);
            return;
        }

        _scanRecord[depth][_activeScanTile.X, _activeScanTile.Y] = true; 
        MF.Core.GM.PlanetMap.Renderer.UpdateForMapMode(EMapMode.ScanCoverage, _activeScanTile); 
        if(CBPlanetMapTileScanComplete != null) CBPlanetMapTileScanComplete(depth, _activeScanTile); 
        // Marking the tile before choosing the next one keeps it out of the candidate set and lets
        // its neighbours qualify.
        GetNextScanTile(depth); 
    }
    #endregion 

    #region  Save/Load 
    
     public string RootNodeID()
    {
       return "pm_res_cntrlr"; 
    }
    /// <summary>
    /// Writes one "sd" element per depth, with the depth enum as an integer attribute. Its text is
    /// width times height digits, with x in the outer loop and y in the inner loop.
    /// </summary>
    public void OnSaveGame(XmlWriter writer) 
    {
			writer.WriteStartElement(RootNodeID());

        foreach(KeyValuePair<ESurfaceResDepth, bool[,]> kvp in _scanRecord)
        {
            writer.WriteStartElement(XML_NODE_ID_SCANDATA); 
            writer.WriteAttributeString(XML_ATTR_ID_DEPTH, ((int)kvp.Key).ToString());

            for(int x = 0; x < kvp.Value.GetLength(0); x++)
            {
                for(int y = 0; y < kvp.Value.GetLength(1); y ++)
                {
                    writer.WriteString(kvp.Value[x,y] == true ? "1" : "0"); 

                }
            }

            writer.WriteEndElement(); 
        }

			writer.WriteEndElement(); 
    }
    public void OnLoadGame(XmlNode node)
    {
			if(node == null)
			{
				Debug.LogError(this+ " :: Error Loading Data From Save. '" + RootNodeID()+ "' root node not found"); 
				return; 
			}
       
            // Every "sd" element below the root is read, however deeply nested.
            var dataNodes = node.SelectNodes("descendant::" + XML_NODE_ID_SCANDATA); 

            foreach(XmlNode n in dataNodes)
            {

                int depthNum = 0; 

                // A depth attribute that is not numeric causes that element to be skipped.
                if(int.TryParse(n.Attributes.GetNamedItem(XML_ATTR_ID_DEPTH).Value, out depthNum))
                {
                    var depth = (ESurfaceResDepth)depthNum; 

                    // A depth with no grid yet gets a fresh one sized to the current map.
                    if(!_scanRecord.ContainsKey(depth))
                    {
                        _scanRecord.Add(depth, 
                            new bool[MF.Core.GM.PlanetMap.MapIndexWidth, MF.Core.GM.PlanetMap.MapIndexHeight])                        ; 
                    }

                    char[] chars = n.InnerXml.Trim().ToCharArray(); 

                    for(int i = 0; i < chars.Length; i++)
                    {
                        // This reverses the save order: i = x * height + y. With a height of 3, i
                        // = 4 gives x = 1 and y = 1. If the text holds more digits than the grid
                        // has cells, indexing throws; if it holds fewer, the remaining cells keep
                        // their earlier values.
                        int x = i / MF.Core.GM.PlanetMap.MapIndexHeight; 
                        int y = i % MF.Core.GM.PlanetMap.MapIndexHeight; 

                        _scanRecord[depth][x,y] = chars[i] == '1'; 
                    }
                 }
            }

           // The active tile is chosen again so that it reflects the loaded coverage.
           GetNextScanTile(_activeScanDepth); 
    }


    #endregion 
}
