/*
 * Biome game data. On load it reads optional properties for texture index, colours, detail entity
 * IDs, speed multiplier, loot table names and sector weights, and keeps defaults when a property
 * is absent. The queries then consult the game database: mining needs a resolvable ore table,
 * scanning needs an unfound discovery item in the scan table, and the ore multiplier scales with
 * tile height above water.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MF.Core;

/// <summary>
/// Planet Biome GameData class.
/// </summary>
public class GDPlanetBiome : GameData
{
    public int TextureID { get; private set; }
    public Texture2D TileTexture { get; private set; }
    public Color TileColor { get; private set; }
    public Color MapColor { get; private set; }
    public string[] EntityDetailIDs { get; private set; }
    /// <summary>
    /// Stays null unless a sectors property exists.
    /// </summary>
    public Dictionary<EBiomeSectorType, float> SectorWeights;

    public float SpeedMultiplier = 1f; 

    public string ScanLootTable { get; private set; }
    public string OreLootTable { get; private set; }
    public string POILootTable { get; private set; }

    public override void OnLoaded()
    {
        base.OnLoaded();

        // Sector Weights
        if(HasPropertyValue("sectors"))
        {
            SectorWeights = new Dictionary<EBiomeSectorType, float>();
            LoadSectorWeights();
        }

        // Check/Store TextureID.
        if(HasPropertyValue ("tex_index"))
            TextureID = GetPropertyValue<int>("tex_index");

        if (HasPropertyValue("color"))
            TileColor = GenUtil.HexStrToColor(GetPropertyValue<string>("color"));

        if (HasPropertyValue("map_color"))
            MapColor = GenUtil.HexStrToColor(GetPropertyValue<string>("map_color"));

        if (HasPropertyValue("entity_details"))
            EntityDetailIDs = GetPropertyValue<string>("entity_details").CleanXmlStr().Split('/');


        if (HasPropertyValue("speed_mult"))
            SpeedMultiplier = GetPropertyValue<float>("speed_mult");

        if (HasPropertyValue("scan_loot"))
            ScanLootTable = GetPropertyValue<string>("scan_loot");

        if (HasPropertyValue("ore_loot"))
            OreLootTable = GetPropertyValue<string>("ore_loot");

        if (HasPropertyValue("poi_table"))
            POILootTable = GetPropertyValue<string>("poi_table");
    }

    public override Sprite SpriteIcon
    {
        get
        {
            // Check/Set Graphic.
            if (_spriteIcon == null)
            {
                // A failed lookup leaves the cache empty, so every access retries it and returns
                // the base icon in the meantime.
                _spriteIcon = GM.UIMgr.GetSprite("Biomes", "icon_Biome-" + TextureID);
                if (_spriteIcon == null)
                    return base.SpriteIcon;
            }

            return _spriteIcon;
        }
    }

    /// <summary>
    /// Parses rows like 'Type:2.5/Other:0.75', each a sector type name and a weight read in
    /// invariant culture, so a dot is the decimal point under any locale. Rows without exactly one
    /// colon are skipped silently. An unknown name, a bad number or a repeated type is logged, and
    /// that row is dropped.
    /// </summary>
    private void LoadSectorWeights()
    {
        string cleanStr = GetPropertyValue<string>("sectors").CleanXmlStr();

        // Get Rows
        string[] sectorLists = cleanStr.Split('/');

        // Cycle Rows.
        foreach (var sectorList in sectorLists)
        {
            // Skip if Row Empty.
            if (string.IsNullOrEmpty(sectorList))
                continue;

            // Cycle Cols.
            string[] sectors = sectorList.Split(':');

            if (sectors.Length == 2)
            {
                try
                {
                    EBiomeSectorType type = (EBiomeSectorType)Enum.Parse(typeof(EBiomeSectorType), sectors[0]);
                    float weight = float.Parse(sectors[1], System.Globalization.CultureInfo.InvariantCulture);

                    SectorWeights.Add(type, weight);
                }
                catch
                {
                    Debug.LogError(this + " :: Error Loading Sector Weight. ");
                }
            }
        }
    }

    public bool CanMine()
    {
        if (string.IsNullOrEmpty(OreLootTable) || GM.DB.FindDataByType<GDLootTable>(OreLootTable, false)  == null)
            return false;

        return true;
    }

    public float OreMultiplier(PlanetMapTile tile)
    {
        PlanetMap planet = GM.PlanetMap;

        // Mathf.Lerp clamps t to 0–1. With waterLevel 0.4, height 0.7 gives t 0.5 and a multiplier
        // of 1.0; heights at or below water give 0.5, and height 1 gives 1.5.
        return Mathf.Lerp(0.5f, 1.5f, (tile.Height - planet.Settings.waterLevel) / (1.0f - planet.Settings.waterLevel));
    }

    public bool AvailableToScan()
    {
        if (string.IsNullOrEmpty(ScanLootTable))
            return false;

        var lt = GM.DB.FindDataByType<GDLootTable>(ScanLootTable, false);
        if(lt == null)
            return false;

        bool ltHasScannableItems = false;
        // Items with no discovery entry are ignored; the first unfound one makes the biome
        // scannable.
        foreach (var item in lt.Items)
        {
            // Find Discovery item.
            var di = GM.DB.FindDataByType<GDDiscoveryItem>(item.ItemId, false);
            if (di == null)
                continue;

            // Has item been found??
            if (!GM.DiscoveryMgr.IsFound(di))
            {
                ltHasScannableItems = true;
                break;
            }
        }

        return ltHasScannableItems;
    }
}
