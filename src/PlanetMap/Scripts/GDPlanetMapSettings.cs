/*
 * Holds planet-generation settings as public fields with default values: level thresholds,
 * temperature and moisture bands, ranges in feet and Fahrenheit, and noise octaves and
 * frequencies.
 */
using UnityEngine;


public class GDPlanetMapSettings : GameData {
	
    public float minElevationFt;
    /// <summary>
    /// BiomeMapColor shades water tiles by their height divided by this level.
    /// </summary>
    public float waterLevel = 0.45f;
    /// <summary>
    /// TileMountainHeight maps heights from this level up to 1 onto its 0.5 to 5 range.
    /// </summary>
    public float mountainLevel = 0.817f;
    public float heightLowlands = 0.2f;
    public float heightMidLands = 0.4f;
    public float heightHills = 0.6f;
    public float heightMountains = 0.8f;
    public float heatModifier = 0.596f;
    public float ColdestValue = 0.2f;
    public float ColdValue = 0.4f;
    public float TNeutralValue = 0.6f;
    public float HotValue = 0.8f;
    public float DryestValue = 0.2f;
    public float DryValue = 0.4f;
    public float MNeutralValue = 0.6f;
    public float WetValue = 0.8f;
    public float minFahrenheit = -125f;
    public float maxFahrenheit = 130f;
    public float maxElevationFt = 29000f;
    public float maxFreshWaterDepthFt = 500f;
    public float maxOceanWaterDepthFt = 75000f;
    public int heightOctaves = 5;
    public int heightDetailOctaves = 3;
    public float heightFrequency = 5;
    public float heightDetailFrequency = 16;
    public int HeatOctaves = 3;
    public float HeatFrequency = 4;
    public float heatNoiseScale = 4;
    public float heatGradientPower = 0.62f;
    public int moistureOctaves = 4;
    public float moistureFrequency = 2;
    public float moistureNoiseScale = 8;

}
