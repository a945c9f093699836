using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Number helpers: random chances, the linked tile (auto-tiling) tables, solar charge, planet distances.
/// </summary>
public static class NumUtil
{
    private static readonly System.Random _threadSafeRandom = new System.Random();
    private static readonly object _threadSafeRandomLock = new object();

    /// <summary>
    /// The link sums of a tile linked to its neighbors that have a model/atlas tile, ascending. Bits: north 1,
    /// east 2, south 4, west 8, north-west 16, north-east 32, south-east 64, south-west 128; a corner bit only
    /// counts when both sides next to it link, which leaves 47 sums. The first 16 are the cardinal-only sums 0-15.
    /// </summary>
    public static readonly int[] sumBitMask;

    /// <summary>
    /// Link sum -> index of its model (and atlas tile) in sumBitMask order.
    /// </summary>
    public static readonly Dictionary<int, int> LinkSumOrder;

    /// <summary>
    /// UVs of the linked zone tiles in their atlas (8 columns, 6 rows, in sumBitMask order from the top left):
    /// top left, top right, bottom right, bottom left.
    /// </summary>
    public static readonly Vector2[][] ZoneTileUVs;

    private const int ZONE_ATLAS_COLUMNS = 8;
    private const int ZONE_ATLAS_ROWS = 6;

    static NumUtil()
    {
        List<int> sums = new List<int>();
        for (int sum = 0; sum < 256; sum++)
        {
            if (IsValidLinkSum(sum))
                sums.Add(sum);
        }
        sumBitMask = sums.ToArray();

        LinkSumOrder = new Dictionary<int, int>();
        for (int i = 0; i < sumBitMask.Length; i++)
            LinkSumOrder.Add(sumBitMask[i], i);

        ZoneTileUVs = new Vector2[sumBitMask.Length][];
        float tileW = 1f / ZONE_ATLAS_COLUMNS;
        float tileH = 1f / ZONE_ATLAS_ROWS;
        for (int i = 0; i < sumBitMask.Length; i++)
        {
            int col = i % ZONE_ATLAS_COLUMNS;
            int row = i / ZONE_ATLAS_COLUMNS;
            float u0 = col * tileW;
            float u1 = u0 + tileW;
            float v1 = 1f - row * tileH;
            float v0 = v1 - tileH;
            ZoneTileUVs[i] = new Vector2[] {
                new Vector2(u0, v1),
                new Vector2(u1, v1),
                new Vector2(u1, v0),
                new Vector2(u0, v0)
            };
        }
    }

    private static bool IsValidLinkSum(int sum)
    {
        bool n = (sum & 1) != 0;
        bool e = (sum & 2) != 0;
        bool s = (sum & 4) != 0;
        bool w = (sum & 8) != 0;
        if ((sum & 16) != 0 && !(n && w)) return false;
        if ((sum & 32) != 0 && !(n && e)) return false;
        if ((sum & 64) != 0 && !(s && e)) return false;
        if ((sum & 128) != 0 && !(s && w)) return false;
        return true;
    }

    /// <summary>
    /// True with the given chance in percent (0 - 100). Main thread only.
    /// </summary>
    public static bool RandomChanceTriggerPercent(float percent)
    {
        return UnityEngine.Random.Range(0f, 100f) < percent;
    }

    /// <summary>
    /// True with the given chance in percent (0 - 100); may be called from any thread.
    /// </summary>
    public static bool RandomChanceTriggerPercentThreadSafe(float percent)
    {
        double roll;
        lock (_threadSafeRandomLock)
        {
            roll = _threadSafeRandom.NextDouble() * 100.0;
        }
        return roll < percent;
    }

    public static bool IsNumericType(object value)
    {
        if (value == null)
            return false;

        switch (Type.GetTypeCode(value.GetType()))
        {
            case TypeCode.Byte:
            case TypeCode.SByte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int64:
            case TypeCode.UInt64:
            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.Decimal:
                return true;
        }
        return false;
    }

    /// <summary>
    /// "x,y" to a Vector2.
    /// </summary>
    public static Vector2 Vector2FromString(string str)
    {
        Vector2 v = Vector2.zero;
        if (string.IsNullOrEmpty(str))
            return v;

        string[] parts = str.Split(',');
        if (parts.Length != 2
            || !float.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v.x)
            || !float.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v.y))
        {
            Debug.LogError("NumUtil :: Error Parsing Vector2 From '" + str + "'");
            return Vector2.zero;
        }
        return v;
    }

    /// <summary>
    /// The part of maxValue the sun gives at the current time of day: nothing at night, rising from sunrise to a
    /// full charge at midday and falling to nothing at nightfall.
    /// </summary>
    public static float SolarChargeRange(float maxValue)
    {
        float dayPercent = MF.Core.GM.TimeMgr.CurrentTimeOfDayPercent;
        if (dayPercent <= TimeManager.SunRiseStart || dayPercent >= TimeManager.NightStart)
            return 0f;

        float sunPercent = (dayPercent - TimeManager.SunRiseStart) / (TimeManager.NightStart - TimeManager.SunRiseStart);
        return maxValue * Mathf.Sin(Mathf.PI * sunPercent);
    }

    /// <summary>
    /// A planet surface distance (world units) in kilometers or miles, as the measure unit setting says.
    /// </summary>
    public static string SurfaceDistanceToRealWorldStr(float distance)
    {
        if (MF.Core.GM.GameMgr.MeasureUnitType == Enums.EMeasureUnit.Metric)
            return string.Format("{0:N0} km", distance * HexMetrics.KilometersPerUnit);

        return string.Format("{0:N0} mi", distance * HexMetrics.MilesPerUnit);
    }
}
