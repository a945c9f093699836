/*
 * A rectangular room on the world-generation grid, with its position and size held in a Rect.
 * Placement helpers test padded overlap and map bounds, and nudge the room away from another room.
 * Apply then writes wall and floor tile types into the map and records every tile it covered, and
 * SpawnEntities and SpawnableFloorType later query those same map coordinates.
 */
using UnityEngine;
using System.Collections.Generic;
using WorldGen;

class WorldGenRoom
{
	private WorldGenTile.TileType _floorType;

	private List<WorldGenTile> _tiles;
	public List<WorldGenTile> Tiles { get { return _tiles; } }

	private Rect _rect;
	public Rect Rect { get { return _rect; } set { _rect = value; } }
	public float X { get { return _rect.x; } }
	public float Y { get { return _rect.y; } }
	public float Width { get { return _rect.width; } }
	public float Height { get { return _rect.height; } }
	public Vector2 Center { get { return _rect.center; } }

	public WorldGenRoom( int x, int y, int width, int height, WorldGenTile.TileType floorType )
	{
		_floorType = floorType;

		_rect = new Rect();
		_rect.x = ( float )x;
		_rect.y = ( float )y;
		_rect.width = ( float )width;
		_rect.height = ( float )height;

		_tiles = new List<WorldGenTile>();
	}

	//Checks If tile is on the room's edge
	public bool IsEdge( int x, int y )
	{
		// Edge means the outermost column or row inside the rect: for x=4, width=6 the edge
		// columns are 4 and 9, not 10.
		if ( x == _rect.x ||
		x == _rect.x + ( this.Width - 1 ) ||
		y == _rect.y ||
		y == _rect.y + ( this.Height - 1 ) )
		{
			return true;
		}

		return false;
	}

	public bool Overlaps( int padding, Rect otherRect )
	{
		//Pad outwards
		Rect tRect = new Rect( _rect );
		tRect.x -= padding;
		tRect.y -= padding;
		// Only x and y move out by padding, while width and height grow by padding+1. With padding
		// 2, a room at x=10, width 5 (10..15) becomes x=8, width 8 (8..16), and padding 0 leaves
		// the rect as it is. The true argument lets Overlaps accept inverted rects.
		tRect.width += padding == 0 ? padding : padding + 1;
		tRect.height += padding == 0 ? padding : padding + 1;

		return tRect.Overlaps( otherRect, true );
	}

	public bool RoomOutOfMap( int mapSizeX, int mapSizeY )
	{
		if ( Rect.x < 0 || Rect.x + Rect.width > mapSizeX || Rect.y < 0 || Rect.y + Rect.height > mapSizeY )
		{
			return true;
		}

		return false;
	}

	public void AdjustForOverlapFrom( int maxWidth, int maxHeight, WorldGenRoom otherRoom )
	{
		//Push Away from Other Room
		if ( _rect.x > 0 && _rect.x + _rect.width < maxWidth )
		{
			_rect.x += ( _rect.center.x > otherRoom.Center.x ? 1 : -1 );
		}
		if ( _rect.y > 0 && _rect.y + _rect.height < maxHeight )
		{
			_rect.y += ( _rect.center.y > otherRoom.Center.y ? 1 : -1 );
		}

	}

	//Applies to the maps data
	public void Apply( WorldGenData mapData, float floorWear, float wallChance, float wallDebrisChance, bool visible = true, bool walls = true )
	{
		//Add Room
		for ( int x = Mathf.RoundToInt( _rect.x ); x < _rect.x + this.Width; ++x )
		{
			for ( int y = Mathf.RoundToInt( _rect.y ); y < _rect.y + this.Height; ++y )
			{
				WorldGenTile tTile = mapData[x, y];
				if ( tTile == null )
				{
					continue;
				}

				if ( IsEdge( x, y ) && walls )
				{
					float wallRoll = UnityEngine.Random.value;
					// One roll picks both outcomes: with 0.77 and 0.9, rolls below 0.77 give a
					// wall, rolls from 0.77 to 0.9 a damaged wall, and the rest leave the tile's
					// type untouched.
					if ( wallRoll < wallChance )
					{
						tTile.Type = WorldGenTile.TileType.MetalWall;
					}
					else if ( wallRoll < wallDebrisChance )
					{
						tTile.Type = WorldGenTile.TileType.MetalWallDamaged;
					}
				}
				else if ( UnityEngine.Random.value > floorWear && mapData[x, y].LayerEntityCount( Enums.ECellLayer.Structure ) == 0 )
				{
					mapData[x, y].Type = this.FloorType;
				}

				mapData[x, y].FOWVisible = visible;

				// Every non-null covered tile is recorded whatever its type, so a second Apply
				// lists tiles again.
				_tiles.Add( mapData[x, y] );
			}
		}

	}

	public void SpawnEntities( WorldGenData mapData, string entityID, string[] conflictIds, int min, int max )
	{
		// Int Random.Range excludes its upper bound, hence max + 1 so that max is reachable. Each
		// count is one attempt, and skipped attempts are not retried.
		int numToSpawn = UnityEngine.Random.Range( min, max + 1 );

		for ( int i = 0; i < numToSpawn; ++i )
		{
			// Coordinates fall in x+1 up to x+Width-3 (for x=0, width 6: 1..3), keeping spawns off
			// the edge rows and columns.
			int x = UnityEngine.Random.Range( ( int )_rect.x + 1, ( int )( _rect.x + this.Width - 2 ) );
			int y = UnityEngine.Random.Range( ( int )_rect.y + 1, ( int )( _rect.y + this.Height - 2 ) );

			//Get Tile Spanwn Position
			WorldGenTile tile = mapData[x, y];
			if ( tile == null )
			{
				continue;
			}

			//Skip Conflicts
			bool hasConflict = false;
			foreach ( string id in conflictIds )
			{
				if ( tile.HasEntity( id ) )
				{
					hasConflict = true;
					break;
				}
			}
			if ( hasConflict )
			{
				continue;
			}

			//Spawn Pawn
			if ( !tile.HasEntity( entityID ) && ( tile.Type != WorldGenTile.TileType.Water ) )
			{
				tile.AddEntity( entityID, Enums.EFacingDirection.North );
			}
		}

	}

	public bool SpawnableFloorType( WorldGenData mapData, int x, int y )
	{
		WorldGenTile tile = mapData[x, y];
		return ( tile != null && ( tile.Type == _floorType ) );
	}
	public WorldGenTile.TileType FloorType { get { return _floorType; } }
}
