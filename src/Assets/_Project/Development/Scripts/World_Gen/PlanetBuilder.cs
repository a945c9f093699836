/*
 * Builds a planet's surface data on a grid of PlanetMapTile objects from seeded simplex noise.
 * Build gives every tile a height, temperature and moisture, sorts them into heat and moisture
 * bands, and looks up a base biome sector; it then groups water and land, carves rivers down from
 * mountain tiles, attaches GDPlanetBiome records and picks a starting facility tile. Each step
 * reads or overwrites the BiomeType left by the steps before it, so their order in Build matters.
 * SpawnResources runs afterwards, and the save methods keep only river start tiles, rebuilding
 * each river through RiverData on load.
 */
using UnityEngine;
using System;
using System.Linq;
using MF.Core;
using Map = PlanetMap;
using System.Collections.Generic;
using System.Xml;


public class PlanetBuilder{

    private PlanetMap _map;
    /// <summary>
    /// Height, detail, heat and moisture each have their own FastNoise; the constructor gives all
    /// four the fixed seed 1337, and Build reseeds them with the game seed.
    /// </summary>
    private FastNoise heightNoise;
    private FastNoise heightDetailNoise;
    /// <summary>
    /// Build sets this to the map width, so both height samples map one full map width onto one
    /// turn of the wrapping circle.
    /// </summary>
    private float heightNoiseScale;
	
	private FastNoise heatNoise;
	private FastNoise moistureNoise;

    /// <summary>
    /// Passed to every RiverData.Generate call, both when generating and when rebuilding rivers on
    /// load.
    /// </summary>
    private int maxRiverLenth = 100;

    /// <summary>
    /// Filled by GenerateWaterBodies; a group of more than 300 tiles is treated as ocean and a
    /// smaller one as a lake.
    /// </summary>
    private List<List<PlanetMapTile>> _waterGroups;
    private List<List<PlanetMapTile>> _landGroups;
	/// <summary>
	/// Filled as GenerateTileData finds mountain tiles, and used by GenerateRivers as the pool of
	/// river start points.
	/// </summary>
	private List<PlanetMapTile> _mountainTiles;
	/// <summary>
	/// Set by SpawnStartingBase or restored in OnLoadGame; while it is non-null SpawnStartingBase
	/// does nothing.
	/// </summary>
	private PlanetMapTile _facilityTile;
    private List<RiverData> _riversList;
	
	private Dictionary<string, GDPlanetBiome> _biomeList;
	
	
	/// <summary>
	/// InitBiomeLookup runs here and reads GM.DB, so the game database must be loaded before a
	/// builder is constructed.
	/// </summary>
	public PlanetBuilder() {
        heightNoise = new FastNoise(1337);
        heightNoise.SetNoiseType(FastNoise.NoiseType.SimplexFractal);

        heightDetailNoise = new FastNoise(1337);
        heightDetailNoise.SetNoiseType(FastNoise.NoiseType.SimplexFractal);

        heatNoise = new FastNoise(1337);
        heatNoise.SetNoiseType(FastNoise.NoiseType.SimplexFractal);

        moistureNoise = new FastNoise(1337);
        moistureNoise.SetNoiseType(FastNoise.NoiseType.SimplexFractal);

		_mountainTiles = new List<PlanetMapTile>();
        _waterGroups = new List<List<PlanetMapTile>>();
        _landGroups = new List<List<PlanetMapTile>>();
        _riversList = new List<RiverData>();
		
		
		InitBiomeLookup();
	}

    /// <summary>
    /// Order matters: water bodies replace sector types from the tile loop, rivers then replace
    /// sector types along their paths, AssignBiomes needs those final types, and SpawnStartingBase
    /// needs tiles that already have a Biome.
    /// </summary>
    public void Build(GDPlanetMapSettings settings, PlanetMap map) {
        _map = map;

        // All four noise generators share the game seed, so the same seed and settings give the
        // same height, heat and moisture fields.
        int seed = MF.Core.GM.WorldMgr.GameSeedValue;

        heightNoise.SetFrequency(GM.PlanetMap.Settings.heightFrequency);
        heightNoise.SetFractalOctaves(GM.PlanetMap.Settings.heightOctaves);
        heightNoise.SetSeed(seed);

        heightDetailNoise.SetFrequency(GM.PlanetMap.Settings.heightDetailFrequency);
        heightDetailNoise.SetFractalOctaves(GM.PlanetMap.Settings.heightDetailOctaves);
        heightDetailNoise.SetSeed(seed);

        heightNoiseScale = map.MapIndexWidth;

		heatNoise.SetFrequency(GM.PlanetMap.Settings.HeatFrequency);
        heatNoise.SetFractalOctaves(GM.PlanetMap.Settings.HeatOctaves);
        heatNoise.SetSeed(seed);
		
		moistureNoise.SetFrequency(GM.PlanetMap.Settings.moistureFrequency);
        moistureNoise.SetFractalOctaves(GM.PlanetMap.Settings.moistureOctaves);
        moistureNoise.SetSeed(seed);

        // Null tiles are skipped, which leaves holes in the grid without any data.
        for (int x = 0; x < map.MapIndexWidth; x++) {
            for (int y = 0; y < map.MapIndexHeight; y++) {
                PlanetMapTile tile = map.GetTile(x, y);
                if (tile == null) {
                    continue;
                }
                GenerateTileData(tile);

				UpdateHeatTypeFromHeatValue(tile);
                UpdateMoistureTypeFromMoistureValue(tile);

                SetBaseBiomeSector(tile);
            }
        }

        GenerateWaterBodies();

        GenerateRivers();

        AssignBiomes();

        SpawnStartingBase();
    }
	
	
    
