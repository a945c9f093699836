/*
 * A single cell of the world-generation grid. It holds coordinates, heights, terrain type, flags
 * for fog of war and flood filling, four linked direction neighbours and a list of placed entity
 * entries. Neighbour properties look tiles up through the shared map data, while flood fill walks
 * the neighbour array that SetNeighbor fills, linking both tiles at once. Entity helpers add, look
 * up and remove entries by ID or cell layer, and the visibility helpers scan layers in reverse
 * visibility order to pick a colour or entity for the tile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WorldGen
{
    public class WorldGenTile: IFloodFillableGroups<WorldGenTile>
    {
        public enum TileType
        {
            Dirt,
            Sand,
            DirtSolid,
            ThermalVent,
            Stone,
            IronOre,
            CopperOre,
            Coal,
            Water,
            HallFloor,
            EngineerFloor,
            UtilitiesFloor,
            RecreationFloor,
            BedroomFloor,
            ScienceFloor,
            KitchenFloor,
            MetalWall,
            MetalWallDamaged
        }

        public int X;
        public int Y;
        public float Height;
        public float RawHeight;
        public TileType Type;
        public bool FOWVisible;
        public bool FloodFilled;
        
        // Entity stuff
        private List<WorldGenEntity> _cellEntities = null;

		/// <summary>
		/// Four slots, one per direction, indexed by the direction value minus one. Slots with no
		/// link stay null.
		/// </summary>
		private WorldGenTile[] _neighbors = null;
		private WorldGenData _mapData;
        private IntVec2 _position = new IntVec2();
        private Vector3 _worldPosition;

        public WorldGenTile(WorldGenData mapData, int x, int y)
		{
			_mapData = mapData;
			_cellEntities = new List<WorldGenEntity>();
            FloodFilled = false;
            FOWVisible = false;
            _neighbors = new WorldGenTile[4];
            _position = new IntVec2(x, y);
            // Grid X and Y map to world X and Z, with height 0.
            _worldPosition = new Vector3(x, 0.0f, y);
			
            X = x;
            Y = y;

            // Set this as the neighbor of our neighbors
            SetNeighbor(Enums.EFacingDirection.South, South);
			// Links this tile with whatever the map data returns for its south and west positions,
			// and SetNeighbor ignores null. If tiles are created in increasing X and Y order, each
			// new tile links back to earlier ones, and its north and east slots are filled when
			// those tiles are created later.
			SetNeighbor(Enums.EFacingDirection.West, West);
		}

        // Copy constructor
        public WorldGenTile(WorldGenTile fromTile)
        {
            // Copies only the map data, coordinates and type. The neighbour array and entity list
            // start empty, and heights, flags and world position keep their defaults.
            _mapData = fromTile._mapData;
            X = fromTile.X;
            Y = fromTile.Y;
            _position = new IntVec2(X, Y);
            Type = fromTile.Type;
            _neighbors = new WorldGenTile[4];
            _cellEntities = new List<WorldGenEntity>();
        }
        

        // Quick neighbor access - can return null if no neighbor. Not using the loop array for speed.
        public WorldGenTile North { get { return _mapData[X, Y + 1]; } }
        /// <summary>
        /// Direct and diagonal lookups all go through the map data indexer and ignore the neighbour
        /// array.
        /// </summary>
        public WorldGenTile NorthEast { get { return _mapData[X + 1, Y + 1]; } }
        public WorldGenTile NorthWest { get { return _mapData[X - 1, Y + 1]; } }
        public WorldGenTile East { get { return _mapData[X + 1, Y]; } }
        public WorldGenTile South { get { return _mapData[X, Y - 1]; } }
        public WorldGenTile SouthEast { get { return _mapData[X + 1, Y - 1]; } }
        public WorldGenTile SouthWest { get { return _mapData[X - 1, Y - 1]; } }
        public WorldGenTile West { get { return _mapData[X - 1, Y]; } }

        // Set a tile as my neighbor and set my as its neighbor
        public void SetNeighbor(Enums.EFacingDirection dir, WorldGenTile neighbor)
		{
			// If setting null do nothing
			if (neighbor == null)
				return;

			// Set myself as this neighbors neighbor (opposite facing)
			_neighbors[(int)dir - 1] = neighbor;
			// Stores the neighbour here and stores this tile in the neighbour's slot for the
			// opposite direction, so both links are always set together.
			neighbor.Neighbors[(int)(SquareDirectionExtensions.Opposite(dir)) - 1] = this;
		}

		/// <summary>
		/// The setter replaces the whole array, bypassing the two-way linking of SetNeighbor.
		/// </summary>
		public WorldGenTile[] Neighbors { get { return _neighbors; } set { _neighbors = value; } }

        public IntVec2 Position { get { return _position; } }
        public Vector3 WorldPosition { get { return _worldPosition; } }

        /// <summary>
        /// Flood-fill hooks: the four direction slots, which may contain nulls, and the tile's own
        /// array indices.
        /// </summary>
        public WorldGenTile[] FFNeighbors() { return _neighbors; }
        public int FFArrayIndexX() { return X; }
        public int FFArrayIndexY() { return Y; }

		public List<WorldGenEntity> CellEntities { get { return _cellEntities; } }

		// Entity methods

		public void AddEntity(WorldGenEntity entity)
		{
			// Duplicates are judged by List.Contains, which uses the entry's Equals, not only its
			// ID.
			if (!_cellEntities.Contains(entity))
				_cellEntities.Add(entity);
		}

		public bool HasEntity(string entityID)
		{
			foreach (WorldGenEntity c in _cellEntities)
			{
				if (c.entityID == entityID)
					return true;
			}

			return false;
		}

        public int LayerEntityCount(Enums.ECellLayer layer)
        {
            int ret = 0;
            foreach (WorldGenEntity c in _cellEntities)
            {
                if (c.Entity.CellLayer == layer)
                    ret++;
            }

            return ret;
        }

        public void AddEntity(string entityID,
			Enums.EFacingDirection dir=Enums.EFacingDirection.North)
		{
			// Unlike the other overload, this one skips any ID already present, whatever its
			// direction.
			if (!HasEntity(entityID))
			{
				WorldGenEntity et;
				et.entityID = entityID;
				// The entity is looked up by ID in the game data database. It is null when the
				// data found is not a GameEntity.
				et.Entity = GameManager.Instance.GameDataDB.FindGameData(entityID) as GameEntity;
				et.Direction = dir;

				AddEntity(et);
			}
		}

		public void RemoveEntity(string entityID)
		{
			foreach (WorldGenEntity c in _cellEntities)
			{
				if (c.entityID == entityID)
				{
					// Only the first matching entry is removed. The immediate break stops the
					// enumerator from running on after the list changes.
					_cellEntities.Remove(c);
					break;
				}
			}
		}

		public void RemoveEntitiesInLayer(Enums.ECellLayer layer)
		{
			// Matches are collected first because removing from a list while enumerating it with
			// foreach throws.
			List<WorldGenEntity> toRemove = new List<WorldGenEntity>();

			foreach (WorldGenEntity c in _cellEntities)
			{
				if (c.Entity.CellLayer == layer)
					toRemove.Add(c);
            }
            foreach (WorldGenEntity c in toRemove)
            {
                _cellEntities.Remove(c);
            }
            toRemove.Clear();
            toRemove = null;
        }

		public Color TileMapColor()
		{
			// Layers are scanned from the last entry of the visibility order back to the first, so
			// the first entity with a map colour in the highest-ranked layer wins. With no such
			// entity, black is returned.
			for (int i = (GLookup.CellLayerVisibilityOrder.Length - 1); i > -1; i--)
			{
				foreach (WorldGenEntity et in _cellEntities)
				{
					if (et.Entity != null && 
						et.Entity.CellLayer == GLookup.CellLayerVisibilityOrder[i] && et.Entity.HasMapColor)
					{
						return et.Entity.UIMapColor;
					}
				}
			}

			return Color.black;
		}

		public GameEntity HighestVisibleEntity()
		{
			// Same reverse scan, but any non-null entity counts, with or without a map colour.
			// Returns null when the tile has none.
			for (int i = (GLookup.CellLayerVisibilityOrder.Length - 1); i > -1; i--)
			{
				foreach (WorldGenEntity et in _cellEntities)
				{
					if (et.Entity != null && et.Entity.CellLayer == GLookup.CellLayerVisibilityOrder[i])
						return et.Entity;
				}
			}

			return null;
		}
	
        public WorldGenTile Clone()
        {
            return new WorldGenTile(this);
        }

		// Bitmask calculator for a tile. Shows whether immediate neighbor north, south, east, or west is of same terrain type
		public int BitMask()
		{
			// North adds 1, east 2, south 4 and west 8, so the result runs from 0 to 15. For
			// example, matching north and west gives 9.
			int returnMask = 0;

			if (North != null && North.Type == Type)
				returnMask += 1;

			if (East != null && East.Type == Type)
				returnMask += 2;

			if (South != null && South.Type == Type)
				returnMask += 4;

			if (West != null && West.Type == Type)
				returnMask += 8;

			return returnMask;
		}

        // Counts the eight surrounding tiles in the given array that share this tile's type
        public int NeighborTilesCount(WorldGenTile[,] tiles)
        {
            // The result runs from 0 to 8, and positions outside the given array count as
            // non-matching.
            int ret = 0;

            WorldGenTile nNeighbor = SafeRange(tiles, X - 1, Y - 1);
            if (nNeighbor != null && nNeighbor.Type == Type)
                ret += 1;
            nNeighbor = SafeRange(tiles, X, Y - 1);
            if (nNeighbor != null && nNeighbor.Type == Type)
                ret += 1;
            nNeighbor = SafeRange(tiles, X + 1, Y - 1);
            if (nNeighbor != null && nNeighbor.Type == Type)
                ret += 1;
            nNeighbor = SafeRange(tiles, X + 1, Y);
            if (nNeighbor != null && nNeighbor.Type == Type)
                ret += 1;
            nNeighbor = SafeRange(tiles, X + 1, Y + 1);
            if (nNeighbor != null && nNeighbor.Type == Type)
                ret += 1;
            nNeighbor = SafeRange(tiles, X, Y + 1);
            if (nNeighbor != null && nNeighbor.Type == Type)
                ret += 1;
            nNeighbor = SafeRange(tiles, X - 1, Y + 1);
            if (nNeighbor != null && nNeighbor.Type == Type)
                ret += 1;
            nNeighbor = SafeRange(tiles, X - 1, Y);
            if (nNeighbor != null && nNeighbor.Type == Type)
                ret += 1;

            return ret;
        }

        public int NeighborCount
        {
            get
            {
                // Counts against the map data's own tile array.
                return NeighborTilesCount(_mapData.Tiles);
            }
        }

        /// <summary>
        /// Same eight-tile scan as NeighborTilesCount, but it matches a given type instead of this
        /// tile's type.
        /// </summary>
        public int NumNeighborsOf(WorldGenTile[,] tiles, TileType ofType)
        {
            int ret = 0;

            WorldGenTile nNeighbor = SafeRange(tiles, X - 1, Y - 1);
            if (nNeighbor != null && nNeighbor.Type == ofType)
                ret += 1;
            nNeighbor = SafeRange(tiles, X, Y - 1);
            if (nNeighbor != null && nNeighbor.Type == ofType)
                ret += 1;
            nNeighbor = SafeRange(tiles, X + 1, Y - 1);
            if (nNeighbor != null && nNeighbor.Type == ofType)
                ret += 1;
            nNeighbor = SafeRange(tiles, X + 1, Y);
            if (nNeighbor != null && nNeighbor.Type == ofType)
                ret += 1;
            nNeighbor = SafeRange(tiles, X + 1, Y + 1);
            if (nNeighbor != null && nNeighbor.Type == ofType)
                ret += 1;
            nNeighbor = SafeRange(tiles, X, Y + 1);
            if (nNeighbor != null && nNeighbor.Type == ofType)
                ret += 1;
            nNeighbor = SafeRange(tiles, X - 1, Y + 1);
            if (nNeighbor != null && nNeighbor.Type == ofType)
                ret += 1;
            nNeighbor = SafeRange(tiles, X - 1, Y);
            if (nNeighbor != null && nNeighbor.Type == ofType)
                ret += 1;

            return ret;
        }

        private WorldGenTile SafeRange(WorldGenTile[,] tiles, int x, int y)
        {
            // Bounds come from the array's own dimensions, so any 2D tile array can be passed.
            if (x < 0 || x >= tiles.GetLength(0) || y < 0 || y >= tiles.GetLength(1))
                return null;

            return tiles[x, y];
        }
	}
}
