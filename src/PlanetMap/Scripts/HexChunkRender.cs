/*
 * Splits the planet map into a grid of square chunks, 20 tiles on a side, and owns one
 * HexChunkData per chunk. The constructor builds the grid once. RenderMap resets every chunk,
 * regenerates its mesh, applies the current map mode and then redraws the rivers. Tile-level calls
 * find a tile's chunk by integer division of its coordinates, and TileToMeshIndex gives the tile's
 * slot within that chunk's mesh. Chunks call back here for chunk size, map data and materials.
 */
using System.Collections.Generic;
using UnityEngine;
using MF.Core;


public class HexChunkRender {
	int chunkCountX;
	int chunkCountY;
	
	PlanetMap _map;
	
	Material _hexMaterial;
	Material _hexWaterMaterial;
    Material _hexRiverWaterMaterial;
	List<GameObject> _mapGameObjects;
	HexChunkData[,] _chunkData;
	/// <summary>
	/// Must divide both map dimensions; a 200 × 100 map, for example, gives a 10 × 5 chunk grid.
	/// </summary>
	int _chunkSize = 20;
	
	public HexChunkRender(PlanetMap map, Material hexMaterial, Material hexWaterMaterial, Material hexRiverWaterMaterial) {
		
		_mapGameObjects = new List<GameObject>();
		_map = map;

		// Need to make sure these divide equially, otherwise there will be a min amount of uneven spots
		if( map.MapIndexWidth % _chunkSize != 0 ||  map.MapIndexHeight % _chunkSize != 0 ) {
			Debug.LogError("Unable To Render Hex Map. Chunk size not divisible by map size.");
			// Returns early and leaves the chunk grid and materials unbuilt.
			return;
		}
		
		_hexMaterial = hexMaterial;
		_hexWaterMaterial = hexWaterMaterial;
        _hexRiverWaterMaterial = hexRiverWaterMaterial;
		
        chunkCountX = map.MapIndexWidth / _chunkSize;
        chunkCountY = map.MapIndexHeight / _chunkSize;
		
		_chunkData = new HexChunkData[chunkCountX,chunkCountY];
		for (int allChunksIDX_X = 0; allChunksIDX_X < chunkCountX; allChunksIDX_X++) {
			for (int allChunksIDX_Y = 0; allChunksIDX_Y < chunkCountY; allChunksIDX_Y++) {
				_chunkData[allChunksIDX_X, allChunksIDX_Y] = new HexChunkData(allChunksIDX_X, allChunksIDX_Y, this);
			}
		}
	}
	
	/// <summary>
	/// Renders the map. Should only be called when regenerating the map or changing the 
	/// radius of the map or map generation properties
	/// </summary>
	public void RenderMap() {
		ClearMap();
		for (int allChunksIDX_X = 0; allChunksIDX_X < chunkCountX; allChunksIDX_X++) {
			for (int allChunksIDX_Y = 0; allChunksIDX_Y < chunkCountY; allChunksIDX_Y++) {
				_chunkData[allChunksIDX_X, allChunksIDX_Y].GenerateMesh();
                // Map-mode colours are applied right after each mesh is built, because the colour
                // arrays exist only after GenerateMesh.
                _chunkData[allChunksIDX_X, allChunksIDX_Y].UpdateForMapMode();
                
            }
		}

        foreach (RiverData river in _map.Builder.RiversList) {
            river.Render();
        }
	}
	
	/// <summary>
	/// Clears the rendered map. Use this instead of recalculating the entire map data when the radius has changed
	/// </summary>
	private void ClearMap() {
		for (int chunkXIDX = 0; chunkXIDX < chunkCountX; chunkXIDX++) {
			for (int chunkYIDX = 0; chunkYIDX < chunkCountY; chunkYIDX++) {
				_chunkData[chunkXIDX, chunkYIDX].Reset();
			}
		}
	}
	