	#region Biomes
	
	/// <summary>
	/// Indexed [moisture, heat] by the enum ordinals; rows run from Dryest to Wettest and columns
	/// from Coldest to Hottest.
	/// </summary>
	private EBiomeSectorType[,] BiomeTable;
	/// <summary>
	/// Same 5x5 [moisture, heat] layout as BiomeTable, one display color per base sector.
	/// </summary>
	private Color[,] BiomeSectorColors;
    public Color[,] BiomeSectorColorsTable { get { return BiomeSectorColors; } }
	
	private int[] BiomeMinTemp;
	private int[] BiomeMaxTemp;
	
	/// <summary>
	/// Both lookups index the arrays by the EHeatType ordinal, so they assume the five values
	/// Coldest to Hottest map to 0 to 4.
	/// </summary>
	public int MinTempForBiome(EHeatType type){ return BiomeMinTemp[(int)type]; }
	public int MaxTempForBiome(EHeatType type){ return BiomeMaxTemp[(int)type]; }
	
	public List<RiverData> RiversList{ get { return _riversList; } }
	
	public PlanetMapTile FacilityTile{ get { return _facilityTile; } }

    public Dictionary<string, GDPlanetBiome> BiomeList { get { return _biomeList; } }

    #endregion


    #region Init

    /// <summary>
    /// Height must be set before the heat sample, because heat is lowered on land in proportion to
    /// height above water level.
    /// </summary>
    private void GenerateTileData(PlanetMapTile tile) {

        /* Height */
        float heightSample = NoiseHeightSample(heightNoise, _map.MapIndexWidth, tile.X, tile.Y);
        float blendedHeightSample = NoiseHeightSample(heightDetailNoise, heightNoiseScale, tile.X, tile.Y);
        // The detail sample is the hard-light source, so it decides whether the base height is
        // darkened or lightened; the result is rounded to three decimals.
        float tileHeight = (float)Math.Round(BlendHardLight(blendedHeightSample, heightSample), 3);
        tile.Height = tileHeight;

        // IsMountain is read right after Height is set, so mountain tiles are collected during the
        // tile loop in Build.
        if (tile.IsMountain)
        {
            _mountainTiles.Add(tile);
        }
		
        /* Heat */
		float heatSample = NoiseHeatSample(heatNoise, GM.PlanetMap.Settings.heatNoiseScale, tile.Height, tile.X, tile.Y, GM.PlanetMap.Settings.heatGradientPower);

        tile.Temperature = (float)Math.Round(heatSample, 3);


        /* Moisture */
        float moistureSample = NoiseMoistureSample(moistureNoise, GM.PlanetMap.Settings.moistureNoiseScale, tile.X, tile.Y);

        tile.Moisture = (float)Math.Round(moistureSample, 3);
    }

    /// <summary>
    /// Maps x onto a circle whose circumference is 1 (radius 1/(2π)), so noise wraps at the left
    /// and right edges while y runs straight along z. Example: x = scale/4 gives s = 0.25, cos(π/2)
    /// = 0 and sin(π/2) = 1, so the sample point is (0, 0.159, y/scale). x = 0 and x = scale hit
    /// the same point.
    /// </summary>
    private float NoiseHeightSample(FastNoise noise, float scale, float x, float y) {
        float s = x / (float)scale;
        float t = y / (float)scale;

        float minx = 0.0f;
        float maxx = 1.0f;
        float miny = 0.0f;
        float maxy = 1.0f;

        float dx = maxx - minx;
        float dy = maxy - miny;

        float xp = minx + Mathf.Cos(s * 2 * Mathf.PI) * dx / (2 * Mathf.PI);
        float yp = miny + Mathf.Sin(s * 2 * Mathf.PI) * dy / (2 * Mathf.PI);
        float zp = t;

        // Noise value is between -1 and 1. Move it to 0 to 2 by adding one, them move it to 0 to 1 by dividing by two.
        return (noise.GetNoise(xp, yp, zp) + 1) / 2;
    }

