using UnityEngine;
using System.Collections.Generic;
using WorldGen;

/// <summary>
/// Lays an L-shaped path from the start room's center to the end room: first along x to the end
/// room's center column, then along y until it steps inside the end room. Tiles that lie inside any
/// room are not recorded.
/// </summary>
class WorldGenHallway
{
	private WorldGenRoom _startRoom;
	private WorldGenRoom _endRoom;

	private List<WorldGenTile> _tiles;
	public List<WorldGenTile> Tiles { get { return _tiles; } }

	public WorldGenHallway( WorldGenData mapData, WorldGenRoom[] rooms, WorldGenRoom startRoom, WorldGenRoom endRoom )
	{
		_tiles = new List<WorldGenTile>();
		_startRoom = startRoom;
		_endRoom = endRoom;

		//Start From Center Of Start Room
		Vector2 pos = new Vector2( (int)startRoom.Center.x, (int)startRoom.Center.y );

		//Keep Off End Room Edges
		if ( (int)pos.y == (int)endRoom.Y )
		{
			pos.y++;
		}
		if ( (int)pos.y == (int)( endRoom.Y + endRoom.Height ) )
		{
			pos.y--;
		}
		if ( (int)pos.x == (int)endRoom.X )
		{
			pos.x++;
		}
		if ( (int)pos.x == (int)( endRoom.X + endRoom.Width ) )
		{
			pos.x--;
		}

		// Ends only when a vertical step lands inside the end room's Rect.
		while ( true )
		{
			//Only Tiles Outside Of Rooms
			bool outsideRooms = true;
			WorldGenTile tile = mapData[(int)pos.x, (int)pos.y];
			foreach ( WorldGenRoom room in rooms )
			{
				if ( room.Rect.Contains( pos ) )
				{
					outsideRooms = false;
					break;
				}
			}

			if ( outsideRooms )
			{
				_tiles.Add( tile );
			}

			//Walk Horizontally First
			if ( (int)pos.x != (int)endRoom.Center.x )
			{
				// The test casts to int, but the step compares against the float center. With
				// center x 12.5, the walk stops at x 12.
				pos.x += pos.x > endRoom.Center.x ? -1 : 1;
				continue;
			}

			//Then Vertically Until End Room Is Reached
			pos.y += pos.y > endRoom.Center.y ? -1 : 1;
			if ( endRoom.Rect.Contains( pos ) )
			{
				break;
			}
		}
	}

	//Applies to the maps data
	public void Apply( WorldGenData mapData, WorldGenRoom[] rooms )
	{
		for ( int i = 0; i < _tiles.Count; ++i )
		{
			WorldGenTile tile = _tiles[i];
			tile.Type = WorldGenTile.TileType.HallFloor;

			//Chance Of A Damaged Door At Either End
			if ( i == 0 || i == _tiles.Count - 1 )
			{
				float doorRoll = UnityEngine.Random.value;
				if ( doorRoll < 0.25f )
				{
					tile.AddEntity( "door_single_damaged", Enums.EFacingDirection.North );
				}
			}
		}
	}
}
