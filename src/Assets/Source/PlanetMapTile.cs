/*
 * Represents one hex cell of the planet map, holding its terrain values, biome, exploration state
 * and the planet entities placed on it. Each tile computes its hex and world coordinates from its
 * array index. It links itself into a six-slot neighbor array that is written both ways with
 * adjacent tiles, and it answers neighbor queries either from that array or from map lookups by
 * index. Setting Explored to true notifies the tile's entities and the CBExplored callback.
 * OnSaveGame and OnLoadGame write and read the same element names, and loading rebuilds entities
 * and places them back on the tile.
 */
using MF.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class PlanetMapTile : IFloodFillableGroups<PlanetMapTile>
{
    private static string LG_VALUE_EXPLORED = "explored";
    private static string LG_VALUE_BIOME = "biome";
    private static string LG_VALUE_BIOME_TYPE = "biome_t";
    private static string LG_VALUE_TEMP_VAL = "temp";
    private static string LG_VALUE_TEMP_TYPE = "temp_t";
    private static string LG_VALUE_MOIST_VAL = "moist";
    private static string LG_VALUE_MOIST_TYPE = "moist_t";
    private static string LG_VALUE_HEIGHT = "height";
    public PlanetMapTile(PlanetMap map, int x, int y)
    {
        _x = x;
        _y = y;
        _map = map;
        _neighbors = new PlanetMapTile[6];

        _hexCoords = HexCoords.FromArrayIndex(_x, _y);
        // Odd columns are shifted by half a row: x / 2 is integer division, so x * 0.5 - x / 2 is
        // 0.5 for odd x and 0 for even x. For x=3, y=2 this gives (4.5, 2.5 * 1.7320508 ≈ 4.33).
        _worldCoords = new Vector2(x * 1.5f, (y + x * 0.5f - x / 2) * 1.7320508f);
        _worldCoords3 = new Vector3(WorldCoords.x, 0, WorldCoords.y);
        _entities = new List<PlanetEntity>();

        // Only three directions are linked here. SetNeighbor also writes this tile into the other
        // tile's opposite slot and skips directions where no tile is returned, so the remaining
        // slots are filled only when a neighboring tile links to this one.
        SetNeighbor(EHexTileDir.SW, SouthWest);
        SetNeighbor(EHexTileDir.S, South);
        SetNeighbor(EHexTileDir.NW, NorthWest);

        // Stays at 1 until UpdateFacilityDistanceModifier is called.
        _facilityDistanceModifier = 1f;
    }

    /// <summary>
    /// Clears the explored callback so no subscriber is called or held after the tile is discarded;
    /// entities and neighbor links are left as they are.
    /// </summary>
    public void Destroy()
    {
        CBExplored = null;
    }

    public int X
    {
        get { return _x; }
    }

    public int Y
    {
        get { return _y; }
    }

    /// <summary>
    /// The flood-fill interface members expose the neighbor array and the array indices directly.
    /// </summary>
    public PlanetMapTile[] FFNeighbors()
    {
        return _neighbors;
    }

    public int FFArrayIndexX()
    {
        return X;
    }

    public int FFArrayIndexY()
    {
        return Y;
    }

    public Vector2 WorldCoords
    {
        get { return _worldCoords; }
    }

    public Vector3 WorldCoords3
    {
        get { return _worldCoords3; }
    }

    /// <summary>
    /// Hex distance is the largest of the three coordinate differences; for example, (0,0,0) to
    /// (2,-1,-1) gives max(2,1,1) = 2.
    /// </summary>
    public int DistanceTo(PlanetMapTile otherTile)
    {
        return Mathf.Max(Mathf.Abs(_hexCoords.X - otherTile.HexCoords.X), Mathf.Abs(_hexCoords.Y - otherTile._hexCoords.Y),
            Mathf.Abs(_hexCoords.Z - otherTile._hexCoords.Z));
    }

    public HexCoords HexCoords
    {
        get { return _hexCoords; }
    }

    public string GPSCoordinates
    {
        get { return X.ToLongitudeString() + "   " + Y.ToLatitudeString(); }
    }

    public bool Explored
    {
        get { return _explored; }
        // Side effects fire only on the change from false to true: entities are told first, then
        // CBExplored. Setting false, or assigning the current value, notifies nobody.
        set
        {
            if (_explored != value)
            {
                _explored = value;
                if (_explored)
                {
                    foreach (PlanetEntity pe in _entities)
                    {
                        pe.OnActiveTileExplored();
                    }

                    if (CBExplored != null)
                        CBExplored(this);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first positive ratio that the biome's ore loot table gives for an entry whose id
    /// matches the resource name, scaled by the biome's ore multiplier for this tile. It returns 0
    /// when there is no biome, the biome has no ore table, the table is not found, or no matching
    /// entry yields a positive ratio.
    /// </summary>
    public float ResourcePercent(GDItem resource)
    {
        if (Biome == null || string.IsNullOrEmpty(Biome.OreLootTable))
        {
            return 0;
        }

        GDLootTable oreLoot = GM.DB.FindDataByType<GDLootTable>(Biome.OreLootTable);
        if (oreLoot == null)
        {
            return 0;
        }

        foreach (GDLootTable.LootItem li in oreLoot.Items)
        {
            if (li.ItemId != resource.Name)
                continue;

            var percent = oreLoot.ItemRatio(li, Biome.OreMultiplier(this));

            if (percent > 0.0f)
            {
                return percent;
            }
        }

        return 0;
    }

    public List<PlanetEntity> Entities
    {
        get { return _entities; }
    }

    /// <summary>
    /// Sets the modifier to 0 on the facility's own tile. Otherwise it is 1 minus the world
    /// distance divided by one of the map's physical sizes, clamped to 0..1, so a distance of 30
    /// over a size of 100 gives 0.7 and any distance beyond the size gives 0.
    /// </summary>
    public void UpdateFacilityDistanceModifier(PlanetMapTile facilityTile)
    {
        if (facilityTile == this)
        {
            _facilityDistanceModifier = 0f;
        }
        else
        {
            float x = (Mathf.Abs(X - facilityTile.X) / GM.PlanetMap.MapIndexWidth);
            float y = (Mathf.Abs(Y - facilityTile.Y) / GM.PlanetMap.MapIndexHeight);
            float distance = Vector3.Distance(WorldCoords3, facilityTile.WorldCoords3);
            float normalized_distance = x > y ? distance / GM.PlanetMap.MapPhysicalHeight : distance / GM.PlanetMap.MapPhysicalWidth;
            _facilityDistanceModifier = Mathf.Clamp01(1f - normalized_distance);
        }
    }

    public float FacilityDistanceModifier
    {
        get { return _facilityDistanceModifier; }
    }

    /// <summary>
    /// The entity's position is set to this tile even when the entity is already in the list;
    /// AddEntity then ignores the duplicate.
    /// </summary>
    public void PlaceEntity(PlanetEntity pe, bool updatevisuals)
    {
        if (updatevisuals)
            pe.UpdateVisuals();

        pe.Transform.Position = WorldCoords3;
        pe.GameObjectComp.SetTransform(pe.Transform);

        AddEntity(pe);
    }

    /// <summary>
    /// Duplicates are ignored so the destroy handler is attached once per entity; that handler
    /// removes the entity from this list when it is destroyed.
    /// </summary>
    public void AddEntity(PlanetEntity e)
    {
        if (_entities.Contains(e))
            return;

        e.CBDestroyed += (GameData entity) => { RemoveEntity((PlanetEntity)entity); };
        _entities.Add(e);
    }

    public void RemoveEntity(PlanetEntity e)
    {
        _entities.Remove(e);
    }

    /// <summary>
    /// The Height, Temperature and Moisture setters clamp to 0..1, so 1.2 is stored as 1.
    /// OnLoadGame writes the fields directly and bypasses this clamp.
    /// </summary>
    public float Height
    {
        get { return _height; }
        set { _height = Mathf.Clamp01(value); }
    }

    public float Temperature
    {
        get { return _temperature; }
        set { _temperature = Mathf.Clamp01(value); }
    }

    public float Moisture
    {
        get { return _moisture; }
        set { _moisture = Mathf.Clamp01(value); }
    }

    public EMoistureType MoistureType
    {
        get { return _moistureType; }
        set { _moistureType = value; }
    }

    public EHeatType HeatType
    {
        get { return _heatType; }
        set { _heatType = value; }
    }

    public EBiomeSectorType BiomeType
    {
        get { return _biomeType; }
        set { _biomeType = value; }
    }

    public GDPlanetBiome Biome
    {
        get { return _biome; }
        set { _biome = value; }
    }

    /// <summary>
    /// Strict comparisons: a height exactly at the water level is not water, and a height exactly
    /// at the mountain level is not a mountain.
    /// </summary>
    public bool IsWater
    {
        get { return _height < _map.Settings.waterLevel; }
    }

    public bool IsMountain
    {
        get { return _height > _map.Settings.mountainLevel; }
    }

    /// <summary>
    /// Checks the six directions through map lookups rather than the cached neighbor array,
    /// stopping at the first match; missing tiles are skipped.
    /// </summary>
    public bool HasNeighborBiome(EBiomeSectorType type)
    {
        if (North != null && North.BiomeType == type)
            return true;
        if (NorthEast != null && NorthEast.BiomeType == type)
            return true;
        if (SouthEast != null && SouthEast.BiomeType == type)
            return true;
        if (South != null && South.BiomeType == type)
            return true;
        if (SouthWest != null && SouthWest.BiomeType == type)
            return true;
        if (NorthWest != null && NorthWest.BiomeType == type)
            return true;

        return false;
    }

    /// <summary>
    /// Returns true if this tile has a neighboring tile that is designated as water
    /// </summary>
    public bool NeighborsWater()
    {
        foreach (var neighbor in Neighbors)
        {
            if (neighbor != null && neighbor.IsWater)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Counts explored tiles among the six neighbor slots; empty slots are not counted.
    /// </summary>
    public int NeighborExploredCount
    {
        get
        {
            int count = 0;
            foreach (var neighbor in Neighbors)
            {
                if (neighbor != null && neighbor.Explored)
                    ++count;
            }

            return count;
        }
    }

    public PlanetMapTile[] Neighbors
    {
        get { return _neighbors; }
        set { _neighbors = value; }
    }

    public PlanetMapTile GetNeighbor(EHexTileDir dir)
    {
        // The direction's integer value is used as the slot index, so every direction must map to
        // 0..5.
        return _neighbors[(int) dir];
    }

    /// <summary>
    /// Returns the neighbor in the slot after dir, wrapping from the last slot back to 0; with six
    /// slots, slot 5 wraps to slot 0.
    /// </summary>
    public PlanetMapTile NextNeighbor(EHexTileDir dir)
    {
        int nextindex = (int) dir;
        ++nextindex;

        if (nextindex >= _neighbors.Length)
        {
            nextindex = 0;
        }

        return _neighbors[nextindex];
    }

    /// <summary>
    /// A null tile is ignored so no slot is overwritten with null. Otherwise the link is written
    /// both ways: into this tile's slot for dir and into the other tile's slot for dir.Opposite().
    /// </summary>
    public void SetNeighbor(EHexTileDir dir, PlanetMapTile tile)
    {
        if (tile == null)
        {
            return;
        }

        _neighbors[(int)dir] = tile;
        tile.Neighbors[(int)dir.Opposite()] = this;
    }

    /// <summary>
    /// True when any of the six slots is still null, meaning that side has no linked tile.
    /// </summary>
    public bool IsEdgeTile
    {
        get { return _neighbors.Contains(null); }
    }

    /// <summary>
    /// Returns how many entities are inside of the tiles directly connected to this tile
    /// </summary>
    public int EntityCountInNeighboringTiles
    {
        get
        {
            int count = 0;
            foreach (var tile in Neighbors)
            {
                if (tile == null)
                    continue;

                count += tile.Entities.Count;
            }

            return count;
        }
    }

    /// <summary>
    /// North and South change only y, while the diagonal neighbors depend on column parity.
    /// </summary>
    public PlanetMapTile North
    {
        get { return _map.GetTile(_x, _y + 1); }
    }

    /// <summary>
    /// NorthEast and NorthWest add x % 2 to y. From an even column the row stays the same, and from
    /// an odd column it goes up by one, so (2,5) gives NE (3,5) and (3,5) gives NE (4,6).
    /// </summary>
    public PlanetMapTile NorthEast
    {
        get
        {
            int x = _x + 1;
            int y = _y + _x % 2;
            return _map.GetTile(x, y);
        }
    }

    public PlanetMapTile NorthWest
    {
        get
        {
            int x = _x - 1;
            int y = _y + _x % 2;
            return _map.GetTile(x, y);
        }
    }

    public PlanetMapTile South
    {
        get { return _map.GetTile(_x, _y - 1); }
    }

    /// <summary>
    /// SouthEast subtracts (x+1) % 2. From an even column the row drops by one, and from an odd
    /// column it stays, so (2,5) gives (3,4) and (3,5) gives (4,5).
    /// </summary>
    public PlanetMapTile SouthEast
    {
        get
        {
            int x = _x + 1;
            int y = _y - (_x + 1) % 2;
            return _map.GetTile(x, y);
        }
    }

    /// <summary>
    /// Invoked with this tile when it becomes explored; cleared by Destroy.
    /// </summary>
    public Action<PlanetMapTile> CBExplored;
    private float _height, _temperature, _moisture;
    private EBiomeSectorType _biomeType;
    private EMoistureType _moistureType;
    private EHeatType _heatType;
    private GDPlanetBiome _biome;

    private int _x;
    private int _y;
    private PlanetMap _map;
    private HexCoords _hexCoords;
    private Vector2 _worldCoords;
    private Vector3 _worldCoords3;
    public bool hasRiver;

    private bool _explored;

    private float _facilityDistanceModifier;

    private List<PlanetEntity> _entities;

    private PlanetMapTile[] _neighbors;

    /// <summary>
    /// Like SouthEast but one column left: (x-1) % 2 is 1 for even x ≥ 2 and 0 for odd x, so (2,5)
    /// gives (1,4) and (3,5) gives (2,5). For x = 0 the C# remainder is -1, which gives column -1
    /// and row y+1.
    /// </summary>
    public PlanetMapTile SouthWest
    {
        get
        {
            int x = _x - 1;
            int y = _y - (_x - 1) % 2;
            return _map.GetTile(x, y);
        }
    }

    /// <summary>
    /// Writes one hex element with x and y attributes and one child element per stored value.
    /// Floats use "0.###", so 0.12345 is written as 0.123. Biome must be set because its Name is
    /// read. Entities are nested under an entities element only when the tile has any.
    /// </summary>
    public void OnSaveGame(XmlWriter writer)
    {
        writer.WriteStartElement("hex");
        writer.WriteAttributeString("x", _x.ToString());
        writer.WriteAttributeString("y", _y.ToString());

        writer.WriteElementString(LG_VALUE_EXPLORED, _explored ? "1" : "0");
        writer.WriteElementString(LG_VALUE_BIOME, _biome.Name);
        writer.WriteElementString(LG_VALUE_BIOME_TYPE, ((int)_biomeType).ToString());
        writer.WriteElementString(LG_VALUE_TEMP_VAL, _temperature.ToString("0.###"));
        writer.WriteElementString(LG_VALUE_TEMP_TYPE, ((int)_heatType).ToString());
        writer.WriteElementString(LG_VALUE_MOIST_VAL, _moisture.ToString("0.###"));
        writer.WriteElementString(LG_VALUE_MOIST_TYPE, ((int)_moistureType).ToString());
        writer.WriteElementString(LG_VALUE_HEIGHT, _height.ToString("0.###"));

        if (_entities.Count > 0)
        {
            writer.WriteStartElement("entities");
            foreach (PlanetEntity e in _entities)
            {
                e.OnSaveGame(writer);
            }

            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Each value keeps its current content if its element is missing or fails to parse. The
    /// exception is the explored flag, which logs an error and falls back to false. Biome is looked
    /// up by name in the builder's biome list.
    /// </summary>
    public void OnLoadGame(XmlNode node)
    {
        XmlElement element = node as XmlElement;

        if(!XmlUtil.XmlNodeBoolValue(element, LG_VALUE_EXPLORED, out _explored))
        {
            Debug.LogError("Error Loading Planet Map Tile :: Invalid Explored Value");
            _explored = false;
        }

        string biome = string.Empty;
        if(XmlUtil.XmlNodeStringValue(element, LG_VALUE_BIOME, out biome))
        {
            _biome = GM.PlanetMap.Builder.BiomeList[biome];
        }

        int biomeType = 0;
        if(XmlUtil.XmlNodeIntValue(element, LG_VALUE_BIOME_TYPE, out biomeType))
        {
            _biomeType = (EBiomeSectorType)biomeType;
        }

        float temp = 0;
        if(XmlUtil.XmlNodeFloatValue(element, LG_VALUE_TEMP_VAL, out temp))
        {
            _temperature = temp;
        }

        int heatType = 0;
        if(XmlUtil.XmlNodeIntValue(element, LG_VALUE_TEMP_TYPE, out heatType))
        {
            _heatType = (EHeatType)heatType;
        }

        float moist = 0;
        if(XmlUtil.XmlNodeFloatValue(element, LG_VALUE_MOIST_VAL, out moist))
        {
            _moisture = moist;
        }

        int moistureType = 0;
        if(XmlUtil.XmlNodeIntValue(element, LG_VALUE_MOIST_TYPE, out moistureType))
        {
            _moistureType = (EMoistureType)moistureType;
        }

        float height = 0;
        if(XmlUtil.XmlNodeFloatValue(element, LG_VALUE_HEIGHT, out height))
        {
            _height = height;
        }

        // The descendant axis selects every pe element anywhere under entities, not only direct
        // children.
        XmlNodeList entityNodes = element.SelectNodes("entities/descendant::pe");
        if (entityNodes != null && entityNodes.Count > 0)
        {
            foreach (XmlNode child in entityNodes)
            {
                string id = string.Empty;
                int iid = 0;

                id = child.Attributes.GetNamedItem("id").Value;

                if(id == "main_facility")
                {
                    Debug.LogWarning(this + " :: Loading Main Facility");
                }

                // On a parse failure, TryParse leaves iid at 0 and loading continues with that
                // value.
                if (!int.TryParse(child.Attributes.GetNamedItem("iid").Value, out iid))
                {
                    Debug.LogWarning(this + " :: Error Parsing Instance ID For: " + id);
                }

                // Entries with an empty id are skipped, and unknown ids log an error before moving
                // on to the next entry.
                if (!string.IsNullOrEmpty(id))
                {
                    PlanetEntity entity = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(id, iid, false) as PlanetEntity;
                    if (entity == null)
                    {
                        Debug.LogError(this + " :: Unknown Entity Id In Save: " + id);
                        continue;
                    }

                    entity.OnLoadGame(child);

                    // Entities loaded as destroyed are not placed back on the tile.
                    if (!entity.Destroyed)
                    {
                        entity.PlaceEntity(this, true);
                    }
                }
            }
        }

    }
}