    /// <summary>
    /// The noise part gives 0 to 0.5. A latitude gradient then scales it toward cold at the top and
    /// bottom rows and hot in the middle, and land above water level is cooled more the higher it
    /// lies.
    /// </summary>
    private float NoiseHeatSample(FastNoise noise, float scale, float tileHeight, float x, float y, float gradientPower) {

        float s = x / (float)_map.MapIndexWidth;
        float v = y / (float)_map.MapIndexHeight;

        float minx = 0.0f;
        float maxx = 1.0f;
        float miny = 0.0f;
        float maxy = 1.0f;

        float dx = maxx - minx;
        float dy = maxy - miny;

        float xp = minx + Mathf.Cos(s * 2 * Mathf.PI) * dx / (2 * Mathf.PI);
        float yp = miny + Mathf.Sin(s * 2 * Mathf.PI) * dy / (2 * Mathf.PI);
        float zp = v;

        // The noise is wrapped like the height sample but multiplied by scale, then remapped to
        // 0..1 and halved, giving 0 to 0.5.
        float temp = (noise.GetNoise(xp * scale, yp * scale, zp * scale) + 1) / 2 * 0.5f;


        /* Gradient */
        yp = v < 0.5f ? v * 2 : 1 - (v - 0.5f) * 2;
        // The triangle is 1 at the middle row and 0 at both edges; for example v = 0.25 gives 0.5.
        // Raising it to gradientPower sharpens or flattens the falloff.
        yp = Mathf.Clamp01(Mathf.Pow(yp, gradientPower));


        /* Blend */
        temp = BlendHardLight(yp, temp);


        /* Height Attributes */
        if (tileHeight > GM.PlanetMap.Settings.waterLevel) {
            float heatReduction = 0;
            // Normalizes height above water to 0..1; for example with water level 0.4, a height of
            // 0.7 gives 0.3 / 0.6 = 0.5.
            float heightRange = (tileHeight - GM.PlanetMap.Settings.waterLevel) / (1 - GM.PlanetMap.Settings.waterLevel);

            // Bands are checked from highest to lowest, so a tile falls into the first band whose
            // threshold it exceeds. Each band's factor multiplies the normalized height, so the
            // loss grows both by band and within it.
            if (heightRange > _map.Settings.heightMountains) {

                heatReduction = 0.5f * heightRange;

            } else if (heightRange > _map.Settings.heightHills) {

                heatReduction = 0.3f * heightRange;

            } else if (heightRange > _map.Settings.heightMidLands) {

                heatReduction = 0.15f * heightRange;

            } else {

                heatReduction = 0.06f * heightRange;
            }

            // Clamped so strong cooling can't push the temperature below 0.
            temp = Mathf.Clamp01(temp - heatReduction);
        }

        return temp;
    }

    /// <summary>
    /// Same horizontal wrap as the other samples, but no gradient or height term is applied, so
    /// moisture comes from noise alone in the 0..1 range.
    /// </summary>
    private float NoiseMoistureSample(FastNoise noise, float scale, float x, float y) {


        float s = x / (float)_map.MapIndexWidth;
        float v = y / (float)_map.MapIndexHeight;

        float minx = 0.0f;
        float maxx = 1.0f;
        float miny = 0.0f;
        float maxy = 1.0f;

        float dx = maxx - minx;
        float dy = maxy - miny;

        float xp = minx + Mathf.Cos(s * 2 * Mathf.PI) * dx / (2 * Mathf.PI);
        float yp = miny + Mathf.Sin(s * 2 * Mathf.PI) * dy / (2 * Mathf.PI);
        float zp = v;

        float moisture = (noise.GetNoise(xp * scale, yp * scale, zp * scale) + 1) / 2;


        return moisture;
    }

    /// <summary>
    /// The thresholds are checked in ascending order with a strict less-than, so they must ascend;
    /// a value equal to a threshold falls into the next warmer band.
    /// </summary>
    public void UpdateHeatTypeFromHeatValue(PlanetMapTile tile) {
		
		if (tile.Temperature < GM.PlanetMap.Settings.ColdestValue) {
            tile.HeatType = EHeatType.Coldest;
        } else if (tile.Temperature < GM.PlanetMap.Settings.ColdValue) {
            tile.HeatType = EHeatType.Cold;
        } else if (tile.Temperature < GM.PlanetMap.Settings.TNeutralValue) {
            tile.HeatType = EHeatType.Neutral;
        } else if (tile.Temperature < GM.PlanetMap.Settings.HotValue) {
            tile.HeatType = EHeatType.Hot;
        } else {
            tile.HeatType = EHeatType.Hottest;
        }
    }

