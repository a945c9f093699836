/*
 * Builds the default facility map. After the base class seeds the RNG and allocates the grid, a
 * cellular automaton splits tiles into Dirt and DirtSolid, and flood fill groups the Dirt caves so
 * the ones above a size threshold can be flooded. Further automaton runs then trim that water and
 * scatter iron, coal and copper. The fixed starting facility is stamped at a random spot, missing
 * colonists and the start inventory are set up, and ApplyToCells turns each tile type into
 * entities. Each step reads the types left by the one before, so their order decides which types
 * win.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WorldGen;

public class GDFacGenDefault : GDFacilityGen
{
	//Cave Tile Groups
	List<WorldGenTileGroup> _caveTiles;
	/// <summary>
	/// Starting size threshold for flooding a cave; Generate lowers it by 10 until some cave
	/// qualifies.
	/// </summary>
	private int _minCaveSize;

	public GDFacGenDefault()
	{
		//Init Lists
		_caveTiles = new List<WorldGenTileGroup>();

		// Minimum Spawn for Caves
		_minCaveSize = 48;
	}

	public override void Generate( int sizeX, int sizeY, string seedStr, GDWorldSettings worldSettings )
	{
		base.Generate( sizeX, sizeY, seedStr, worldSettings );

		//Create CA for Caves
		CellularAutomata ca = new CellularAutomata( _mapData, WorldGenTile.TileType.Dirt, WorldGenTile.TileType.DirtSolid );
		// The automaton's result replaces the map's tile array, and its Dirt cells are what
		// FloodFillCaves groups.
		_mapData.Tiles = ca.Run(3, 0.51f);

		//	Find Cave Groups and Sort into List
		FloodFillCaves();

		//Get Larger Caves Create Water
		bool hasCave = false;
		int caveSize = _minCaveSize;
		// Every group at or above caveSize in a pass becomes water, and passes repeat with
		// caveSize 10 lower until one does. For example, if the biggest cave has 30 tiles, passes
		// try 48, 38 and 28, and the third floods every group of 28 or more. Groups are never
		// empty, so the loop always ends once caves exist; with none it never runs.
		while ( !hasCave && _caveTiles.Count > 0 )
		{
			foreach ( WorldGenTileGroup tGroup in _caveTiles )
			{
				if ( tGroup.Tiles.Count >= caveSize )
				{
					foreach ( WorldGenTile t in tGroup.Tiles )
					{
						t.Type = WorldGenTile.TileType.Water;
					}

					hasCave = true;
				}
			}

			caveSize -= 10;
		}

		//Water Create CA (Higher Chance to Live)
		ca.SetAliveDead( WorldGenTile.TileType.Water, WorldGenTile.TileType.DirtSolid );
		WorldGenTile[,] wTiles = ca.Run(3, 0.71f);
		for ( int x = 0; x < sizeX; ++x )
		{
			for ( int y = 0; y < sizeY; ++y )
			{
				WorldGenTile newTile = wTiles[x, y];
				WorldGenTile oldTile = _mapData[x, y];
				// Only tiles that are Water now and DirtSolid in the new run revert to Dirt, so
				// this pass can shrink water but never add it.
				if ( newTile.Type == WorldGenTile.TileType.DirtSolid &&
					oldTile.Type == WorldGenTile.TileType.Water )
				{
					oldTile.Type = WorldGenTile.TileType.Dirt;
				}
			}
		}

		//Iron CA
		ca.SetAliveDead( WorldGenTile.TileType.IronOre, WorldGenTile.TileType.DirtSolid );
		WorldGenTile[,] ironTiles = ca.Run(2, 0.42f);
		for ( int x = 0; x < sizeX; ++x )
		{
			for ( int y = 0; y < sizeY; ++y )
			{
				WorldGenTile newTile = ironTiles[x, y];
				// Iron replaces only solid dirt, so it never lands on cave floor or water.
				if ( _mapData[x, y].Type == WorldGenTile.TileType.DirtSolid && newTile.Type == WorldGenTile.TileType.IronOre )
				{
					_mapData[x, y].Type = WorldGenTile.TileType.IronOre;
				}
			}
		}

		//Coal CA
		ca.SetAliveDead( WorldGenTile.TileType.Coal, WorldGenTile.TileType.DirtSolid );
		WorldGenTile[,] coalTiles = ca.Run(2, 0.41f);
		for ( int x = 0; x < sizeX; ++x )
		{
			for ( int y = 0; y < sizeY; ++y )
			{
				WorldGenTile newTile = coalTiles[x, y];
				// Unlike iron, coal and copper overwrite any tile type, and copper, run last, wins
				// where both hit.
				if ( newTile.Type == WorldGenTile.TileType.Coal )
				{
					_mapData[x, y].Type = WorldGenTile.TileType.Coal;
				}
			}
		}

		//Copper CA
		ca.SetAliveDead( WorldGenTile.TileType.CopperOre, WorldGenTile.TileType.DirtSolid );
		WorldGenTile[,] copperTiles = ca.Run(2, 0.41f);
		for ( int x = 0; x < sizeX; ++x )
		{
			for ( int y = 0; y < sizeY; ++y )
			{
				WorldGenTile newTile = copperTiles[x, y];
				if ( newTile.Type == WorldGenTile.TileType.CopperOre )
				{
					_mapData[x, y].Type = WorldGenTile.TileType.CopperOre;
				}
			}
		}


		//Center Starting Area and Set Starting Area
		SpawnStartingFacility();

		//Add Starting Conditions
		SpawnStartingConditions();

		//Apply Cell Changes
		ApplyToCells();
	}

	private void SpawnStartingFacility()
	{
		int startAreaX = 10;
		int startAreaY = 13;

		//Random left bound
		int minX = Random.Range( 17, _mapData.Size.x - 18 );
		int minY = Random.Range( 17, _mapData.Size.y - 18 );

		//Get Center Point
		WorldGenTile camTile = _mapData[minX + startAreaX / 2, minY + startAreaY / 2];
		camTile.Type = WorldGenTile.TileType.Dirt;
		_mapData[camTile.X, camTile.Y].AddEntity( "elevator", Enums.EFacingDirection.North );

		//Camera
		_cameraStartPosition = new Vector3( (float)camTile.X, 0f, (float)camTile.Y );

		//Rooms
		WorldGenTile startChute = _mapData[minX, minY];
		// The engineering room starts on the start room's last column (9), and the generator room
		// starts on the engineering room's last row (6), so these rooms share walls.
		WorldGenTile engRoom = _mapData[minX + 9, minY];
		WorldGenTile genRoom = _mapData[minX + 9, minY + 6];

		//Key Locations
		WorldGenTile bioRefiner = _mapData[engRoom.X + 3, engRoom.Y + 2];
		WorldGenTile powerGen = _mapData[genRoom.X + 3, genRoom.Y + 1];
		WorldGenTile chargePad = _mapData[genRoom.X + 4, genRoom.Y + 1];


		//Power Gen Engineering Conduit Connection
		for ( int Y = bioRefiner.Y; Y < powerGen.Y; ++Y )
		{
			_mapData[bioRefiner.X, Y].AddEntity( "power_conduit", Enums.EFacingDirection.North );
		}

		//Engineering Room
		{
			buildRoom( engRoom, 6, 7, WorldGenTile.TileType.EngineerFloor );

			//Place Key Stuffs
			bioRefiner.AddEntity( "bio_refiner", Enums.EFacingDirection.North );
		}

		//Gen Room
		{
			buildRoom( genRoom, 6, 7, WorldGenTile.TileType.UtilitiesFloor );

			//Place Key Stuffs
			powerGen.AddEntity( "power_generator", Enums.EFacingDirection.North );

			chargePad.AddEntity( "charge_pad", Enums.EFacingDirection.North );
		}

		//Start Room
		{
			// Built last, so its walls take the shared column minX+9; the two doors then reopen
			// that column at rows 3 and 9, into the engineering and generator rooms.
			buildRoom( startChute, 10, 13, WorldGenTile.TileType.HallFloor );


			//Doors
			_mapData[startChute.X + 9, startChute.Y + 3].Type = WorldGenTile.TileType.HallFloor;
			_mapData[startChute.X + 9, startChute.Y + 3].AddEntity( "door_single", Enums.EFacingDirection.East );

			_mapData[startChute.X + 9, startChute.Y + 9].Type = WorldGenTile.TileType.HallFloor;
			_mapData[startChute.X + 9, startChute.Y + 9].AddEntity( "door_single", Enums.EFacingDirection.East );
		}
	}

	private void SpawnStartingConditions()
	{
		//try to fetch custom starting conditions.
		GDWorldSettings go = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDWorldSettings>( "gnormal_start", false );

		// Without the 'gnormal_start' settings, a hard-coded fallback spawns four stasis capsules
		// and three inactive robots and adds fixed item counts to _startInventory.
		if ( go == null )
		{
			UnityEngine.Debug.LogError( this + " :: Error Generating Start Conditions. Unable To Find Start Conditions With Name: 'gnormal_start'" );

			//------------------------------
			//Missing Persons
			//------------------------------

			//Spawn Stasis Pods (1 Missing Colonist)
			SpawnMissingColonists( "stasis_capsule", 4 );

			//Spawn Inactive Robots (1 Missing Redundancy)
			SpawnMissingColonists( "inactive_robot", 3 );

			_startInventory.IncrementItem( "res_steel", 20 );
			_startInventory.IncrementItem( "meal_simple", 10 );
			_startInventory.IncrementItem( "res_coalore", 10 );
			return;
		}

		//foreach missing colonist type, spawn one.
		foreach ( var missing in go.MissingColonists )
		{
			// Each key is an entity id and each value how many of that entity to spawn.
			SpawnMissingColonists( missing.Key, missing.Value );
		}

		_startInventory = go.StartInventory.Clone();
	}

	private void SpawnMissingColonists( string entityID, int numToSpawn )
	{
		if ( numToSpawn == 0 ) return;

		//Search for vacant cells
		int numSpawnned = 0;
		int maxTries = 1000;
		// Stops after numToSpawn successes or 1000 draws, so fewer may spawn when suitable tiles
		// are scarce.
		for ( int tries = 0; numSpawnned < numToSpawn && tries < maxTries; ++tries )
		{
			//New Tile
			int randX = UnityEngine.Random.Range( 2, _mapData.Size.x - 2 ); //Max X
			int randY = UnityEngine.Random.Range( 2, _mapData.Size.y - 2 );//Max Y

			WorldGenTile t = _mapData[randX, randY];

			//Fail Conditions
			bool bCanSpawn = false;
			//No Walls
			if ( ( t.Type == WorldGenTile.TileType.Dirt ) &&
				t.CellEntities.Count == 0 &&
				!t.North.HasEntity( entityID ) &&
				!t.East.HasEntity( entityID ) &&
				!t.West.HasEntity( entityID ) &&
				!t.South.HasEntity( entityID ) )
			{ bCanSpawn = true; }

			//After 50 tries we bump this up to include solids, just to ensure we find a spot to spawn the pawns
			if ( !bCanSpawn )
			{
				if ( tries > 50 && ( t.Type == WorldGenTile.TileType.DirtSolid ) &&
					t.CellEntities.Count == 0 &&
					!t.North.HasEntity( entityID ) &&
					!t.East.HasEntity( entityID ) &&
					!t.West.HasEntity( entityID ) &&
					!t.South.HasEntity( entityID ) )
				{ bCanSpawn = true; }
			}

			//Spawn Pawn
			if ( bCanSpawn )
			{
				//Spawn Stasis on Tile
				t.AddEntity( entityID, Enums.EFacingDirection.North );

				//Track
				numSpawnned++;
			}
		}
	}


	//---------------------
	//Helpers
	//---------------------
	private void buildRoom( WorldGenTile topLeftTile, int width, int height, WorldGenTile.TileType floorType )
	{
		// Border tiles roll for walls: below 0.77 a wall, below 0.9 a damaged wall, otherwise the
		// old type stays. Interior tiles always take floorType, and coordinates where the map
		// returns null are skipped.
		for ( int x = topLeftTile.X; x < topLeftTile.X + width; ++x )
		{
			for ( int y = topLeftTile.Y; y < topLeftTile.Y + height; ++y )
			{
				//Inside Map
				if ( _mapData[x, y] != null )
				{
					//Walls
					if ( x == topLeftTile.X ||
					x == topLeftTile.X + ( width - 1 ) ||
					y == topLeftTile.Y ||
					y == topLeftTile.Y + ( height - 1 ) )
					{
						float f = UnityEngine.Random.value;
						if ( f < 0.77f )
						{
							_mapData[x, y].Type = WorldGenTile.TileType.MetalWall;
						}
						else if ( f < 0.9f )
						{
							_mapData[x, y].Type = WorldGenTile.TileType.MetalWallDamaged;
						}
					}
					else
					{
						_mapData[x, y].Type = floorType;
					}

					_mapData[x, y].FOWVisible = true;
				}
			}
		}
	}

	private void FloodFillCaves()
	{

		// One stack is reused for every group, and it is empty again after each inner loop.
		Stack<WorldGenTile> stack = new Stack<WorldGenTile>();
		for ( int x = 0; x < _mapData.Size.x; x++ )
		{
			for ( int y = 0; y < _mapData.Size.y; y++ )
			{
				WorldGenTile t = _mapData[x, y];
				// Tiles already placed in a group are skipped, so each Dirt tile joins exactly one
				// group.
				if ( t.FloodFilled )
				{
					continue;
				}

				if ( t.Type == WorldGenTile.TileType.Dirt )
				{
					var newGroup = new WorldGenTileGroup();
					stack.Push( t );
					while ( stack.Count > 0 )
					{
						FloodFillCaves( stack.Pop(), ref newGroup, ref stack );
					}

					//Add If Contains Some
					if ( newGroup.Tiles.Count > 0 )
					{
						_caveTiles.Add( newGroup );
					}
				}
			}
		}
	}

	private void FloodFillCaves( WorldGenTile tile, ref WorldGenTileGroup tGroup, ref Stack<WorldGenTile> stack )
	{
		// Two neighbours can push the same tile before it is popped, so this check drops the
		// second copy.
		if ( tile.FloodFilled )
		{
			return;
		}

		// Only Dirt is filled, and neighbours are the four orthogonal tiles, so caves that touch
		// only diagonally form separate groups.
		if ( tile.Type != WorldGenTile.TileType.Dirt )
		{
			return;
		}

		//Add To Tile Group
		tGroup.Tiles.Add( tile );

		//Mark Tile to Skip
		tile.FloodFilled = true;

		//Look for flood fillable tiles nearby
		//North
		if ( tile.North != null && !tile.North.FloodFilled &&
				tile.North.Type == WorldGenTile.TileType.Dirt )
		{
			stack.Push( tile.North );
		}

		//East
		if ( tile.East != null && !tile.East.FloodFilled &&
			tile.East.Type == WorldGenTile.TileType.Dirt )
		{
			stack.Push( tile.East );
		}


		//Look for flood fillable tiles nearby
		//South
		if ( tile.South != null &&
			!tile.South.FloodFilled &&
				tile.South.Type == WorldGenTile.TileType.Dirt )
		{
			stack.Push( tile.South );
		}

		//West
		if ( tile.West != null &&
			!tile.West.FloodFilled &&
			tile.West.Type == WorldGenTile.TileType.Dirt )
		{
			stack.Push( tile.West );
		}
	}
}