	/// <summary>
	/// Updates every chunk for the current map mode.
	/// </summary>
	public void UpdateForMapMode() {
		for (int chunkXIDX = 0; chunkXIDX < chunkCountX; chunkXIDX++) {
			for (int chunkYIDX = 0; chunkYIDX < chunkCountY; chunkYIDX++) {
				_chunkData[chunkXIDX, chunkYIDX].UpdateForMapMode();
			}
		}
	}

    public void UpdateForMapMode(EMapMode mapMode, PlanetMapTile tile) {
        // Ignores updates for any mode other than the one on screen, and refreshes only the tile's
        // own chunk.
        if (GM.PlanetMap.MapMode != mapMode) {
            return;
        }

        // tile.X / _chunkSize is integer division before the float cast, so flooring changes
        // nothing; tile (47, 13) lands in chunk (2, 0).
        int newChunkXIndex = Mathf.FloorToInt((float)(tile.X / _chunkSize));
        int newChunkYIndex = Mathf.FloorToInt((float)(tile.Y / _chunkSize));
        _chunkData[newChunkXIndex, newChunkYIndex].UpdateForMapMode();
    }

    public int ChunkSize {
		get { return _chunkSize; }
	}
	
    /// <summary>
    /// set multiple tiles alpha based on neighbors
    /// </summary>
	public void SetTileExplored(PlanetMapTile tile, bool force = false) {
        int newChunkXIndex = Mathf.FloorToInt((float)(tile.X / _chunkSize));
        int newChunkYIndex = Mathf.FloorToInt((float)(tile.Y / _chunkSize));
        // With force, this tile's alpha is set instantly; otherwise the tile and each neighbour
        // queue animated fades, and each neighbour is looked up in its own chunk because it may
        // lie across a chunk border.
        if (force) {
            _chunkData[newChunkXIndex, newChunkYIndex].SetExploredTile(tile);
        }
        else {

            _chunkData[newChunkXIndex, newChunkYIndex].UpdateExploredTile(tile);

            foreach (PlanetMapTile neighbor in tile.Neighbors) {
                if (neighbor == null) {
                    continue;
                }

                newChunkXIndex = Mathf.FloorToInt((float)(neighbor.X / _chunkSize));
                newChunkYIndex = Mathf.FloorToInt((float)(neighbor.Y / _chunkSize));
                _chunkData[newChunkXIndex, newChunkYIndex].UpdateExploredTile(neighbor);
            }
        }
        
        // rivers can border explored land and water
        foreach (RiverData river in _map.Builder.RiversList) {
            // Rivers that pass through the tile are redrawn.
            if (river.ContainsTile(tile)) {
                river.Render();
            }
        }
	}
	
	public HexChunkData TileToChunk(PlanetMapTile tile) {
		int newChunkXIndex = Mathf.FloorToInt((float)(tile.X / _chunkSize));
		int newChunkYIndex = Mathf.FloorToInt((float)(tile.Y / _chunkSize));
		return _chunkData[newChunkXIndex, newChunkYIndex];
	}
	
	public int TileToMeshIndex(PlanetMapTile tile) {
		int newChunkXIndex = Mathf.FloorToInt((float)(tile.X / _chunkSize));
		int newChunkYIndex = Mathf.FloorToInt((float)(tile.Y / _chunkSize));
		int xOffset = tile.X - (_chunkSize * newChunkXIndex);
		int yOffset = tile.Y - (_chunkSize * newChunkYIndex);
		// The chunk-local index uses local X as the major axis, matching GenerateMesh's loop; tile
		// (47, 13) gives 20 × 7 + 13 = 153, so its vertices start at 153 × 7 = 1071.
		return (_chunkSize * xOffset + yOffset);
	}
	
	public PlanetMap MapData {
		get { return _map; }	
	}
	
	public Material HexMaterial {
		get { return _hexMaterial; }
	}
	
	public Material HexWaterMaterial {
		get { return _hexWaterMaterial; }
	}

    public Material HexRiverWaterMaterial {
        get { return _hexRiverWaterMaterial; }
    }

}
