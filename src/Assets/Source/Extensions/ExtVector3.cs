/*
 * Vector3 helpers: a sideways direction from a normal and an up vector, a (-1,-1,-1) sentinel for
 * invalid positions, and a space-separated text form.
 */
using UnityEngine;

public static class ExtVector3 
{
    public static Vector3 Left(this Vector3 normal, Vector3 up )
    {
        // In Unity's coordinates, Cross(forward (0,0,1), up (0,1,0)) gives (-1,0,0), which is
        // left.
        return Vector3.Cross(normal, up);
    }

    public static Vector3 InvalidGridPos()
    {
        return new Vector3(-1f, -1f, -1f);
    }

    public static string ToXml(this Vector3 v)
    {
        return string.Format("{0} {1} {2}", v.x, v.y, v.z);
    }

    public static Vector3 FromXml(this Vector3 v, string xmlStr)
    {
        // Both ToXml and float.TryParse use the current culture, so the round trip only holds
        // within one culture. Any part count other than three, or any unparsable part, returns the
        // sentinel.
        string[] parts = xmlStr.Split(' ');
        if (parts.Length == 3)
        {
            if (!float.TryParse(parts[0], out v.x)) return ExtVector3.InvalidGridPos();
            if (!float.TryParse(parts[1], out v.y)) return ExtVector3.InvalidGridPos();
            if (!float.TryParse(parts[2], out v.z)) return ExtVector3.InvalidGridPos();
            return v;
        }
        return ExtVector3.InvalidGridPos();
    }
}
