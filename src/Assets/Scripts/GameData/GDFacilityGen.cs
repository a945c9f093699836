/*
 * Shared base for facility generators. Generate seeds Unity's random generator from a seed string
 * and allocates the WorldGenData grid. Subclasses override it, call the base first, fill tiles and
 * set the camera start and start inventory, then call ApplyToCells to turn tile types into
 * entities. GetTexture renders the finished map to a 512 by 512 preview with darkened borders
 * between tile types, and SpawnObjectRandom places entities on random tiles from a list with
 * spacing and an optional check.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using WorldGen;

public abstract class GDFacilityGen : GameData
{
	protected WorldGenData _mapData;
	protected GDWorldSettings _worldSettings;
	/// <summary>
	/// Derived from the seed string in Generate; 0 until then.
	/// </summary>
	protected int _seed;
	private string _seedStr;

	//Player Start Position
	protected Vector3 _cameraStartPosition;

	//Start Items
	protected Inventory _startInventory;

	public GDFacilityGen()
	{
		_seed = 0;
	}

	public WorldGenData MapData { get { return _mapData; } }
	public int Seed { get { return _seed; } }
	public string SeedStr { get { return _seedStr; } }

	public Inventory StartInventory { get { return _startInventory; } }
	public Vector3 CameraStartPosition { get { return _cameraStartPosition; } }

	public virtual void Generate( int sizeX, int sizeY, string seedStr, GDWorldSettings worldSettings )
	{
		_seedStr = seedStr;
		// The seed comes from the string's StableHashCode and goes to Random.InitState, so every
		// later UnityEngine.Random draw in a generator follows from it, provided those draws come
		// after base.Generate.
		_seed = seedStr.StableHashCode();
		UnityEngine.Random.InitState( _seed );

		_worldSettings = worldSettings;

		// A fresh grid on each call; subclasses rely on _mapData existing once base.Generate
		// returns.
		_mapData = new WorldGenData( sizeX, sizeY );
	}

	public virtual void OnLoadedGamePostBuild()
	{
	}

	/// <summary>
	/// Calculates the 512x512 tile map texture for the facility
	/// </summary>
	public Texture2D GetTexture()
	{
		int textureSize = 512;

		//Create new texture
		Texture2D newTex = new Texture2D( textureSize, textureSize );
		Color[] newColors = new Color[textureSize * textureSize];

		//Generate Colors
		for ( int x = 0; x < textureSize; ++x )
		{
			for ( int y = 0; y < textureSize; ++y )
			{
				//Cell Index
				int cellIndex_X = Mathf.FloorToInt( (float)x / (float)textureSize * @_mapData.Size.x );
				int cellIndex_Y = Mathf.FloorToInt( (float)y / (float)textureSize * @_mapData.Size.y );

				// Row-major with y as the row, matching the order SetPixels takes.
				int colorIndex = x + y * textureSize;
				Color cellColor = _mapData[cellIndex_X, cellIndex_Y].TileMapColor();

				//Darken edge pixels
				if ( MatchingNeighborCount( _mapData[cellIndex_X, cellIndex_Y], x, y, textureSize ) < 4 )
				{
					cellColor = cellColor.Multiply( 0.5f );
				}

				//Set Color
				newColors[colorIndex] = cellColor;
			}
		}

		//Apply Colors
		newTex.SetPixels( newColors );
		// Point filtering keeps cell edges hard instead of blending them when the texture is
		// scaled.
		newTex.filterMode = FilterMode.Point;
		newTex.mipMapBias = 0f;
		newTex.anisoLevel = 1;
		newTex.Apply();

		//Return Texture
		return newTex;
	}

	private int MatchingNeighborCount( WorldGenTile cTile, int x, int y, int texSize )
	{
		int count = 0;

		int nextUp_cellX = Mathf.FloorToInt( (float)x / (float)texSize * @_mapData.Size.x );
		// Each neighbour is the tile under the adjacent pixel, not the adjacent tile. At the
		// texture edge the index can leave the map; for example, x = 0 gives floor(-1 / 512 *
		// Size) = -1. A null result counts as a match.
		int nextUp_cellY = Mathf.FloorToInt( (float)( y + 1 ) / (float)texSize * @_mapData.Size.y );
		WorldGenTile nextUp = _mapData[nextUp_cellX, nextUp_cellY];
		if ( nextUp == null || cTile.Type == nextUp.Type )
		{
			count++;
		}

		int nextRight_cellX = Mathf.FloorToInt( (float)( x + 1 ) / (float)texSize * @_mapData.Size.x );
		int nextRight_cellY = Mathf.FloorToInt( (float)( y ) / (float)texSize * @_mapData.Size.y );
		WorldGenTile nextRight = _mapData[nextRight_cellX, nextRight_cellY];
		if ( nextRight == null || cTile.Type == nextRight.Type )
		{
			count++;
		}

		int nextDown_cellX = Mathf.FloorToInt( (float)x / (float)texSize * @_mapData.Size.x );
		int nextDown_cellY = Mathf.FloorToInt( (float)( y - 1 ) / (float)texSize * @_mapData.Size.y );
		WorldGenTile nextDown = _mapData[nextDown_cellX, nextDown_cellY];
		if ( nextDown == null || cTile.Type == nextDown.Type )
		{
			count++;
		}

		int nextLeft_cellX = Mathf.FloorToInt( (float)( x - 1 ) / (float)texSize * @_mapData.Size.x );
		int nextLeft_cellY = Mathf.FloorToInt( (float)( y ) / (float)texSize * @_mapData.Size.y );
		WorldGenTile nextLeft = _mapData[nextLeft_cellX, nextLeft_cellY];
		if ( nextLeft == null || cTile.Type == nextLeft.Type )
		{
			count++;
		}

		return count;
	}

	/// <summary>
	/// Place an object (stored as id) randomly.
	/// </summary>
	protected void SpawnObjectRandom( string objectId, int count, int minProximity, List<WorldGenTile> tileCanSpawnIn, System.Func<WorldGenTile, bool> placementValidator = null )
	{
		// Zero returns at once; with count above zero the list must be non-empty, since an index
		// is drawn from it.
		if ( count == 0 ) return;

		int numSpawnned = 0;
		// Caps total draws at 10000, so fewer than count objects are placed when the list is too
		// small, already occupied, or too crowded for minProximity.
		int safetyCounter = 10000;

		List<WorldGenTile> spawnnedLocations = new List<WorldGenTile>();
		while ( numSpawnned < count && safetyCounter > 0 )
		{
			--safetyCounter;

			//Find next tile to spawn on
			int randomIndex = UnityEngine.Random.Range( 0, tileCanSpawnIn.Count );
			WorldGenTile spawnTile = tileCanSpawnIn[randomIndex];

			//Skip If There Is Already Object On Tile
			if ( spawnTile.HasEntity( objectId ) )
			{
				continue;
			}
			if ( placementValidator != null && !placementValidator( spawnTile ) )
			{
				continue;
			}

			//Minimum Proximity
			if ( minProximity > 0 )
			{
				// Distance is Euclidean between tile positions and is checked only against objects
				// placed in this call. With minProximity 3, tiles (0,0) and (2,2) are about 2.83
				// apart, so the second is rejected.
				bool farEnough = true;
				foreach ( WorldGenTile sLoc in spawnnedLocations )
				{
					//Too Close Skip
					if ( Vector2.Distance( sLoc.Position.ToVector2(), spawnTile.Position.ToVector2() ) < minProximity )
					{
						farEnough = false;
						break;
					}
				}

				if ( !farEnough )
				{
					continue;
				}
			}

			//Spawn Object
			spawnTile.AddEntity( objectId, Enums.EFacingDirection.North );
			spawnnedLocations.Add( spawnTile );
			numSpawnned++;
		}
	}

	//Shared Functions
	protected virtual void ApplyToCells()
	{
		for ( int x = 0; x < _mapData.Size.x; ++x )
		{
			for ( int y = 0; y < _mapData.Size.y; ++y )
			{
				WorldGenTile curTile = _mapData[x, y];

				// Each type gets a floor entity, plus a second entity for solid ground, ore,
				// stone, walls or a room floor. Ores, stone, water and thermal vents use their own
				// floor and every other listed type uses floor_dirt, while types without a case
				// get nothing.
				switch ( _mapData[x, y].Type )
				{

					case WorldGenTile.TileType.Dirt:
					{
						curTile.AddEntity( "floor_dirt", Enums.EFacingDirection.North );
					}
					break;

					case WorldGenTile.TileType.DirtSolid:
					{
						curTile.AddEntity( "floor_dirt", Enums.EFacingDirection.North );
						curTile.AddEntity( "cs_dirt", Enums.EFacingDirection.North );
					}
					break;

					case WorldGenTile.TileType.Sand:
					{
						curTile.AddEntity( "floor_dirt", Enums.EFacingDirection.North );
						curTile.AddEntity( "cs_sand", Enums.EFacingDirection.North );
					}
					break;

					case WorldGenTile.TileType.ThermalVent:
					{
						curTile.AddEntity( "floor_thermalvent", Enums.EFacingDirection.North );
					}
					break;

					case WorldGenTile.TileType.Stone:
					{
						curTile.AddEntity( "floor_stone", Enums.EFacingDirection.North );
						curTile.AddEntity( "cs_stone", Enums.EFacingDirection.North );
					}
					break;

					case WorldGenTile.TileType.IronOre:
					{
						curTile.AddEntity( "floor_ironore", Enums.EFacingDirection.North );
						curTile.AddEntity( "cs_ironore", Enums.EFacingDirection.North );
					}
					break;

					case WorldGenTile.TileType.Coal:
					{
						curTile.AddEntity( "floor_coal", Enums.EFacingDirection.North );
						curTile.AddEntity( "cs_coalore", Enums.EFacingDirection.North );
					}
					break;

					case WorldGenTile.TileType.CopperOre:
					{
						curTile.AddEntity( "floor_copperore", Enums.EFacingDirection.North );
						curTile.AddEntity( "cs_copperore", Enums.EFacingDirection.North );
					}
					break;

					case WorldGenTile.TileType.Water:
					{
						curTile.AddEntity( "floor_water", Enums.EFacingDirection.North );
					}
					break;

					case WorldGenTile.TileType.MetalWall:
					{
						curTile.AddEntity( "floor_dirt", Enums.EFacingDirection.North );
						curTile.AddEntity( "wall_metal", Enums.EFacingDirection.North );

					}
					break;

					case WorldGenTile.TileType.MetalWallDamaged:
					{
						curTile.AddEntity( "floor_dirt", Enums.EFacingDirection.North );
						curTile.AddEntity( "wall_debris", Enums.EFacingDirection.North );

					}
					break;

					case WorldGenTile.TileType.HallFloor:
					{
						curTile.AddEntity( "floor_dirt", Enums.EFacingDirection.North );
						curTile.AddEntity( "rm_floor_hallway", Enums.EFacingDirection.North );
					}
					break;

					case WorldGenTile.TileType.EngineerFloor:
					{
						curTile.AddEntity( "floor_dirt", Enums.EFacingDirection.North );
						curTile.AddEntity( "rm_floor_engineering", Enums.EFacingDirection.North );
					}
					break;

					case WorldGenTile.TileType.UtilitiesFloor:
					{
						curTile.AddEntity( "floor_dirt", Enums.EFacingDirection.North );
						curTile.AddEntity( "rm_floor_utility", Enums.EFacingDirection.North );
					}
					break;

					case WorldGenTile.TileType.RecreationFloor:
					{
						curTile.AddEntity( "floor_dirt", Enums.EFacingDirection.North );
						curTile.AddEntity( "rm_floor_recreation", Enums.EFacingDirection.North );
					}
					break;

					case WorldGenTile.TileType.BedroomFloor:
					{
						curTile.AddEntity( "floor_dirt", Enums.EFacingDirection.North );
						curTile.AddEntity( "rm_floor_bedroom", Enums.EFacingDirection.North );
					}
					break;

					case WorldGenTile.TileType.ScienceFloor:
					{
						curTile.AddEntity( "floor_dirt", Enums.EFacingDirection.North );
						curTile.AddEntity( "rm_floor_science", Enums.EFacingDirection.North );
					}
					break;

					case WorldGenTile.TileType.KitchenFloor:
					{
						curTile.AddEntity( "floor_dirt", Enums.EFacingDirection.North );
						curTile.AddEntity( "rm_floor_kitchen", Enums.EFacingDirection.North );
					}
					break;
				}
			}
		}
	}
}
