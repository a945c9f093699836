/*
 * Builds a flat facility map. Every tile is set to Dirt, and the same three-room start layout as
 * the default generator is placed at a random spot using WorldGenRoom, collecting the rooms' tiles
 * into _startingAreaTiles. ApplyToCells then converts tile types to entities. No caves, water or
 * ores are generated.
 */
using System.Collections.Generic;
using UnityEngine;
using WorldGen;

public class GDFacGenFlat : GDFacilityGen
{
	//Starting Area
	WorldGenTileGroup _startingAreaTiles;

	//Basic Room
	WorldGenRoom _primaryAreaRoom;

	public GDFacGenFlat()
	{
	}

	public override void Generate( int sizeX, int sizeY, string seedStr, GDWorldSettings worldSettings )
	{
		base.Generate( sizeX, sizeY, seedStr, worldSettings );

		//Fill With Dirt
		for ( int x = 0; x < _mapData.Size.x; ++x )
		{
			for ( int y = 0; y < _mapData.Size.y; ++y )
			{
				_mapData[x, y].Type = WorldGenTile.TileType.Dirt;
			}
		}

		//Camera Start Position
		_cameraStartPosition = new Vector3( _mapData.Size.x / 2, 0f, _mapData.Size.y / 2 );
		// Must exist before SpawnStartingFacility runs, because that method appends each room's
		// tiles to it.
		_startingAreaTiles = new WorldGenTileGroup();

		//Center Starting Area and Set Starting Area
		SpawnStartingFacility();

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
		// Covers the 17 by 13 area from minX, minY, but it is only stored here, not applied.
		_primaryAreaRoom = new WorldGenRoom( minX, minY, 17, 13, WorldGenTile.TileType.HallFloor);

		//Camera
		_cameraStartPosition = new Vector3( (float)camTile.X, 0f, (float)camTile.Y );

		//Rooms
		WorldGenTile startChute = _mapData[minX, minY];
		WorldGenTile engRoom = _mapData[minX + 9, minY];
		WorldGenTile genRoom = _mapData[minX + 9, minY + 6];

		//Key Locations
		WorldGenTile bioRefiner = _mapData[engRoom.X + 3, engRoom.Y + 2];
		WorldGenTile chargePad = _mapData[genRoom.X + 4, genRoom.Y + 1];


		//Engineering Room
		{
			WorldGenRoom room = new WorldGenRoom( engRoom.X, engRoom.Y, 6, 7, WorldGenTile.TileType.EngineerFloor );
			// A floor wear of 0.05 leaves about 5% of interior tiles as Dirt; the walls use the
			// same 0.77/0.9 split as the default generator.
			room.Apply( _mapData, 0.05f, 0.77f, 0.9f, true );

			// Room.Tiles includes walls, so tiles in a shared wall column are added once per room.
			_startingAreaTiles.Tiles.AddRange( room.Tiles );

			//Place Key Stuffs
			bioRefiner.AddEntity( "bio_refiner", Enums.EFacingDirection.North );
		}

		//Gen Room
		{
			WorldGenRoom room = new WorldGenRoom( genRoom.X, genRoom.Y, 6, 7, WorldGenTile.TileType.UtilitiesFloor );
			room.Apply( _mapData, 0.05f, 0.77f, 0.9f, true );

			_startingAreaTiles.Tiles.AddRange( room.Tiles );

			chargePad.AddEntity( "charge_pad", Enums.EFacingDirection.North );
			chargePad.AddEntity( "power_conduit", Enums.EFacingDirection.North );
		}

		//Start Room
		{
			WorldGenRoom room = new WorldGenRoom( startChute.X, startChute.Y, 10, 13, WorldGenTile.TileType.HallFloor );
			// Wear 0 turns almost every interior tile into HallFloor. Applied last, its walls
			// replace the shared column at minX+9 before the doors reopen rows 3 and 9.
			room.Apply( _mapData, 0f, 0.77f, 0.9f, true );

			_startingAreaTiles.Tiles.AddRange( room.Tiles );

			camTile.AddEntity( "elevator", Enums.EFacingDirection.North );
			// The supply cannister sits one tile below the elevator in y.
			_mapData[camTile.X, camTile.Y - 1].AddEntity( "start_supply_cannister", Enums.EFacingDirection.North );

			//Doors
			_mapData[startChute.X + 9, startChute.Y + 3].Type = WorldGenTile.TileType.HallFloor;
			_mapData[startChute.X + 9, startChute.Y + 3].AddEntity( "door_single", Enums.EFacingDirection.East );

			_mapData[startChute.X + 9, startChute.Y + 9].Type = WorldGenTile.TileType.HallFloor;
			_mapData[startChute.X + 9, startChute.Y + 9].AddEntity( "door_single", Enums.EFacingDirection.East );
		}
	}
}