    /// <summary>
    /// Same pattern as the heat bands: ascending thresholds, strict less-than, and anything at or
    /// above WetValue becomes Wettest.
    /// </summary>
    public void UpdateMoistureTypeFromMoistureValue(PlanetMapTile tile) {
		
		if (tile.Moisture < GM.PlanetMap.Settings.DryestValue) {
            tile.MoistureType = EMoistureType.Dryest;
        } else if (tile.Moisture < GM.PlanetMap.Settings.DryValue) {
            tile.MoistureType = EMoistureType.Dry;
        } else if (tile.Moisture < GM.PlanetMap.Settings.MNeutralValue) {
            tile.MoistureType = EMoistureType.Neutral;
        } else if (tile.Moisture < GM.PlanetMap.Settings.WetValue) {
            tile.MoistureType = EMoistureType.Wet;
        } else {
            tile.MoistureType = EMoistureType.Wettest;
        }
    }

    /// <summary>
    /// Hard-light blend of two 0..1 values: below 0.5 the source multiplies the target (2·Src·Dst),
    /// otherwise it screens it (1 − 2·(1−Src)·(1−Dst)). The result is clamped to 0..1; for example
    /// Src 0.25 and Dst 0.6 give 0.3.
    /// </summary>
    private float BlendHardLight(float Src, float Dst)
    {
        if (Src < 0.5f) {
            return Math.Max(Math.Min((Src * Dst * 2f), 1f), 0f);
        } else {
            return Math.Max(Math.Min((1f - ((1f - Src) * (1f - Dst) * 2f)), 1f), 0f);
        }
    }
	
	private void InitBiomeLookup(){
        /* Order of biomes to reach neighboring biomes: Temp/Height then Mositure */
		BiomeTable = new EBiomeSectorType[,]{

			// Temp ->	     Coldest						Cold							  Neutral							  Hot							  Hottest						 
			{ EBiomeSectorType.ColdestDryest, EBiomeSectorType.ColdDryest, EBiomeSectorType.NeutralDryest, EBiomeSectorType.HotDryest, EBiomeSectorType.HottestDryest}, // Dryest
			{ EBiomeSectorType.ColdestDry, EBiomeSectorType.ColdDry,	   EBiomeSectorType.NeutralDry,	   EBiomeSectorType.HotDry,	   EBiomeSectorType.HottestDry	   }, // Dry		
			{ EBiomeSectorType.ColdestNeutral, EBiomeSectorType.ColdNeutral,			EBiomeSectorType.NeutralNeutral,	 EBiomeSectorType.HotNeutral,  EBiomeSectorType.HottestNeutral },	// Neutral
			{ EBiomeSectorType.ColdestWet, EBiomeSectorType.ColdWet,		EBiomeSectorType.NeutralWet,	   EBiomeSectorType.HotWet,		 EBiomeSectorType.HottestWet		   },	// Wet
			{ EBiomeSectorType.ColdestWettest, EBiomeSectorType.ColdWettest, EBiomeSectorType.NeutralWettest, EBiomeSectorType.HotWettest, EBiomeSectorType.HottestWettest}	// Wettest
		};
		
		BiomeSectorColors = new Color[,] {
			{GenUtil.HexStrToColor("#eef1f1", 1f),	GenUtil.HexStrToColor("#7ebfac", 1f),	 GenUtil.HexStrToColor("#c0cd79", 1f),	 GenUtil.HexStrToColor("#c6a94f", 1f),	  GenUtil.HexStrToColor("#f1c04b", 1f)},
			{GenUtil.HexStrToColor("#d8e6e8", 1f),	GenUtil.HexStrToColor("#7bd1a4", 1f),	 GenUtil.HexStrToColor("#abcd78", 1f),	 GenUtil.HexStrToColor("#bccb3d", 1f),	  GenUtil.HexStrToColor("#e8e629", 1f)},
			{GenUtil.HexStrToColor("#eef1f1", 1f),	GenUtil.HexStrToColor("#57ad90", 1f),	 GenUtil.HexStrToColor("#57ad67", 1f),	 GenUtil.HexStrToColor("#69b92e", 1f),	  GenUtil.HexStrToColor("#83a400", 1f)},
			{GenUtil.HexStrToColor("#eef1f1", 1f),	GenUtil.HexStrToColor("#307b61", 1f),	 GenUtil.HexStrToColor("#3d925c", 1f),	 GenUtil.HexStrToColor("#4a9414", 1f),	  GenUtil.HexStrToColor("#006a00", 1f)},
			{GenUtil.HexStrToColor("#c3e7e6", 1f),	GenUtil.HexStrToColor("#016040", 1f),	 GenUtil.HexStrToColor("#286f42", 1f),	 GenUtil.HexStrToColor("#246b03", 1f),	  GenUtil.HexStrToColor("#003c00", 1f)}
		};
		
		// Per heat band, by EHeatType ordinal; neighboring bands share their edge values except
		// between Coldest and Cold.
		BiomeMinTemp = new int[] { -100, 0, 35, 75, 95};
		BiomeMaxTemp = new int[] { -20, 35, 75, 95, 130};
		
		List<GDPlanetBiome> gd = GM.DB.FindAllOfType<GDPlanetBiome>();
        _biomeList = new Dictionary<string, GDPlanetBiome>();
        // Keyed by biome Name; Dictionary.Add throws ArgumentException if two biome records share
        // a name.
        foreach (GDPlanetBiome b in gd) {
            _biomeList.Add(b.Name, b);
        }
    }
    #endregion


