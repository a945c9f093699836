/*
 * Holds the spawn settings for one kind of planet surface resource and creates its world entity on
 * a map tile. OnLoaded copies each setting from the data properties only when it is present, so an
 * absent property leaves the default value. SpawnEntity creates an instance of the configured
 * entity, positions it, hands it this data with a depth range, and places it on the tile.
 */
using UnityEngine;

public class GDPlanetResource : GameData
{
    /// <summary>
    /// Public fields that OnLoaded does not set; SpawnEntity receives its depth range as parameters
    /// instead.
    /// </summary>
    public Enums.ESurfaceResDepth ResourceMinDepth;
    public Enums.ESurfaceResDepth ResourceMaxDepth;

    public string EntityID { get; private set; }
    public float SpawnFrequency { get; private set; }
    public string ResourceID { get; private set; }
    public bool SpawnOnFreshWater { get; private set; }
    public bool SpawnOnOcean { get; private set; }
    public bool SpawnOnLand { get; private set; }
    /// <summary>
    /// Null when the property is absent or empty after cleaning.
    /// </summary>
    public string[] AllowedBiomes { get; private set; }
    public Enums.ESurfaceResType ResourceType { get; private set; }
    public string HoverIconUnknown { get; private set; }

    public override void OnLoaded()
    {
        base.OnLoaded();

        if (HasPropertyValue("entity_id"))
            EntityID = GetPropertyValue<string>("entity_id");

        if (HasPropertyValue("spawn_frequency"))
            SpawnFrequency = GetPropertyValue<float>("spawn_frequency");

        if (HasPropertyValue("resource_id"))
            ResourceID = GetPropertyValue<string>("resource_id");

        if (HasPropertyValue("spawnonfreshwater"))
            SpawnOnFreshWater = GetPropertyValue<bool>("spawnonfreshwater");

        if (HasPropertyValue("spawnonocean"))
            SpawnOnOcean = GetPropertyValue<bool>("spawnonocean");

        if (HasPropertyValue("spawnonland"))
            SpawnOnLand = GetPropertyValue<bool>("spawnonland");

        if (HasPropertyValue("allowed_biomes"))
        {
            // The list is slash-separated. Example: "desert/tundra" becomes two entries, "desert"
            // and "tundra".
            string outStr = GetPropertyValue<string>("allowed_biomes").CleanXmlStr();
            if (!string.IsNullOrEmpty(outStr))
            {
                AllowedBiomes = GetPropertyValue<string>("allowed_biomes").CleanXmlStr().Split('/');
            }
            else
            {
                AllowedBiomes = null;
            }
        }

        if (HasPropertyValue("res_type"))
            ResourceType = GetPropertyValue<Enums.ESurfaceResType>("res_type");

        if (HasPropertyValue("hovericon_unknown"))
            HoverIconUnknown = GetPropertyValue<string>("hovericon_unknown");
    }

    public ESurfaceResource SpawnEntity(PlanetMapTile t, Enums.ESurfaceResDepth minDepth, Enums.ESurfaceResDepth maxDepth)
    {
        // The instance is created from EntityID, so a missing "entity_id" leaves it null here.
        ESurfaceResource resource = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(EntityID) as ESurfaceResource;
        if (resource == null)
        {
            Debug.LogError(this + " :: Error Spawning Resource Entity: " + EntityID);
            return null;
        }

        // Tile world coordinates map x to x and y to z, with height 0.
        resource.Transform.Position = new Vector3(t.WorldCoords.x, 0, t.WorldCoords.y);
        resource.SetResourceData(this, minDepth, maxDepth);
        // Data and depth range are set before placement.
        resource.PlaceEntity(t, true);
        return resource;
    }
}
