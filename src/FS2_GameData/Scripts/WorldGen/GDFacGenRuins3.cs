/*
 * Builds a ruined-facility map in stages over the shared tile grid `_mapData`: noise-driven solid
 * dirt, open caves and lakes come first, then randomly placed rooms joined by hallways and ringed
 * with metal walls, which are then randomly damaged and smoothed. The largest room becomes the
 * start area, gets its fog cleared and receives the starting capsules and robots. Ores, thermal
 * vents, harvestables and item chests are then placed on what remains, before `ApplyToCells`
 * writes the result out. The stages rely on the order in `Generate`, because later stages read
 * lists built by earlier ones, such as `_caveTiles`, `_facilityTiles`, `_rooms` and
 * `_startingRoom`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

class GDFacGenRuins3 : GDFacilityGen
{
	/// <summary>
	/// Room count bounds per 100 tiles of map width; `SpawnRandomRooms` scales them, so a width of
	/// 200 gives 30 to 40 rooms.
	/// </summary>
	int _minRooms = 15;
	int _maxRooms = 20;
	/// <summary>
	/// Room side lengths are drawn with an exclusive upper bound, so the defaults give sides of 3
	/// to 9.
	/// </summary>
	int _minRoomSize = 3;
	int _maxRoomSize = 10;

	/// <summary>
	/// Chests of each type per 100 tiles of map width; `_minItemChestDistance` is the spacing kept
	/// between any two chests.
	/// </summary>
	float _itemChestCountMultiplier = 12;
	int _minItemChestDistance = 10;

	/// <summary>
	/// Cave noise above this value becomes solid dirt; a second noise sample below
	/// `_waterFrequency` turns an open cave tile into water.
	/// </summary>
	float _caveFrequency = -0.13f;
	float _waterFrequency = -0.35f;

	FastNoise _oreNoise;

	/// <summary>
	/// Pool of tiles still free for ore; each resource removes the tiles it claims, so later
	/// resources cannot overwrite earlier ones.
	/// </summary>
	HashSet<WorldGen.WorldGenTile> _availableTileForOre;
	List<CWorldGenResource> SpawnResourceList;

	WorldGenRoom[] _rooms;
	WorldGenRoom _startingRoom;
	List<WorldGenHallway> _hallways;
	List<WorldGen.WorldGenTile> _facilityTiles;

	List<WorldGen.WorldGenTile> _caveTiles;
	List<List<WorldGen.WorldGenTile>> _waterBodies;

    /// <summary>
    /// Data properties override the defaults only when present; the resource list drives
    /// `SpawnOres`.
    /// </summary>
    public override void OnLoaded()
    {
		base.OnLoaded();
        if (HasPropertyValue("min_rooms"))
			_minRooms = GetPropertyValue<int>("min_rooms");
		if (HasPropertyValue("max_rooms"))
			_maxRooms = GetPropertyValue<int>("max_rooms");
		if (HasPropertyValue("min_room_size"))
			_minRoomSize = GetPropertyValue<int>("min_room_size");
		if (HasPropertyValue("max_room_size"))
			_maxRoomSize = GetPropertyValue<int>("max_room_size");
		if (HasPropertyValue("water_freq"))
			_waterFrequency = GetPropertyValue<float>("water_freq");
		if (HasPropertyValue("cave_freq"))
			_caveFrequency = GetPropertyValue<float>("cave_freq");

		SpawnResourceList = FindComponents<CWorldGenResource>();
	}

    /// <summary>
    /// Stage order matters: the facility overwrites natural terrain, ores need `_startingRoom`, and
    /// chest placement checks tile types that ore spawning can change.
    /// </summary>
    public override void Generate(int sizeX, int sizeY, string seedStr, GDWorldSettings worldSettings)
	{
		base.Generate(sizeX, sizeY, seedStr, worldSettings);

		GenerateNatural();
		GenerateFacility();

		SetupStartingRoom();

		SpawnOres();
		SpawnThermalVents();
		SpawnHarvestables();
		SpawnItemChests();

		ApplyToCells();
	}

	/// <summary>
	/// Picks the room with the most tiles, using strict `&gt;` so the first of equal-sized rooms
	/// wins; at least one room must exist.
	/// </summary>
	void SetupStartingRoom()
    {
		int roomSize = 0;
		WorldGenRoom large = null;
		foreach (WorldGenRoom r in _rooms)
        {
			if (r.Tiles.Count > roomSize)
            {
				large = r;
				roomSize = r.Tiles.Count;
            }
        }

		// The 2D room centre maps to world x and z, with y held at 0.
		_cameraStartPosition = new Vector3(large.Center.x, 0, large.Center.y);
		_startingRoom = large;

		//  Clear away all solid dirt inside the starting room
		foreach (WorldGen.WorldGenTile tile in large.Tiles)
		{
			if (tile.Type == WorldGen.WorldGenTile.TileType.DirtSolid)
			{
				tile.Type = WorldGen.WorldGenTile.TileType.Dirt;
			}
		}

		// Tiles outside the room but bordering it are revealed too, so the room's edges show.
		foreach (WorldGen.WorldGenTile tile in large.Tiles)
		{
			foreach (WorldGen.WorldGenTile n in tile.Neighbors)
			{
				if (n != null)
                {
					n.FOWVisible = true;
				}
			}
			tile.FOWVisible = true;
		}

		// Accepts a tile only if it and all its neighbours exist, it is not water or wall, no
		// neighbour is a wall, and neither it nor a neighbour holds a structure.
		Func<WorldGen.WorldGenTile, bool> r0Func = (WorldGen.WorldGenTile t) => {
			foreach (WorldGen.WorldGenTile n in t.Neighbors)
			{
				if (	t == null || n == null
						|| t.Type == WorldGen.WorldGenTile.TileType.Water
						|| t.Type == WorldGen.WorldGenTile.TileType.MetalWall
						|| t.Type == WorldGen.WorldGenTile.TileType.MetalWallDamaged
						|| n.Type == WorldGen.WorldGenTile.TileType.MetalWall 
						|| n.Type == WorldGen.WorldGenTile.TileType.MetalWallDamaged
						||  t.LayerEntityCount(Enums.ECellLayer.Structure) > 0 
						|| n.LayerEntityCount(Enums.ECellLayer.Structure) > 0)
				{
					return false;
				}
			}
			return true;
		};

		// Looser test: walls and structures matter only on the tile itself, but every neighbour
		// must still be non-null.
		Func<WorldGen.WorldGenTile, bool> r1Func = (WorldGen.WorldGenTile t) =>
		{
			foreach (WorldGen.WorldGenTile n in t.Neighbors)
			{
				if (	t == null || n == null
					||  t.Type == WorldGen.WorldGenTile.TileType.Water
					||  t.Type == WorldGen.WorldGenTile.TileType.MetalWall
					||  t.Type == WorldGen.WorldGenTile.TileType.MetalWallDamaged
					||  t.LayerEntityCount(Enums.ECellLayer.Structure) > 0)
				{
					return false;
				}
			}
			return true;
		};

		Func<WorldGen.WorldGenTile, bool> healingSphere = (WorldGen.WorldGenTile t) =>
		{
			if (SafeSpawnStructureTile(t) == false)
			{
				return false;
			}
			return true;
		};

		SpawnObjectRandom("stasis_capsule", _worldSettings.NumStartingCapsules, 0, large.Tiles, r0Func);
		SpawnObjectRandom("stasis_capsule_broken", 1, 0, large.Tiles, null);
		SpawnObjectRandom("inactive_robot", _worldSettings.NumStartingRobots, 0, large.Tiles, r0Func);
		SpawnObjectRandom("start_supply_cannister", 1, 0, large.Tiles, healingSphere);

		// Every map tile outside the starting room, not only room tiles, is a candidate for the
		// missing capsules and robots.
		List<WorldGen.WorldGenTile> fartherRooms = _mapData.TilesFlat.Except(large.Tiles).ToList();
		SpawnObjectRandom("stasis_capsule", _worldSettings.NumMissingCapsules, 5, fartherRooms, r1Func);
		SpawnObjectRandom("inactive_robot", _worldSettings.NumMissingRobots, 5, fartherRooms, r1Func);
	}

	/// <summary>
	/// Rejects null, water, intact or damaged wall, and tiles already holding a structure.
	/// </summary>
	bool SafeSpawnStructureTile(WorldGen.WorldGenTile t)
	{
		if (t == null || t.Type == WorldGen.WorldGenTile.TileType.Water || t.Type == WorldGen.WorldGenTile.TileType.MetalWall 
			|| t.Type == WorldGen.WorldGenTile.TileType.MetalWallDamaged || t.LayerEntityCount(Enums.ECellLayer.Structure) > 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Fills `_caveTiles` with every tile not made solid, water included, and keeps in
	/// `_waterBodies` only the lakes larger than three tiles.
	/// </summary>
	void GenerateNatural()
	{
		_caveTiles = new List<WorldGen.WorldGenTile>();
		FastNoise caveNoise = new FastNoise(1337);
		caveNoise.SetNoiseType(FastNoise.NoiseType.SimplexFractal);
		caveNoise.SetFrequency(2f);
		caveNoise.SetFractalOctaves(2);
		caveNoise.SetSeed(_seed);
		// Coordinates are divided by half the map width, so the map always spans 0 to 2 in noise
		// space; at width 200, x=100 samples at 1.0. The slightly larger second scale gives a
		// water pattern offset from the caves.
		float caveScale = _mapData.Size.x * 0.5f;
		float caveScale2 = _mapData.Size.x * 0.550f;

		float waterScale = _mapData.Size.x * 0.33f;
		float shallowWaterScale = _mapData.Size.x * 0.350f;
		float deepWaterScale = _mapData.Size.x * 0.340f;
		float waterScale2 = _mapData.Size.x * 0.380f;

		for (int x = 0; x < _mapData.Size.x; x++)
		{
			for (int y = 0; y < _mapData.Size.y; y++)
			{
				float n = caveNoise.GetNoise(x / caveScale, y / caveScale);
				float n2 = caveNoise.GetNoise(x / caveScale2, y / caveScale2);
				if ( n > _caveFrequency)
				{
					_mapData[x, y].Type = WorldGen.WorldGenTile.TileType.DirtSolid;
				}
				else
				{
					if ( n2 < _waterFrequency)
					{
						_mapData[x, y].Type = WorldGen.WorldGenTile.TileType.Water;
					}

					_caveTiles.Add(_mapData[x, y]);
				}
			}
		}

		// Groups connected water tiles; a group of three tiles or fewer is turned back into dirt
		// and dropped.
		_waterBodies = FloodFill.FloodGroup(_mapData.Tiles, (t) => { return t.Type == WorldGen.WorldGenTile.TileType.Water; }, (t) => { return t.Type == WorldGen.WorldGenTile.TileType.Water; }, int.MaxValue);
		List<List<WorldGen.WorldGenTile>> actualLakes = new List<List<WorldGen.WorldGenTile>>();
		foreach ( List<WorldGen.WorldGenTile> l in _waterBodies )
        {
			if (l.Count <= 3)
			{
				foreach (WorldGen.WorldGenTile t in l)
				{
					t.Type = WorldGen.WorldGenTile.TileType.Dirt;
				}
			}
			else
			{
				actualLakes.Add(l);
			}
		}
		_waterBodies = actualLakes;
	}
	
	void SpawnOres()
    {
		// Ore can only replace tiles that are not cave tiles, not plain dirt and not in the
		// starting room.
		_availableTileForOre = new HashSet<WorldGen.WorldGenTile>(_mapData.TilesFlat.Where((t) => { return !(_caveTiles.Contains(t) || t.Type == WorldGen.WorldGenTile.TileType.Dirt || _startingRoom.Tiles.Contains(t)); }));
		if (SpawnResourceList != null)
        {
			foreach (var resource in SpawnResourceList)
			{
				SpawnTileResource(resource.TileType, resource.NoiseScale, resource.minDistribution, resource.maxDistribution);
			}
		}
	}

	/// <summary>
	/// Creates the noise object once and reseeds it on each call, with a random offset from -50 to
	/// 49, so each resource gets its own pattern.
	/// </summary>
	void SpawnTileResource(WorldGen.WorldGenTile.TileType tileType, float noiseScale, float minDistribution, float maxDistribution)
    {
		if (_oreNoise == null)
		{
			_oreNoise = new FastNoise(1337);
			_oreNoise.SetNoiseType(FastNoise.NoiseType.SimplexFractal);
			_oreNoise.SetFrequency(2f);
			_oreNoise.SetFractalOctaves(2);
		}

		_oreNoise.SetSeed(_seed + UnityEngine.Random.Range(-50, 50));
		float tileScale = noiseScale * _mapData.Size.x;   // Larger the number the less distrubuted the ores are

		List<WorldGen.WorldGenTile> tilesToRemove = new List<WorldGen.WorldGenTile>();
		// The threshold rises from `minDistribution` at the start room toward `maxDistribution` at
		// half the map width. At width 200, a tile 50 away gets 0.5 and a threshold midway between
		// the two; with max above min, ore thins out near the edges.
		foreach (WorldGen.WorldGenTile t in _availableTileForOre)
		{
			// Calculate distance from the center of the starting room
			float distance = Vector2.Distance(_startingRoom.Center, t.WorldPosition);

			// Normalize distance to a value between 0 and 1, for example, using the max distance within the map
			float normalizedDistance = Mathf.Clamp01(distance / (_mapData.Size.x * 0.5f)); // Assuming half the map size is a reasonable max distance

			// Lerp noise threshold based on distance
			float threshold = Mathf.Lerp(minDistribution, maxDistribution, normalizedDistance);

			// Get the noise value at the tile's position
			float noiseValue = _oreNoise.GetNoise(t.X / tileScale, t.Y / tileScale);

			if (noiseValue > threshold)
			{
				t.Type = tileType;
				tilesToRemove.Add(t);
			}
		}
		// Claimed tiles leave the pool after the loop, because removing them from the set during
		// its own enumeration would throw.
		_availableTileForOre.RemoveWhere((t) => { return tilesToRemove.Contains(t); });
	}

	/// <summary>
	/// Rooms are stamped first, then hallways, then walls around all floor, and damage comes last;
	/// `_facilityTiles` collects every tile touched so the damage pass can reach them.
	/// </summary>
	void GenerateFacility()
	{
		_facilityTiles = new List<WorldGen.WorldGenTile>();
		SpawnRandomRooms();

		foreach (var room in _rooms)
		{
			room.Apply(_mapData, 0, 1, 0, false, false);
			_facilityTiles.AddRange(room.Tiles);
		}

		GenerateRoomConnections();
		foreach (var hallway in _hallways)
		{
			hallway.Apply(_mapData, _rooms);
			_facilityTiles.AddRange(hallway.Tiles);
		}

		BuildWalls();
		ApplyFacilityDamage();
	}

	void BuildWalls()
    {
		// Create walls around the hall floor tiles
		WorldGen.WorldGenTile[,] tiles = _mapData.Tiles;
		int width = tiles.GetLength(0);
		int height = tiles.GetLength(1);

		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				WorldGen.WorldGenTile t = tiles[x, y];
				// For each floor tile, any of its eight neighbours that is neither floor nor wall
				// becomes wall and is recorded once. Water and solid dirt are overwritten too.
				if (t.Type == WorldGen.WorldGenTile.TileType.HallFloor)
				{
					if (t.North != null)
					{
						if (t.North.Type != WorldGen.WorldGenTile.TileType.HallFloor && t.North.Type != WorldGen.WorldGenTile.TileType.MetalWall)
						{
							t.North.Type = WorldGen.WorldGenTile.TileType.MetalWall;
							_facilityTiles.Add(t.North);
						}
					}
					if (t.NorthEast != null)
					{
						if (t.NorthEast.Type != WorldGen.WorldGenTile.TileType.HallFloor && t.NorthEast.Type != WorldGen.WorldGenTile.TileType.MetalWall)
						{
							t.NorthEast.Type = WorldGen.WorldGenTile.TileType.MetalWall;
							_facilityTiles.Add(t.NorthEast);
						}
					}
					if (t.NorthWest != null)
					{
						if (t.NorthWest.Type != WorldGen.WorldGenTile.TileType.HallFloor && t.NorthWest.Type != WorldGen.WorldGenTile.TileType.MetalWall)
						{
							t.NorthWest.Type = WorldGen.WorldGenTile.TileType.MetalWall;
							_facilityTiles.Add(t.NorthWest);
						}
					}
					if (t.East != null)
					{
						if (t.East.Type != WorldGen.WorldGenTile.TileType.HallFloor && t.East.Type != WorldGen.WorldGenTile.TileType.MetalWall)
						{
							t.East.Type = WorldGen.WorldGenTile.TileType.MetalWall;
							_facilityTiles.Add(t.East);
						}
					}
					if (t.South != null)
					{
						if (t.South.Type != WorldGen.WorldGenTile.TileType.HallFloor && t.South.Type != WorldGen.WorldGenTile.TileType.MetalWall)
						{
							t.South.Type = WorldGen.WorldGenTile.TileType.MetalWall;
							_facilityTiles.Add(t.South);
						}
					}
					if (t.SouthEast != null)
					{
						if (t.SouthEast.Type != WorldGen.WorldGenTile.TileType.HallFloor && t.SouthEast.Type != WorldGen.WorldGenTile.TileType.MetalWall)
						{
							t.SouthEast.Type = WorldGen.WorldGenTile.TileType.MetalWall;
							_facilityTiles.Add(t.SouthEast);
						}
					}
					if (t.SouthWest != null)
					{
						if (t.SouthWest.Type != WorldGen.WorldGenTile.TileType.HallFloor && t.SouthWest.Type != WorldGen.WorldGenTile.TileType.MetalWall)
						{
							t.SouthWest.Type = WorldGen.WorldGenTile.TileType.MetalWall;
							_facilityTiles.Add(t.SouthWest);
						}
					}
					if (t.West != null)
					{
						if (t.West.Type != WorldGen.WorldGenTile.TileType.HallFloor && t.West.Type != WorldGen.WorldGenTile.TileType.MetalWall)
						{
							t.West.Type = WorldGen.WorldGenTile.TileType.MetalWall;
							_facilityTiles.Add(t.West);
						}
					}
				}
			}
		}
	}

	void ApplyFacilityDamage()
    {
		float damageChance = 0.30f;
		float damageChance2 = 0.35f;
		float grassChance = 0.15f; // 15% > Grass   85% > Destroy
		float caveMultiplier = 1.20f;

		// One random roll per tile drives both the damage test and the dirt-versus-damaged choice
		// for walls.
		foreach (var t in _facilityTiles)
		{
			float rand = UnityEngine.Random.value;
			if (t.Type == WorldGen.WorldGenTile.TileType.HallFloor)
			{
				if (_caveTiles.Contains(t))
				{
					// Cave floor decays to open dirt at 36% (0.30 × 1.2); floor outside caves
					// turns to solid dirt at 30%.
					if (rand < damageChance * caveMultiplier)
					{
						// Grass builds up near the roots of missing walls..
						t.Type = WorldGen.WorldGenTile.TileType.Dirt;
					}
				}
				else
				{
					if (rand < damageChance)
					{
						t.Type = WorldGen.WorldGenTile.TileType.DirtSolid;
					}
				}
			}
			if ( t.Type == WorldGen.WorldGenTile.TileType.MetalWall)
			{
				if (_caveTiles.Contains(t))
				{
					// A cave wall is hit at 42%. Rolls below 0.15 give dirt and rolls from 0.15 to
					// 0.42 give a damaged wall; outside caves the damaged band ends at 0.35.
					if (rand < damageChance2 * caveMultiplier)
					{
						// Grass builds up near the roots of missing walls..

						t.Type = rand < grassChance ? WorldGen.WorldGenTile.TileType.Dirt : WorldGen.WorldGenTile.TileType.MetalWallDamaged;
					}
				}
				else
				{
					if (rand < damageChance2)
					{
						t.Type = rand < grassChance ? WorldGen.WorldGenTile.TileType.Dirt : WorldGen.WorldGenTile.TileType.MetalWallDamaged;
					}
				}
			}
		}

		SmoothDamage();
	}
	
	/// <summary>
	/// A single in-place pass in grid order, so changes to earlier tiles affect neighbour counts
	/// for later ones. Each tile's second test reads the type that its first test may just have
	/// set.
	/// </summary>
	void SmoothDamage()
    {
		for (int x = 0; x < _mapData.Size.x; x++)
		{
			for (int y = 0; y < _mapData.Size.y; y++)
			{
				WorldGen.WorldGenTile t = _mapData[x, y];
				if (t.Type == WorldGen.WorldGenTile.TileType.MetalWall)
				{
					// Isolated wall pieces, with fewer than two wall neighbours, become damaged
					// walls.
					if (t.NumNeighborsOf(_mapData.Tiles, WorldGen.WorldGenTile.TileType.MetalWall) < 2)
					{
						t.Type = WorldGen.WorldGenTile.TileType.MetalWallDamaged;
					}
				}
				else if (t.Type == WorldGen.WorldGenTile.TileType.Dirt)
				{
					// Dirt that was wall (a facility tile that is not room or hallway floor) and
					// now sits among two or more walls is rebuilt as wall.
					if (IsRoomOrHallwayFloorTile(t) == false && _facilityTiles.Contains(t) && t.NumNeighborsOf(_mapData.Tiles, WorldGen.WorldGenTile.TileType.MetalWall) > 1)
					{
						t.Type = WorldGen.WorldGenTile.TileType.MetalWall;
					}
				}

				if (t.Type == WorldGen.WorldGenTile.TileType.HallFloor)
				{
					// Floor with fewer than four floor neighbours becomes dirt; dirt on room or
					// hallway floor with more than five floor neighbours is refilled.
					if (t.NumNeighborsOf(_mapData.Tiles, WorldGen.WorldGenTile.TileType.HallFloor) < 4)
					{
						t.Type = WorldGen.WorldGenTile.TileType.Dirt;
					}
				}
				else if (t.Type == WorldGen.WorldGenTile.TileType.Dirt)
				{
					if (IsRoomOrHallwayFloorTile(t) && t.NumNeighborsOf(_mapData.Tiles, WorldGen.WorldGenTile.TileType.HallFloor) > 5)
					{
						t.Type = WorldGen.WorldGenTile.TileType.HallFloor;
					}
				}
			}
		}
	}

	void SpawnItemChests()
	{
		List<GameData> itemChestTypes = new List<GameData>();
		itemChestTypes.Add(GameManager.Instance.GameDataDB.FindGameData("organics_cannister"));
		itemChestTypes.Add(GameManager.Instance.GameDataDB.FindGameData("tech_cannister"));
		itemChestTypes.Add(GameManager.Instance.GameDataDB.FindGameData("minerals_cannister"));
		itemChestTypes.Add(GameManager.Instance.GameDataDB.FindGameData("food_cannister"));

		List<WorldGen.WorldGenTile> itemChestTiles = new List<WorldGen.WorldGenTile>();
		// At width 200 this is 24 chests of each of the four types.
		int chestCount = Mathf.RoundToInt(_itemChestCountMultiplier * (_mapData.Size.x / 100f));
		// Counted against `totalCounter` per chest type: after 2000 draws, the chest and spacing
		// collisions are no longer rejected. The starting-room and tile-type checks still apply.
		int minDistanceFromOtherContainers = 2000;
		int maxDistance = _minItemChestDistance;
		List<WorldGen.WorldGenTile.TileType> chestTypes = new List<WorldGen.WorldGenTile.TileType> { WorldGen.WorldGenTile.TileType.Dirt, WorldGen.WorldGenTile.TileType.DirtSolid, WorldGen.WorldGenTile.TileType.IronOre, WorldGen.WorldGenTile.TileType.Coal, WorldGen.WorldGenTile.TileType.CopperOre };

		foreach (GameData itemChestItem in itemChestTypes)
		{
			int totalCounter = 0;
			int i = 0;
			while (i < chestCount)
			{
				// Draws exclude the outermost row and column, because Unity's integer `Range`
				// upper bound is exclusive.
				int x = UnityEngine.Random.Range(1, _mapData.Size.x - 1);
				int y = UnityEngine.Random.Range(1, _mapData.Size.y - 1);
				WorldGen.WorldGenTile t = _mapData[x, y];
				totalCounter++;

				if (_startingRoom.Tiles.Contains(t))
				{
					continue;
				}

				if (chestTypes.Contains(t.Type) == false)
				{
					continue;
				}

				bool chestCollision = false;
				foreach (var itemChest in itemChestTypes)
				{
					if (t.HasEntity(itemChest.Name))
					{
						chestCollision = true;
						break;
					}
				}
				if (chestCollision && totalCounter < minDistanceFromOtherContainers)
				{
					continue;
				}

				// `itemChestTiles` is shared across all types, so spacing holds between chests of
				// different types too.
				foreach (WorldGen.WorldGenTile otherTile in itemChestTiles)
				{
					if (IntVec2.Distance(new IntVec2(t.X, t.Y), new IntVec2(otherTile.X, otherTile.Y)) < maxDistance)
					{
						chestCollision = true;
						break;
					}
				}
				if (chestCollision && totalCounter < minDistanceFromOtherContainers)
				{
					continue;
				}

				t.AddEntity(itemChestItem.Name, Enums.EFacingDirection.North);
				itemChestTiles.Add(t);
				i++;
			}
		}
	}

	void SpawnThermalVents()
    {
		// At width 200 this is 8 vents, placed at least 4 tiles in from the edge and 10 tiles
		// apart.
		int thermalVentsToSpawn = (int)(_mapData.Size.x * 0.04f);
		int spawnedAmount = 0;
		int ventMaxDistance = 10;
		List<WorldGen.WorldGenTile> thermalVents = new List<WorldGen.WorldGenTile>();

		while (spawnedAmount < thermalVentsToSpawn)
		{
			int x = UnityEngine.Random.Range(4, _mapData.Size.x - 4);
			int y = UnityEngine.Random.Range(4, _mapData.Size.y - 4);
			WorldGen.WorldGenTile t = _mapData[x, y];
			if (t != null)
			{
				if (_facilityTiles.Contains(t))
                {
					continue;
				}

				bool collision = false;
				foreach (WorldGen.WorldGenTile otherTile in thermalVents)
				{
					if (IntVec2.Distance(new IntVec2(t.X, t.Y), new IntVec2(otherTile.X, otherTile.Y)) < ventMaxDistance)
					{
						collision = true;
						break;
					}
				}
				if (collision)
				{
					continue;
				}

				// Tiles that are not dirt are skipped without counting, and the loop keeps drawing
				// until the quota is met.
				if (t.Type == WorldGen.WorldGenTile.TileType.Dirt || t.Type == WorldGen.WorldGenTile.TileType.DirtSolid)
				{
					t.Type = WorldGen.WorldGenTile.TileType.ThermalVent;
					thermalVents.Add(t);
					spawnedAmount++;
				}
			}
		}
	}

	void SpawnHarvestables()
    {
		SpawnHarvestable(25, "cs_harvestable_arrowhead_fungus");
		SpawnHarvestable(25, "cs_harvestable_wild_potatoes");
	}

	/// <summary>
	/// Makes up to 500 random draws from cave tiles and may place fewer than `numToSpawn`. Only
	/// plain dirt without the same harvestable qualifies, so one tile can hold both kinds.
	/// </summary>
	void SpawnHarvestable(int numToSpawn, string harvestableId)
    {
		int maxChecks = 500;
		while (numToSpawn > 0 && maxChecks > 0)
		{
			maxChecks--;
			int t = UnityEngine.Random.Range(0, _caveTiles.Count);
			WorldGen.WorldGenTile tile = _caveTiles[t];

			if (tile.Type == WorldGen.WorldGenTile.TileType.Water || tile.Type != WorldGen.WorldGenTile.TileType.Dirt)
			{
				continue;
			}
			if (tile.HasEntity(harvestableId))
            {
				continue;
            }

			_caveTiles[t].AddEntity(harvestableId, Enums.EFacingDirection.North);
			numToSpawn--;
		}
	}

	/// <summary>
	/// Counts how many of the eight neighbours appear in `_facilityTiles`; null neighbours do not
	/// match.
	/// </summary>
	int NeighborDamageMatchCount(WorldGen.WorldGenTile t)
    {
		int res = 0;

		if (_facilityTiles.Contains(t.North))
			res++;

		if (_facilityTiles.Contains(t.NorthEast))
			res++;

		if (_facilityTiles.Contains(t.East))
			res++;

		if (_facilityTiles.Contains(t.SouthEast))
			res++;

		if (_facilityTiles.Contains(t.South))
			res++;

		if (_facilityTiles.Contains(t.SouthWest))
			res++;

		if (_facilityTiles.Contains(t.West))
			res++;

		if (_facilityTiles.Contains(t.NorthWest))
			res++;

		return res;
	}

	/// <summary>
	/// Linear search by reference over every room's tiles, then every hallway's tiles.
	/// </summary>
	bool IsRoomOrHallwayFloorTile(WorldGen.WorldGenTile checkTile)
	{
		foreach (var room in _rooms)
		{
			foreach (WorldGen.WorldGenTile tile in room.Tiles)
			{
				if (tile == checkTile)
				{
					return true;
				}
			}
		}
		foreach (var hallway in _hallways)
		{
			foreach (WorldGen.WorldGenTile tile in hallway.Tiles)
			{
				if (tile == checkTile)
				{
					return true;
				}
			}
		}
		return false;
	}

	void SpawnRandomRooms()
	{
		float wDiv100 = _mapData.Size.x / 100f;

		// Unity's integer `Range` excludes its upper bound, so the `+ 1` makes the rounded maximum
		// reachable.
		_rooms = new WorldGenRoom[UnityEngine.Random.Range(Mathf.RoundToInt(_minRooms * wDiv100), Mathf.RoundToInt(_maxRooms * wDiv100) + 1)];
		int r = 0;
		int attempts = 0;

		while (r < _rooms.Length)
		{
			int w = UnityEngine.Random.Range(_minRoomSize, _maxRoomSize);
			int h = UnityEngine.Random.Range(_minRoomSize, _maxRoomSize);
			int x = UnityEngine.Random.Range(1, _mapData.Size.x - 1);
			int y = UnityEngine.Random.Range(1, _mapData.Size.y - 1);
			WorldGenRoom tNewRoom = new WorldGenRoom(x, y, w, h, WorldGen.WorldGenTile.TileType.HallFloor);

			// Stop room checking if out of bounds
			if (tNewRoom.RoomOutOfMap(_mapData.Size.x, _mapData.Size.y))
			{
				continue;
			}

			// Check for any room collisions that we have already spawned in
			bool hadCollision = false;
			if (r > 0)
			{
				for (int i = r - 1; i >= 0; i--)
				{
					if (tNewRoom.Overlaps(0, _rooms[i].Rect))
					{
						hadCollision = true;
						break;
					}
				}
				if (hadCollision)
				{
					continue;
				}
			}
			_rooms[r] = tNewRoom;
			r++;
			attempts++;
		}
	}

	/// <summary>
	/// Adds one hallway per room to its nearest other room, so there are as many hallways as rooms,
	/// and two rooms that are each other's nearest get two hallways.
	/// </summary>
	void GenerateRoomConnections()
    {
		_hallways = new List<WorldGenHallway>();

        foreach( WorldGenRoom room in _rooms)
        {
			WorldGenRoom closestRoom = GetClosestRoomFrom(room);
			_hallways.Add(new WorldGenHallway(_mapData, _rooms, room, closestRoom));
		}

		return;
	}

	/// <summary>
	/// Walks from the start centre one tile at a time, x first and then y, laying floor. Outside
	/// both rooms it puts walls on the two sides across the direction of travel, and it stops once
	/// y matches the end centre.
	/// </summary>
	void GenerateHallway(WorldGenRoom startRoom, WorldGenRoom endRoom)
	{
		// Connect the rooms with a hallway
		Vector2 currentPoint = startRoom.Center;

		while (true)
		{
			_mapData[(int)currentPoint.x, (int)currentPoint.y].Type = WorldGen.WorldGenTile.TileType.HallFloor;

			if ((int)currentPoint.x != (int)endRoom.Center.x)
			{
				currentPoint.x += (currentPoint.x > endRoom.Center.x) ? -1 : 1;
				if (!startRoom.Rect.Contains(currentPoint) && !endRoom.Rect.Contains(currentPoint))
				{
					_mapData[(int)currentPoint.x, (int)currentPoint.y + 1].Type = WorldGen.WorldGenTile.TileType.MetalWall;
					_mapData[(int)currentPoint.x, (int)currentPoint.y - 1].Type = WorldGen.WorldGenTile.TileType.MetalWall;
				}
			}
			else
			{
				currentPoint.y += (currentPoint.y > endRoom.Center.y) ? -1 : 1;
				if (!startRoom.Rect.Contains(currentPoint) && !endRoom.Rect.Contains(currentPoint))
				{
					_mapData[(int)currentPoint.x + 1, (int)currentPoint.y].Type = WorldGen.WorldGenTile.TileType.MetalWall;
					_mapData[(int)currentPoint.x - 1, (int)currentPoint.y].Type = WorldGen.WorldGenTile.TileType.MetalWall;
				}
				if ((int)currentPoint.y == (int)endRoom.Center.y)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Nearest by distance between rectangle centres; returns null when no other room exists.
	/// </summary>
	WorldGenRoom GetClosestRoomFrom(WorldGenRoom room)
	{
		float closestDistance = float.MaxValue;
		WorldGenRoom closestRoom = null;

		foreach (var otherRoom in _rooms)
		{
			if (otherRoom == room) continue;

			var distance = Vector2.Distance(otherRoom.Rect.center, room.Rect.center);
			if (distance < closestDistance)
			{
				closestDistance = distance;
				closestRoom = otherRoom;
			}
		}

		return closestRoom;
	}
}