    #region Assign BiomeSectors and Biomes

    /// <summary>
    /// Runs in the tile loop once the heat and moisture types are set; later passes may replace the
    /// sector this sets.
    /// </summary>
    public void SetBaseBiomeSector(PlanetMapTile tile) {
		
		if (tile == null) {
            return;
        }
               
        /* Set by Heat and Moisture Type */
		tile.BiomeType = BiomeTable[(int)tile.MoistureType, (int)tile.HeatType];
		
		
        /* Override by Special Conditions */
		if (tile.Height > Singleton<GameManager>.Instance.PlanetMapData.Settings.mountainLevel) {
			tile.BiomeType = EBiomeSectorType.Mountain;
		}
    }

     /// <summary>
     /// Every biome whose SectorWeights contains the tile's sector is assigned in turn, so the last
     /// match in dictionary enumeration wins. With no match the tile's Biome is left as it was.
     /// </summary>
     public void AssignBiome(PlanetMapTile t) {

        if (t == null) {
            return;
        }

        foreach (GDPlanetBiome b in BiomeList.Values) {
            if (!b.SectorWeights.ContainsKey(t.BiomeType)) {
                continue;
            }
            t.Biome = b;
        }
    }

    public void AssignBiomes() {
		for (int i = 0; i < _map.MapIndexWidth; i++) {
            for (int j = 0; j < _map.MapIndexHeight; j++) {
                AssignBiome(_map.GetTile(i, j));
            }
        }
    }

    #endregion


    #region Water Bodies

    private void GenerateWaterBodies() {
        // Water groups are found first, then land groups are taken as everything not counted as
        // water.
        _waterGroups = FloodFill.FloodGroup(GM.PlanetMap.Tiles, arrayObj => { return arrayObj.Height < _map.Settings.waterLevel; }, arrayObj => { return arrayObj.IsWater; }, Int32.MaxValue);
        _landGroups = FloodFill.FloodGroup(GM.PlanetMap.Tiles, arrayObj => { return !arrayObj.IsWater; }, arrayObj => { return !arrayObj.IsWater; }, Int32.MaxValue);

        foreach (List<PlanetMapTile> pmt in _waterGroups) {
            foreach (PlanetMapTile t in pmt) {
                // The size test is on the whole group, so every tile of a group of more than 300
                // becomes ocean and every tile of a smaller one becomes a lake.
                if (pmt.Count > 300) {
                    /* Ocean */
                    if (t.HeatType == EHeatType.Coldest) {
                        t.BiomeType = EBiomeSectorType.OceanIce;
                    } else {
                        t.BiomeType = EBiomeSectorType.Ocean;
                        /* Place shore tiles around */
                        foreach (PlanetMapTile n in t.Neighbors) {
                            // Random.value lies in 0..1, so each check marks a dry neighbor as
                            // shore about 20% of the time; a land tile next to several water tiles
                            // is checked once per water tile, which raises its overall chance.
                            if (n == null || n.IsWater == true || n.hasRiver || UnityEngine.Random.value >= 0.2f) {
                                continue;
                            }
                            n.BiomeType = EBiomeSectorType.ShoreOcean;
                        }
                    }
                } else {
                    /* Lake */
                    if (t.HeatType == EHeatType.Coldest) {
                        t.BiomeType = EBiomeSectorType.FreshWaterIce;
                    } else {
                        t.BiomeType = EBiomeSectorType.FreshWater;
                        /* Place shore tiles around */
                        foreach (PlanetMapTile n in t.Neighbors) {
                            // Lakes use a slightly higher chance of about 22% per check for their
                            // shore tiles.
                            if (n == null || n.IsWater == true || n.hasRiver || UnityEngine.Random.value >= 0.22f) {
                                continue;
                            }
                            n.BiomeType = EBiomeSectorType.ShoreFreshWater;
                        }
                    }
                }
            }
        }
    }
    #endregion


    #region Start facility

