/*
 * Builds and maintains the Unity mesh for one square chunk of hex tiles, ChunkSize tiles on a
 * side, at chunk coordinates X, Y within the owning HexChunkRender's map. GenerateMesh lays out
 * seven vertices per tile, a centre and six corners, and splits the fan triangles into a land
 * submesh and a water submesh. BuildMesh then pushes these to a GameObject, and BuildEntities
 * spawns each tile's detail entities. Vertex colour RGB carries the current map-mode tint, which
 * UpdateForMapMode rewrites, while alpha carries exploration: SetExploredTile sets it at once, and
 * UpdateExploredTile queues it into _exploreIndices for the fade routine. GenerateMesh must run
 * before the colour methods, since they index into the arrays it sizes, and Reset tears down the
 * GameObject and entities but keeps the Mesh for the next build.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MF.Core;

public class HexChunkData {
		
	#region Class Variables	

	/// <summary>
	/// Created on the first BuildMesh and destroyed and nulled by Reset, so the next GenerateMesh
	/// makes a fresh one.
	/// </summary>
	public GameObject chunkGO;
	
	/// <summary>
	/// Made once in the constructor and reused; BuildMesh clears and refills it rather than
	/// replacing it.
	/// </summary>
	private Mesh _chunkMesh;
    /// <summary>
    /// Detail entities spawned per tile by BuildEntities, shown when their tile becomes explored
    /// and destroyed by Reset.
    /// </summary>
    private Dictionary<PlanetMapTile, List<PlanetEntity>> _planetEntities;
    
    /// <summary>
    /// Colour-array indices whose alpha is still fading toward 1; entries are unique and each is
    /// dropped once it reaches 1.
    /// </summary>
    private List<int> _exploreIndices;
    /// <summary>
    /// Holds the coroutine that steps the alpha fade over _exploreIndices.
    /// </summary>
    private YieldRoutine _updateExploredTilesRoutine;
	/// <summary>
	/// Supplies chunk size, map data, materials and the tile-to-mesh-index mapping this chunk
	/// relies on.
	/// </summary>
	private HexChunkRender _chunkRenderer;
	
	#endregion Class Variables
	
	#region Constructor
	
	/// <summary>
	/// x and y are chunk coordinates, not tile coordinates; tile (X*ChunkSize + i, Y*ChunkSize + j)
	/// belongs to this chunk.
	/// </summary>
	public HexChunkData(int x, int y, HexChunkRender renderer) {
		X = x;
		Y = y;
		
		_chunkMesh = new Mesh();
		_chunkMesh.name = string.Format("MESHCHUNK {0}-{1}", X, Y);
		
		_chunkRenderer = renderer;
        _planetEntities = new  Dictionary<PlanetMapTile, List<PlanetEntity>>();
        _exploreIndices = new List<int>();
        _updateExploredTilesRoutine = new YieldRoutine(UpdateExploredTilesRoutine(), false);
		
	}
	
	#endregion Constructor
	
	#region Properties

	public int X {
		get; private set;
	}
	
	public int Y {
		get; private set;
	}
	
	/// <summary>
	/// Example: with ChunkSize 20, chunk (1, 2) and local (3, 4) give map tile (23, 44).
	/// </summary>
	private PlanetMapTile TileFromChunkCoords(int localChunkX, int localChunkY) {
		return _chunkRenderer.MapData.GetTile(
			X * _chunkRenderer.ChunkSize + localChunkX
			,Y * _chunkRenderer.ChunkSize + localChunkY
		);
	}
	
	public Mesh ChunkMesh {
		get {
			return _chunkMesh;
		}
	}
	
	#endregion Properties
	
	#region Logic Methods
	
	/// <summary>
	/// Creates a mesh for the chunk
	/// </summary>
	public void GenerateMesh() {
		
		// Get Total Vertices for all Chunks ( 7 vertices per index ) and colliders to store
		int chunkVertCount = _chunkRenderer.ChunkSize * _chunkRenderer.ChunkSize;
		// Vertex 0 of each block is the centre and 1 to 6 are the corners, so a 20-tile chunk
		// needs 400 tiles × 7 = 2800 vertices.
		int vertCount = chunkVertCount * 7;

		Vector3[] vertices = new Vector3[vertCount];
		Vector2[] uvs = new Vector2[vertCount];
		Vector2[] uv2s = new Vector2[vertCount];
		Color[] colors = new Color[vertCount];

		List<int> landTriangles = new List<int>();
		List<int> waterTriangles = new List<int>();

		// Cycle Throug all the coordinates of the chunk
		int mapIndex = 0;
		// Y is the inner loop, so mapIndex = chunkX * ChunkSize + chunkY, the same ordering
		// HexChunkRender.TileToMeshIndex computes; the two must change together.
		for(int chunkXIDX = 0; chunkXIDX < _chunkRenderer.ChunkSize; chunkXIDX++) {
			for(int chunkYIDX = 0; chunkYIDX < _chunkRenderer.ChunkSize; chunkYIDX++) {
				
				PlanetMapTile tile = TileFromChunkCoords(chunkXIDX, chunkYIDX);
				// Initial RGB is white scaled by temperature; alpha starts at 0 and only
				// UpdateTileAlphaColor raises it.
				Color data = Color.white * tile.Temperature;
				data.a = 0f;

				// Subtracts the chunk origin (X*ChunkSize*1.5, Y*ChunkSize*1.7320508) so vertices
				// are chunk-local; BuildMesh places the GameObject at that same origin, restoring
				// world positions.
				Vector3 vertexPos = new Vector3(tile.WorldCoords.x - (X * (_chunkRenderer.ChunkSize  * 1.5f)) , 0f,
					         tile.WorldCoords.y - (Y * (_chunkRenderer.ChunkSize * 1.7320508f) ));
				
				Vector3 neighborHeight = new Vector3(0f, 1f, 0f);
				
				int vIDX = mapIndex * 7;
				float avgHeight = 0f;
				float heightModifier = 1;
				// Each corner is raised by the average mountain height of this tile and the two
				// neighbours sharing that corner: corner 1 lies between NorthWest and North,
				// corner 2 between North and NorthEast, and so on round to corner 6 between
				// SouthWest and NorthWest.
				vertices[vIDX + 1] = vertexPos + HexMetrics.corners[0] +
						neighborHeight * HeightAverageFor(tile, tile.NorthWest, tile.North) ;
				avgHeight += vertices[vIDX + 1].y * heightModifier;
				
				vertices[vIDX + 2] = vertexPos + HexMetrics.corners[1] +
						neighborHeight * HeightAverageFor(tile, tile.North, tile.NorthEast);
				avgHeight += vertices[vIDX + 2].y * heightModifier;		
				
				vertices[vIDX + 3] = vertexPos + HexMetrics.corners[2] +
						neighborHeight * HeightAverageFor(tile, tile.NorthEast, tile.SouthEast);
				avgHeight += vertices[vIDX + 3].y * heightModifier;
				
				vertices[vIDX + 4] = vertexPos + HexMetrics.corners[3] +
						neighborHeight * HeightAverageFor(tile, tile.SouthEast, tile.South);
				avgHeight += vertices[vIDX + 4].y * heightModifier;
				
				vertices[vIDX + 5] = vertexPos + HexMetrics.corners[4] +
						neighborHeight * HeightAverageFor(tile, tile.South, tile.SouthWest);
				avgHeight += vertices[vIDX + 5].y * heightModifier;
				
				vertices[vIDX + 6] = vertexPos + HexMetrics.corners[5] +
						neighborHeight * HeightAverageFor(tile, tile.SouthWest, tile.NorthWest);
				avgHeight += vertices[vIDX + 6].y * heightModifier;
				
				// avgHeight holds the sum of the six corner heights, not yet divided; a mountain
				// whose corners sum below 0.5, such as one with no mountain neighbours, gets its
				// centre set to 0.5 instead of the near-flat mean.
				if (tile.IsMountain && avgHeight < 0.5f) {
					vertices[vIDX] = vertexPos + neighborHeight * 0.5f;
				} else {
					// Otherwise the centre sits at the mean of the six corner heights.
					vertices[vIDX] = vertexPos + neighborHeight * (avgHeight / 6);
				}

				// Set UV to match index in texture.
				float tID = tile.Biome == null ? 0 : tile.Biome.TextureID;
				Vector2 uvStart = Vector2.zero;
				// The texture atlas is 16 × 16 cells of 0.0625 each; TextureID 18 gives column 2,
				// row 1 from the top, so uvStart is (0.125, 0.875). ID 0, or a missing biome, is
				// special-cased to the cell at (0, 0).
				uvStart.x = tID == 0 ? 0 : (tID % 16) * 0.0625f;
				uvStart.y = tID == 0 ? 0 : (1 - Mathf.Floor(tID / 16)* 0.0625f) - 0.0625f;
				// The centre UV is the middle of the atlas cell, and the corners are
				// HexMetrics.TexCoords scaled into that cell.
				uvs[vIDX] = uvStart + (new Vector2(0.5f,0.5f) * 0.0625f);
				uvs[vIDX + 1] = uvStart + HexMetrics.TexCoords[0] * 0.0625f;
				uvs[vIDX + 2] = uvStart + HexMetrics.TexCoords[1] * 0.0625f;
				uvs[vIDX + 3] = uvStart + HexMetrics.TexCoords[2] * 0.0625f;
				uvs[vIDX + 4] = uvStart + HexMetrics.TexCoords[3] * 0.0625f;
				uvs[vIDX + 5] = uvStart + HexMetrics.TexCoords[4] * 0.0625f;
				uvs[vIDX + 6] = uvStart + HexMetrics.TexCoords[5] * 0.0625f;
				
				// uv2 keeps the unscaled per-hex coordinates, independent of which atlas cell is
				// used.
				uv2s[vIDX] = new Vector2(0.5f,0.5f);
				uv2s[vIDX + 1] = HexMetrics.TexCoords[0];
				uv2s[vIDX + 2] = HexMetrics.TexCoords[1];
				uv2s[vIDX + 3] = HexMetrics.TexCoords[2];
				uv2s[vIDX + 4] = HexMetrics.TexCoords[3];
				uv2s[vIDX + 5] = HexMetrics.TexCoords[4];
				uv2s[vIDX + 6] = HexMetrics.TexCoords[5];
				
				colors[vIDX + 0] = data;
				colors[vIDX + 1] = data;
				colors[vIDX + 2] = data;
				colors[vIDX + 3] = data;
				colors[vIDX + 4] = data;
				colors[vIDX + 5] = data;
				colors[vIDX + 6] = data;
				
                // Raises alpha for an explored tile, or for the corners an unexplored tile shares
                // with explored neighbours.
                UpdateTileAlphaColor(tile, vIDX, colors);

                // Water tiles go to submesh 1 and land tiles to submesh 0, matching the material
                // order set in BuildMesh.
                List<int> applicableTris = tile.IsWater ? waterTriangles : landTriangles;

                // Six triangles fan around the centre, each pairing a corner with the next, and
                // the last wraps from corner 6 back to corner 1.
                applicableTris.Add(vIDX + 1);
				applicableTris.Add(vIDX + 2);
				applicableTris.Add(vIDX);
				
				applicableTris.Add(vIDX + 2);
				applicableTris.Add(vIDX + 3);
				applicableTris.Add(vIDX);
				
				applicableTris.Add(vIDX + 3);
				applicableTris.Add(vIDX + 4);
				applicableTris.Add(vIDX);
				
				applicableTris.Add(vIDX + 4);
				applicableTris.Add(vIDX + 5);
				applicableTris.Add(vIDX);
				
				applicableTris.Add(vIDX + 5);
				applicableTris.Add(vIDX + 6);
				applicableTris.Add(vIDX);
				
				
				applicableTris.Add(vIDX + 6);
				applicableTris.Add(vIDX + 1);
				applicableTris.Add(vIDX);

				
				mapIndex++;
			}
		}
		
		// triangles is passed as null because the two submesh lists supply all the triangles.
		BuildMesh(vertices,uvs,uv2s,null, colors, landTriangles, waterTriangles);
        // Entities are spawned only after the mesh and GameObject exist.
        BuildEntities();
	}
	
	
	/// <summary>
	/// Maps a mountain tile's height above mountainLevel onto the range 0.5 to 5, and returns 0 for
	/// null or non-mountain tiles. With mountainLevel 0.817 and height 0.9: (0.9 − 0.817) / 0.183 ≈
	/// 0.454, giving about 2.54. Mathf.Lerp clamps, so a mountain never returns below 0.5, which
	/// lets 0 mean "not a mountain" in HeightAverageFor.
	/// </summary>
	private float TileMountainHeight(PlanetMapTile tile) {
		if (!IsMountainTile(tile)) {
			return 0f;
		}
		
		float heightCheck = _chunkRenderer.MapData.Settings.mountainLevel;
        float adjustedHeight = (tile.Height - heightCheck) / (1 - heightCheck);
		float lowerLimit = 0.5f;
		float upperLimit = 5;
		return Mathf.Lerp(lowerLimit,upperLimit,adjustedHeight);
	}
	
	
	/// <summary>
	/// Returns 0 unless all three tiles are mountains, so a corner rises only where three mountains
	/// meet; otherwise it returns the mean of their three heights.
	/// </summary>
	private float HeightAverageFor(PlanetMapTile mainTile, PlanetMapTile firstTile, PlanetMapTile secondTile) {
		if (!IsMountainTile(mainTile)) {
			return 0f;
		}
		
		float mainTileAvg = TileMountainHeight(mainTile);
		float firstTileAvg = TileMountainHeight(firstTile);
		float secondTileAvg = TileMountainHeight(secondTile);
		if (firstTileAvg == 0f || secondTileAvg == 0f) {
			return 0f;
		}

		return (mainTileAvg + firstTileAvg + secondTileAvg) / 3f;
	}

	private bool IsMountainTile(PlanetMapTile tile) {
		return tile != null && tile.IsMountain;
	}
	
	// Only resize the Colors
	public void UpdateForMapMode() {
		if (_chunkMesh == null) {
            return;
		}
		
		int mapIndex = 0;
        // Reads the colour and UV arrays, edits them and assigns them back at the end; it expects
        // GenerateMesh to have filled them, since it indexes seven entries per tile.
        Color[] colors = _chunkMesh.colors;
        Vector2[] uvs = _chunkMesh.uv;
		float textureModif = 0.0625f;
		for(int chunkXIDX = 0; chunkXIDX < _chunkRenderer.ChunkSize; chunkXIDX++) {
			for(int chunkYIDX = 0; chunkYIDX < _chunkRenderer.ChunkSize; chunkYIDX++) {
				
				PlanetMapTile tile = TileFromChunkCoords(chunkXIDX, chunkYIDX);
				// Red remains only when no branch below picks a colour.
				Color data = Color.red;
				// Biome mode always uses BiomeMapColor, ahead of any scan check.
				if (_chunkRenderer.MapData.MapMode == EMapMode.Biome) {
					data = BiomeMapColor(tile);
				}
                else if (tile.Biome != null && tile.Biome.AvailableToScan()) {
                    data = GColors.PMDisplayInvalidTile;
                    switch (_chunkRenderer.MapData.MapMode) {
                        
                        case EMapMode.ScanCoverage:
                            if (GM.PlanetMap.ResourceScanController.IsScannedFor(Enums.ESurfaceResDepth.SubSurface, tile)) {
                                data = Color.green;
                            }
                            else {
                                data = GColors.PMDisplayInvalidTile;
                            }
                            
                            break;
                    }
                }
                else {
                    // Reached when the tile has no biome, or its biome is no longer available to
                    // scan.
                    switch (_chunkRenderer.MapData.MapMode) {
                        case (EMapMode.Height):
                            data = HeightMapColor(tile);
                            break;
                        case (EMapMode.Heat):
                            data = Color.Lerp(Color.blue, Color.red, tile.Temperature);
                            break;
                        case (EMapMode.Moisture):
                            data = Color.Lerp(Color.red, Color.green, tile.Moisture);
                            break;
                        case (EMapMode.DiscoveredBiomes):
                            // blank tiles that haven't been detected yet
                            if (tile.Biome != null && !tile.Biome.AvailableToScan()) {
                                data = Color.green;
                            }
                            else {
                                data = GColors.PMDisplayInvalidTile;
                            }
                            
                            break;
                        case (EMapMode.ScanCoverage):
                            if (GM.PlanetMap.ResourceScanController.ActiveScanTile == tile) {
                                data = Color.blue;
                            }
                            else if (GM.PlanetMap.ResourceScanController.IsScannedFor(Enums.ESurfaceResDepth.SubSurface, tile)) {
                                data = Color.green;
                            }
                            else {
                                data = Color.gray;
                            }
                            
                            break;
                        case EMapMode.Resources:
                            
                            if (tile.Biome != null && tile.Biome.AvailableToScan()) {
                                data = GColors.PMDisplayInvalidTile;
                            }
                            else {
                                float percent = tile.ResourcePercent(GameManager.Instance.WorldMgr.GetPlanetMap().SelectedFilterResourceItem);
                                if (percent > 0) {
                                    // t is percent plus 0.05, rounded to one decimal, so colours
                                    // come in steps of 0.1; for example, 0.33 becomes 0.4.
                                    data = Color.Lerp(GColors.PMResourceMin, GColors.PMResourceMax, (float)Math.Round((double)(percent + 0.05f), 1) );
                                }
                                else {
                                    data = Color.white;
                                }
                                
                            }
                            
                            break;
                        case EMapMode.Debug_LandMasses:
                            data = Color.white;
                            // The first land mass containing the tile sets its colour; tiles in
                            // none stay white.
                            foreach (PlanetLandMass lm in GM.PlanetMap.LandMasses) {
                                if (lm.Tiles.Contains(tile)) {
                                    data = lm.Color;
                                    break;
                                }
                                    
                            }
                            break;
                        case EMapMode.Debug_FacilityMod:
                            data = Color.white * tile.FacilityDistanceModifier;
                            break;
                        
                    }
                }
				
				
				int vIDX = mapIndex * 7;
				// SetColorRGB replaces only RGB, so the exploration alpha survives a change of map
				// mode.
				colors[vIDX + 0] = SetColorRGB(colors[vIDX + 0], data);
				colors[vIDX + 1] = SetColorRGB(colors[vIDX + 1], data);
				colors[vIDX + 2] = SetColorRGB(colors[vIDX + 2], data);
				colors[vIDX + 3] = SetColorRGB(colors[vIDX + 3], data);
				colors[vIDX + 4] = SetColorRGB(colors[vIDX + 4], data);
				colors[vIDX + 5] = SetColorRGB(colors[vIDX + 5], data);
				colors[vIDX + 6] = SetColorRGB(colors[vIDX + 6], data);
				
                // This call only ever sets alphas to 1 and never lowers them.
                UpdateTileAlphaColor(tile, vIDX, colors);

                // update texture display. Stored in UV
                Vector2 uvStart = Vector2.zero;
                float tID = tile.Biome == null ? 0 : tile.Biome.TextureID;
                // Outside Biome mode uvStart stays zero, so every tile samples the atlas cell at
                // (0, 0).
                if (_chunkRenderer.MapData.MapMode == EMapMode.Biome) {
                    uvStart.x = tID == 0 ? 0 : (tID % 16) * textureModif;
                    uvStart.y = tID == 0 ? 0 : (1 - Mathf.Floor(tID / 16) * textureModif) - textureModif;
                }
                
				uvs[vIDX] = uvStart + (new Vector2(0.5f,0.5f) * textureModif);
				uvs[vIDX + 1] = uvStart + HexMetrics.TexCoords[0] * textureModif;
				uvs[vIDX + 2] = uvStart + HexMetrics.TexCoords[1] * textureModif;
				uvs[vIDX + 3] = uvStart + HexMetrics.TexCoords[2] * textureModif;
				uvs[vIDX + 4] = uvStart + HexMetrics.TexCoords[3] * textureModif;
				uvs[vIDX + 5] = uvStart + HexMetrics.TexCoords[4] * textureModif;
				uvs[vIDX + 6] = uvStart + HexMetrics.TexCoords[5]  * textureModif;
				
				mapIndex++;
			}
		}
		
		_chunkMesh.colors = colors;
        _chunkMesh.uv = uvs;
	}

    /// <summary>
    /// An explored tile gets full alpha on all seven vertices; an unexplored one gets full alpha
    /// only on the two corners it shares with each explored neighbour, and its centre is left
    /// unchanged.
    /// </summary>
    private void UpdateTileAlphaColor(PlanetMapTile tile, int vi, Color[] colors) {
        // Set Alphas
        if (tile.Explored) {
            colors[vi + 0].a = 1f;
            colors[vi + 1].a = 1f;
            colors[vi + 2].a = 1f;
            colors[vi + 3].a = 1f;
            colors[vi + 4].a = 1f;
            colors[vi + 5].a = 1f;
            colors[vi + 6].a = 1f;
        }
        else {
            if (tile.North != null && tile.North.Explored) {
                colors[vi + 1].a = 1f;
                colors[vi + 2].a = 1f;
            }
            if (tile.NorthEast != null && tile.NorthEast.Explored) {
                colors[vi + 2].a = 1f;
                colors[vi + 3].a = 1f;
            }
            if (tile.SouthEast != null && tile.SouthEast.Explored) {
                colors[vi + 3].a = 1f;
                colors[vi + 4].a = 1f;
            }
            if (tile.South != null && tile.South.Explored) {
                colors[vi + 4].a = 1f;
                colors[vi + 5].a = 1f;
            }
            if (tile.SouthWest != null && tile.SouthWest.Explored) {
                colors[vi + 5].a = 1f;
                colors[vi + 6].a = 1f;
            }
            if (tile.NorthWest != null && tile.NorthWest.Explored) {
                colors[vi + 1].a = 1f;
                colors[vi + 6].a = 1f;
            }
        }
    }

	/// <summary>
	/// Returns a copy of targetColor carrying newColor's RGB and targetColor's own alpha.
	/// </summary>
	private Color SetColorRGB(Color targetColor, Color newColor) {
		targetColor.r = newColor.r;
		targetColor.g = newColor.g;
		targetColor.b = newColor.b;
		return targetColor;
	}

	// explore setting with no animation
    public void SetExploredTile(PlanetMapTile tile) {
        // Acts only once the tile is flagged explored; it sets this tile's seven vertices at once
        // and leaves the shared corners of neighbours alone.
        if (!tile.Explored) {
            return;
        }

        if (_planetEntities.ContainsKey(tile)) {
            foreach (PlanetEntity entity in _planetEntities[tile]) {
                entity.Show();
            }
        }

        Color[] colors = _chunkMesh.colors;
        // TileToMeshIndex returns a chunk-local index, so the tile must belong to this chunk.
        int vIDX = _chunkRenderer.TileToMeshIndex(tile) * 7;
        colors[vIDX + 0].a = 1f;
        colors[vIDX + 1].a = 1f;
        colors[vIDX + 2].a = 1f;
        colors[vIDX + 3].a = 1f;
        colors[vIDX + 4].a = 1f;
        colors[vIDX + 5].a = 1f;
        colors[vIDX + 6].a = 1f;
        // The edited array must be assigned back for the change to reach the mesh.
        _chunkMesh.colors = colors;
    }
    // set explored tiles only for tile neighbors
    // Animate the change
	public void UpdateExploredTile(PlanetMapTile tile) {
		// Queues vertices for the fade instead of writing alpha directly, using the same corner
		// pattern as UpdateTileAlphaColor.
		int vIDX = _chunkRenderer.TileToMeshIndex(tile) * 7;
		if (tile.Explored) {
            AddExploredIndex(vIDX );
            AddExploredIndex(vIDX + 1);
            AddExploredIndex(vIDX + 2);
            AddExploredIndex(vIDX + 3);
            AddExploredIndex(vIDX + 4);
            AddExploredIndex(vIDX + 5);
            AddExploredIndex(vIDX + 6);
            

            if (_planetEntities.ContainsKey(tile)) {
                foreach (PlanetEntity entity in _planetEntities[tile]) {
                    entity.Show();
                }
            }
        }
        else {
            if (tile.North != null && tile.North.Explored) {
                AddExploredIndex(vIDX + 1);
                AddExploredIndex(vIDX + 2);

            }
            if (tile.NorthEast != null && tile.NorthEast.Explored) {
                AddExploredIndex(vIDX + 2);
                AddExploredIndex(vIDX + 3);
            }
            if (tile.SouthEast != null && tile.SouthEast.Explored) {
                AddExploredIndex(vIDX + 3);
                AddExploredIndex(vIDX + 4);
            }
            if (tile.South != null && tile.South.Explored) {
                AddExploredIndex(vIDX + 4);
                AddExploredIndex(vIDX + 5);
            }
            if (tile.SouthWest != null && tile.SouthWest.Explored) {
                AddExploredIndex(vIDX + 5);
                AddExploredIndex(vIDX + 6);
            }
            if (tile.NorthWest != null && tile.NorthWest.Explored) {
                AddExploredIndex(vIDX + 1);
                AddExploredIndex(vIDX + 6);
            }
        }
	}

    /// <summary>
    /// Skipping duplicates stops a corner queued by two neighbours from fading twice as fast.
    /// </summary>
    private void AddExploredIndex(int index) {
        if (!_exploreIndices.Contains(index)) {
            _exploreIndices.Add(index);
        }
    }

    /// <summary>
    /// Each pass adds 0.05 alpha to every queued vertex, so a vertex starting at 0 reaches 1 after
    /// 20 passes; it is then clamped and dequeued.
    /// </summary>
    private IEnumerator UpdateExploredTilesRoutine() {
        while (true) {
            if (_exploreIndices.Count > 0) {
                Color[] colors = _chunkMesh.colors;
                // Walks backwards so that RemoveAt does not shift entries still to be visited.
                for (int i = _exploreIndices.Count - 1; i >= 0; i--) {
                    int colorIndex = _exploreIndices[i];
                    colors[colorIndex].a += 0.05f;
                    if (colors[colorIndex].a >= 1f) {
                        colors[colorIndex].a = 1f;
                        _exploreIndices.RemoveAt(i);
                    }
                }
                _chunkMesh.colors = colors;
            }

            yield return null;
        }
    }
	
	/// <summary>
	/// Generate the tile color based off the height
	/// </summary>
	/// <param name="tile">the tile data to base the heightmap off</param>
	/// <returns>the tile color based off the height</returns>
	private Color HeightMapColor(PlanetMapTile tile) {
		// White is scaled by height, so height 0.5 gives mid grey.
		return Color.white * (tile.Height);
	}

	
	/// <summary>
	/// Water darkens with depth: its tint is multiplied by a factor from 0.4 at height 0 up to 1 at
	/// waterLevel, so height 0.225 with waterLevel 0.45 gives 0.7. Mountains are white, and other
	/// land uses its biome colour or, with no biome, the builder's table indexed by moisture type
	/// and then heat type.
	/// </summary>
	private Color BiomeMapColor(PlanetMapTile tile) {
		if (tile.IsWater) {
			float heightPercent = tile.Height / _chunkRenderer.MapData.Settings.waterLevel;
			if (tile.Biome  != null) {
				return tile.Biome.TileColor * Mathf.Lerp(0.4f,1f, heightPercent);
			}
			else {
				return GenUtil.HexStrToColor("#3d7eb5", 1f) * Mathf.Lerp(0.4f, 1f, heightPercent);
			} 
		}
		else if (tile.IsMountain) {
			return GenUtil.HexStrToColor("#FFFFFF", 1f);
		}
		else {
			if (tile.Biome != null) {
				return tile.Biome.TileColor;
			}
			return _chunkRenderer.MapData.Builder.BiomeSectorColorsTable[(int)tile.MoistureType, (int)tile.HeatType];
		}
	}
	
	/// <summary>
	/// Builds the final mesh based on vertices, uvs, colors, and triangles
	/// </summary>
	/// <param name="vertices">the list of vertices to create the mesh</param>
	/// <param name="uvs">the list of uvs to store in the mesh</param>
	/// <param name="colors">the list of colors to store in the mesh</param>
	/// <param name="triangles">the list of triangles that contain the correct ordering of the vertice indexes</param>
	private void BuildMesh(Vector3[] vertices, Vector2[] uvs, Vector2[] uv2s, int[] triangles, Color[] colors, List<int> landTriangles, List<int> waterTriangles) {
		// Clear the owned mesh and make new
		_chunkMesh.Clear();
		_chunkMesh.vertices = vertices;
		_chunkMesh.uv = uvs;
		_chunkMesh.uv2 = uv2s;
		_chunkMesh.colors = colors;
        // subMeshCount must be 2 before SetTriangles can target submesh 1.
        _chunkMesh.subMeshCount = 2;
        _chunkMesh.SetTriangles(landTriangles.ToArray(), 0);
        _chunkMesh.SetTriangles(waterTriangles.ToArray(), 1);
		// Normals and tangents are recomputed after the triangles are set, because they depend on
		// them.
		_chunkMesh.RecalculateNormals();
        _chunkMesh.RecalculateTangents();
		
		// The GameObject and its components are created only when missing, so repeated builds
		// reuse them.
		if(chunkGO == null)	{
			chunkGO = new GameObject( string.Format( "Map Chunk {0}-{1}", X, Y ) );
			chunkGO.transform.SetParent( GM.PlanetMap.ChunksContainer.transform );
		}
		chunkGO.layer = GLookup.CAMERA_LAYER_PLANET;
		
		float preX = X * _chunkRenderer.ChunkSize;
		float preY = (Y * _chunkRenderer.ChunkSize);
		// The term preX * 0.5 − preX / 2 cancels to zero, so the chunk sits at (X·ChunkSize·1.5,
		// 0, Y·ChunkSize·1.7320508), the origin GenerateMesh subtracts from vertices; ChunkSize 20
		// and chunk (2, 1) give (60, 0, 34.64).
		chunkGO.transform.position = new Vector3(preX * 1.5f,  0f, (preY + (preX * 0.5f - preX/2))* 1.7320508f);
		
		MeshFilter meshFilter = chunkGO.GetComponent<MeshFilter>();
		if (meshFilter == null) {
			meshFilter = chunkGO.AddComponent<MeshFilter>();
		}


		MeshRenderer meshRenderer = chunkGO.GetComponent<MeshRenderer>();
		if (meshRenderer == null) {
			meshRenderer = chunkGO.AddComponent<MeshRenderer>();
		}
		
		MeshCollider collider = chunkGO.GetComponent<MeshCollider>();
		if (collider == null) {
			collider = chunkGO.AddComponent<MeshCollider>();
		}
        // Material order matches the submesh indices: land uses material 0 and water material 1.
        Material[] mats = new Material[2];
        mats[0] = _chunkRenderer.HexMaterial;
        mats[1] = _chunkRenderer.HexWaterMaterial;
        meshRenderer.sharedMaterials = mats;
		meshFilter.mesh = _chunkMesh;
		// The collider shares the render mesh.
		collider.sharedMesh = _chunkMesh;
        
	}

    /// <summary>
    /// For each tile whose biome lists detail IDs, asks GameDataDB for an instance of each ID,
    /// splatters it onto the tile and records it under that tile; IDs that do not yield an
    /// EPlanetTileDetail are skipped.
    /// </summary>
    private void BuildEntities() {
        for (int chunkXIDX = 0; chunkXIDX < _chunkRenderer.ChunkSize; chunkXIDX++) {
            for (int chunkYIDX = 0; chunkYIDX < _chunkRenderer.ChunkSize; chunkYIDX++) {
                int mapXIDX = (X * _chunkRenderer.ChunkSize) + chunkXIDX;
                int mapYIDX = (Y * _chunkRenderer.ChunkSize) + chunkYIDX;

                PlanetMapTile tile = _chunkRenderer.MapData.GetTile(mapXIDX, mapYIDX);
                // if a tile has details create an instance which visually represents it
                if (tile.Biome != null && tile.Biome.EntityDetailIDs != null && tile.Biome.EntityDetailIDs.Length > 0) {
                    foreach (string entityID in tile.Biome.EntityDetailIDs) {
                        EPlanetTileDetail gameResource = GameManager.Instance.GameDataDB.GetInstanceOf(entityID, -1, true) as EPlanetTileDetail;
                        if (gameResource != null) {
                            gameResource.SplatterDetail(tile);
                            if (!_planetEntities.ContainsKey(tile)) {
                                _planetEntities.Add(tile, new List<PlanetEntity>());
                            }
                            _planetEntities[tile].Add(gameResource);
                        }
                        
                    }
                }
            }
        }
    }
	
	/// <summary>
	/// Destroys the GameObject and every spawned entity and empties the entity map; the Mesh object
	/// itself is kept for reuse.
	/// </summary>
	public void Reset() {
		if (chunkGO != null) {
			GameObject.Destroy(chunkGO);
            chunkGO = null;
		}

        foreach (List<PlanetEntity> list in _planetEntities.Values) {
            foreach (PlanetEntity entity in list) {
                entity.Destroy();
            }

            list.Clear();
        }

        _planetEntities.Clear();
	}
	
	#endregion Logic Methods
}
