/*
 * Integer formatting helpers for the UI: compact K/M counts, wattage, and map row or column
 * indices shown as degrees and minutes.
 */
using UnityEngine;

public static class ExtNumber
{
    public static string ToShortenedString(this int num)
    {
        // 123456789 gives "123.5M" and 1234567 gives "1.23M". Negative numbers fail every test and
        // fall through to "#,0".
        if (num >= 100000000) return (num / 1000000D).ToString("0.#M");
        if (num >= 1000000) return (num / 1000000D).ToString("0.##M");
        // 123456 gives "123.5K", and 12345 and 1234 give "12.35K" and "1.23K".
        if (num >= 100000) return (num / 1000D).ToString("0.#K");
        if (num >= 10000) return (num / 1000D).ToString("0.##K");
        if (num >= 1000) return (num / 1000D).ToString("0.##K");
        return num.ToString("#,0");
    }
    
    public static string PowerToWattageFormat(this int num)
    {
        return num.ToString("#,0") + "W";
    }
    
    public static string ToLatitudeString(this int num)
    {
        // The row index over MapIndexHeight is mapped onto -90..90. Row 0 gives -90 ("90° 0' S")
        // and half the height gives "0° 0' N". Mathf.Lerp clamps, so indices beyond the height
        // read as 90 N.
        float coord = num == 0 ? 0 : (float)num / MF.Core.GM.PlanetMap.MapIndexHeight;
        float latitude = Mathf.Lerp(-90f, 90f, coord);
        // Working in whole seconds truncates toward zero: 45.51° gives 163836 s, which is 45° 30'.
        int seconds = (int)Mathf.Abs(latitude * 3600);
        int degrees = seconds / 3600;
        seconds = seconds % 3600;
        int minutes = seconds / 60;
        seconds %= 60;
        string nOrS = latitude >= 0 ? "N" : "S";
        return string.Format("{0}° {1}' {2}", degrees, minutes, nOrS);
    }

    public static string ToLongitudeString(this int num)
    {
        // Same conversion as latitude, but the column index is spread over -180..180.
        float coord = num == 0 ? 0 : (float)num / MF.Core.GM.PlanetMap.MapIndexWidth;
        float longitude = Mathf.Lerp(-180f, 180f, coord);
        int seconds = (int)Mathf.Abs(longitude * 3600);
        int degrees = seconds / 3600;
        seconds = seconds % 3600;
        int minutes = seconds / 60;
        seconds %= 60;
        string eOrW = longitude >= 0 ? "E" : "W";
        return string.Format("{0}° {1}' {2}", degrees, minutes, eOrW);
    }
}