    /// <summary>
    /// Searches only the largest land group. First throws InvalidOperationException if no land
    /// groups exist.
    /// </summary>
    private void SpawnStartingBase() {
        if (_facilityTile != null) {
            return;
        }

        // ToList copies the group, so the removals below leave _landGroups unchanged.
        List<PlanetMapTile> group = _landGroups.OrderByDescending(lg => lg.Count).First().ToList();
        while (group.Count > 0) {
            // Draws tiles at random without replacement, so each tile is tried at most once and
            // the loop ends when the copy is empty.
            int index = UnityEngine.Random.Range(0, group.Count);
            PlanetMapTile t = group[index];
            group.RemoveAt(index);
            if (t == null) {
                continue;
            }

            bool isValid = true;
            foreach (PlanetMapTile n in t.Neighbors) {
                // Every neighbor must exist, already have a Biome, and be dry, river-free and not
                // a mountain; a tile on the grid edge with a null neighbor is therefore rejected.
                if (n == null || n.Biome == null || n.IsWater || n.hasRiver || n.IsMountain) {
                    isValid = false;
                    break;
                }
            }

            // The tile itself must still hold the NeutralNeutral base sector, so water, shore,
            // river and mountain tiles never qualify.
            if (isValid == true && t.BiomeType == EBiomeSectorType.NeutralNeutral) {
                _facilityTile = t;
                break;
            }
        }

        // If no tile qualifies, no facility is set and the distance modifiers below are not
        // updated.
        if (_facilityTile == null) {
            return;
        }

        foreach (PlanetMapTile tile in GM.PlanetMap.TilesList) {
            tile.UpdateFacilityDistanceModifier(_facilityTile);
        }
    }

    #endregion


    #region Resources

    public void SpawnResources() {
        Debug.Log(this + " :: Spawning Resources...");

        // All resource positions share one list in this call, so the 3-unit spacing applies across
        // different resources as well as within one.
        List<GameData> resources = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDPlanetResource));
        List<Vector3> spawnedResources = new List<Vector3>();

        foreach (GDPlanetResource resource in resources) {
            // Names already recorded on the map are skipped, so calling this again only adds
            // resources not yet spawned.
            if (GM.PlanetMap.SpawnedResources.Contains(resource.Name)) {
                continue;
            }
            AddResource(resource, ref spawnedResources);
        }
    }

    /// <summary>
    /// Runs three depth tiers, with tier n using 1/(n+1) of the base count. Example: a 100x50 map
    /// with SpawnFrequency 0.01 gives targets of 50, 25 and 17 (16.67 rounded).
    /// </summary>
    private void AddResource(GDPlanetResource resource, ref List<Vector3> spawnedPositions) {
        if (_map == null) {
            Debug.LogError(this + " :: Error Spawning GDPlanetResource. Planet Map Data is Null!");
            return;
        }

        int maxTypes = 3;

        for (int type = 0; type < maxTypes; type++) {
            int count = Mathf.RoundToInt(_map.MapIndexWidth * _map.MapIndexHeight * (resource.SpawnFrequency / (type + 1)));
            // Each tier gets three random draws per target instance, so on crowded or unsuitable
            // maps a tier can end with fewer instances than its target.
            int iters = count * 3;
            int instanceCount = 0;
            int iterCount = 0;

            while (instanceCount < count && iterCount < iters) {
                // The tier index is cast to the depth enum; spawnDepth and deepDepth both start
                // from it and the switch may move one of them by one step.
                Enums.ESurfaceResDepth spawnDepth = (Enums.ESurfaceResDepth)type;
                Enums.ESurfaceResDepth deepDepth = (Enums.ESurfaceResDepth)type;

                int x = UnityEngine.Random.Range(0, _map.MapIndexWidth);
                int y = UnityEngine.Random.Range(0, _map.MapIndexHeight);

                PlanetMapTile tile = _map.GetTile(x, y);
                // Rejected draws count toward the attempt limit too.
                iterCount++;

                if (ValidResourcetile(tile, resource) == false || ValidResourceDistance(spawnedPositions, tile.WorldCoords3) == false) {
                    continue;
                }
                // A random chance from NumUtil may shift the spawn depth up one step or the deep
                // depth down one step, depending on the tier.
                switch (spawnDepth) {

                    case Enums.ESurfaceResDepth.Surface:
                        if (NumUtil.RandomChanceTriggerPercent(0.2f)) {
                            deepDepth = Enums.ESurfaceResDepth.SubSurface;
                        }
                        break;
                    case Enums.ESurfaceResDepth.SubSurface:
                        if (NumUtil.RandomChanceTriggerPercent(0.2f)) {
                            spawnDepth = Enums.ESurfaceResDepth.Surface;
                        }
                        if (NumUtil.RandomChanceTriggerPercent(0.2f)) {
                            deepDepth = Enums.ESurfaceResDepth.Deep;
                        }
                        break;
                    case Enums.ESurfaceResDepth.Deep:
                        if (NumUtil.RandomChanceTriggerPercent(0.2f)) {
                            spawnDepth = Enums.ESurfaceResDepth.SubSurface;
                        }
                        break;
                }

                ESurfaceResource r = resource.SpawnEntity(tile, spawnDepth, deepDepth);
                spawnedPositions.Add(tile.WorldCoords3);
                instanceCount++;
            }
        }

        // Recorded after all three tiers, even if some instances failed to place, so
        // SpawnResources won't try this resource again.
        GM.PlanetMap.AddSpawnedResource(resource.Name);
    }

    private bool ValidResourcetile(PlanetMapTile t, GDPlanetResource resource) {
        // The facility tile, tiles that already hold entities, and tiles next to any entity are
        // all refused.
        if (t == _facilityTile || t.Entities.Count > 0) {
            return false;
        }

        if (t.EntityCountInNeighboringTiles > 0) {
            return false;
        }

        // A null or empty AllowedBiomes list allows every biome.
        if (resource.AllowedBiomes != null && resource.AllowedBiomes.Length > 0) {
            if (!resource.AllowedBiomes.Contains(t.Biome.Name)) {
                return false;
            }
        }

        // Fresh water needs SpawnOnFreshWater and ocean needs SpawnOnOcean; water tiles with any
        // other sector type are not checked by either flag.
        if (t.IsWater) {
            if ((t.BiomeType == EBiomeSectorType.FreshWater || t.BiomeType == EBiomeSectorType.FreshWaterIce)) {
                if (!resource.SpawnOnFreshWater) {
                    return false;
                }
            }
            if (t.BiomeType == EBiomeSectorType.Ocean || t.BiomeType == EBiomeSectorType.OceanIce) {
                if (!resource.SpawnOnOcean) {
                    return false;
                }
            }
        } else {
            if (!resource.SpawnOnLand || t.IsMountain) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Linear scan: a position is refused if it lies within 3 world units of any earlier spawn.
    /// </summary>
    private bool ValidResourceDistance(List<Vector3> spawnedPositions, Vector3 position) {
        if (spawnedPositions.Count > 0) {
            for (int i = 0; i < spawnedPositions.Count; i++) {
                if (position == spawnedPositions[i]) {
                    return false;
                }
                if (Vector3.Distance(position, spawnedPositions[i]) < 3) {
                    return false;
                }
            }
        }

        return true;
    }

    #endregion


    #region Rivers

    /// <summary>
    /// Returns at once if rivers already exist, for example after a load, or if the tile loop found
    /// no mountains.
    /// </summary>
    private void GenerateRivers() {

        if (_riversList != null && _riversList.Count > 0) {
            return;
        }

        if (_mountainTiles == null || _mountainTiles.Count == 0) {
            return;
        }

        int generatedRivers = 0;
        int iters = 0;
        RiverData data = new RiverData();

        // Aims for 20 rivers but gives up after 1000 start attempts, so mountain maps with few
        // valid starts may get fewer.
        while (generatedRivers < 20 && iters < 1000) {
            iters++;

            int index = UnityEngine.Random.Range(0, _mountainTiles.Count);
            PlanetMapTile t = _mountainTiles[index];

            // Generate clears the river tiles first and Reset runs on failure, so the same
            // RiverData can be reused until a river succeeds.
            if (!data.Generate(t, maxRiverLenth)) {
                continue;
            }

            _riversList.Add(data);
            foreach (PlanetMapTile river in data.RiverTiles) {
                // Marking hasRiver here makes later attempts reject starts next to this river and
                // keeps new rivers from crossing it.
                river.hasRiver = true;
                river.BiomeType = EBiomeSectorType.River;
            }

            data = new RiverData();
            generatedRivers++;
        }
    }

    /// <summary>
    /// Null neighbors are ignored, so a tile whose non-null neighbors are all mountains returns
    /// true, as does a tile with no non-null neighbors.
    /// </summary>
    private bool SurroundedByMountains(PlanetMapTile tile) {
        if (tile == null) {
            return false;
        }

        foreach (PlanetMapTile n in tile.Neighbors) {
            if (n != null && n.IsMountain == false) {
                return false;
            }
        }

        return true;
    }

    #endregion


    #region Serializer

    public string RootNodeID() {
        return "planet_surf_builder";
    }

    /// <summary>
    /// Saves only each river's start tile as "x/y"; OnLoadGame rebuilds the path from that tile by
    /// running the same descent again.
    /// </summary>
    public void OnSaveGame(XmlWriter writer) {
        writer.WriteStartElement(RootNodeID());
        foreach (RiverData r in _riversList) {
            writer.WriteElementString("river_start", r.StartTile.X + "/" + r.StartTile.Y);
        }
        writer.WriteEndElement();
    }

    public void OnLoadGame(XmlNode node) {
        Debug.Log(this + " :: Loading Planet Map");

        if (node == null) {
            Debug.LogError(this + " :: Error Loading Save Game Data. Missing Root Node");
            return;
        }

        // Clears existing rivers so a load replaces them rather than adding to them.
        if (_riversList == null) {
            _riversList = new List<RiverData>();
        } else {
            _riversList.Clear();
        }

        // Sets the map here because OnLoadGame may run without Build.
        _map = GM.PlanetMap;

        // Matches river_start elements at any depth below the given node.
        XmlNodeList riverList = node.SelectNodes("descendant::river_start");
        foreach (XmlNode r in riverList) {
            string[] data = r.InnerXml.Split('/');
            if (data.Length != 2) {
                continue;
            }

            // int.Parse throws FormatException if either part is not a whole number.
            int x = int.Parse(data[0]);
            int y = int.Parse(data[1]);

            PlanetMapTile t = GM.PlanetMap.GetTile(x, y);
            if (t == null) {
                continue;
            }

            RiverData river = new RiverData();
            // Rebuilding relies on the loaded tiles having the same heights and river flags as
            // when the river was made, since the path is found again, not read from the save.
            river.Generate(t, maxRiverLenth);
            _riversList.Add(river);
        }

        // Restoring the facility tile makes a later SpawnStartingBase call return early instead of
        // picking a new tile.
        PlanetEntity f = GM.WorldMgr.FindFacilityEntity<PlanetEntity>("main_facility");
        if (f != null) {
            Debug.LogWarning(this + " :: Loaded Facility Tile.");
            _facilityTile = f.ActiveTile;
        }
    }

    #endregion
}

/// <summary>
/// Holds one river path: StartTile is the source, RiverTiles are the land tiles it flows through,
/// and EndTile is the water tile it reaches.
/// </summary>
public class RiverData {

    public PlanetMapTile StartTile;
    public PlanetMapTile EndTile;
    public List<PlanetMapTile> RiverTiles;

    public HexMapRiverRenderer RiverRenderer;

    public RiverData() {
        RiverTiles = new List<PlanetMapTile>();
    }

    /// <summary>
    /// Clears only RiverTiles; StartTile is cleared by Reset when an earlier attempt failed, so a
    /// fresh or failed RiverData is expected here.
    /// </summary>
    public bool Generate(PlanetMapTile startTile, int maxLength) {
        RiverTiles.Clear();

        bool valid = BuildRiver(startTile, maxLength);
        return valid;
    }

    private void Reset() {
        RiverTiles.Clear();
        StartTile = null;
        EndTile = null;
    }

    public void Destroy() {
        RiverTiles.Clear();
        StartTile = null;
        EndTile = null;
    }

    public bool ContainsTile(PlanetMapTile t) {

        if (t == null) {
            return false;
        }

        if (StartTile == t || EndTile == t || RiverTiles.Contains(t)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Recursive descent: each step moves to the lowest strictly lower neighbor until it reaches
    /// water. Because height drops at every step the path can't loop. Any failure on the way calls
    /// Reset, which throws away the whole river.
    /// </summary>
    private bool BuildRiver(PlanetMapTile fromTile, int maxLength) {

        if (fromTile != null) {
            // Any neighbor already marked hasRiver ends the attempt, which keeps rivers from
            // touching. Tiles of the river being built aren't marked yet, so they don't block it.
            foreach (PlanetMapTile n in fromTile.Neighbors) {
                if (n == null || n.hasRiver == false) {
                    continue;
                }

                Reset();
                return false;
            }
        }

        PlanetMapTile nextTile = NextRiverPoint(fromTile);
        if (nextTile == null) {
            Reset();
            return false;
        }

        // StartTile is only set while it is null, so it stays the first tile of the recursion.
        if (StartTile == null) {
            StartTile = fromTile;
        }

        // Land tiles join RiverTiles; the first water tile reached is stored only as EndTile.
        if (nextTile.IsWater == false) {
            RiverTiles.Add(nextTile);
            bool valid = BuildRiver(nextTile, maxLength - 1);
            // The inner call has already run Reset, so the failure is only passed back up.
            if (!valid) {
                return false;
            }
        } else {
            EndTile = nextTile;
        }
        return true;
    }

    /// <summary>
    /// Starting from the tile's own height means only strictly lower neighbors qualify; ties go to
    /// the first in Neighbors order, and null is returned at a local minimum.
    /// </summary>
    public PlanetMapTile NextRiverPoint(PlanetMapTile tile) {

        float lowestHeight = tile.Height;

        PlanetMapTile nextTile = null;

        foreach (PlanetMapTile t in tile.Neighbors) {

            // Rivers never flow into river, mountain or Coldest tiles.
            if (t == null || t.hasRiver || t.IsMountain || t.HeatType == EHeatType.Coldest) {
                continue;
            }

            if (t.Height < lowestHeight) {
                lowestHeight = t.Height;
                nextTile = t;
            }
        }

        return nextTile;
    }

    /// <summary>
    /// Creates the renderer object once, lifted 0.003 units so the river mesh sits just above the
    /// surface, and then rebuilds the mesh on every call.
    /// </summary>
    public void Render() {
        if (RiverRenderer == null) {
            GameObject go = new GameObject("River");
            go.transform.position = new Vector3(0, 0.003f, 0);
            go.layer = GLookup.CAMERA_LAYER_PLANET;
            RiverRenderer = go.AddComponent<HexMapRiverRenderer>();
            RiverRenderer.SetRiverData(this);
        }

        RiverRenderer.UpdateRiverMesh();
    }
}
