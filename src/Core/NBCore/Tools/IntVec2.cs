/*
 * Holds an integer pair with value equality, a Euclidean distance, and ToString and FromString
 * methods that round-trip the comma form.
 */
using UnityEngine;

/// <summary>
/// A pair of ints (grid positions and sizes). Written as "x,y".
/// </summary>
[System.Serializable]
public struct IntVec2
{
    public int x;
    public int y;

    public IntVec2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static IntVec2 Zero { get { return new IntVec2(0, 0); } }
    public static IntVec2 One { get { return new IntVec2(1, 1); } }

    public static float Distance(IntVec2 a, IntVec2 b)
    {
        int dx = a.x - b.x;
        int dy = a.y - b.y;
        // Straight-line distance: (0,0) to (3,4) gives sqrt(9 + 16) = 5.
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    public Vector2 ToVector2()
    {
        return new Vector2(x, y);
    }

    /// <summary>
    /// Sets x and y from "x,y".
    /// </summary>
    public void FromString(string str)
    {
        string[] parts = str == null ? new string[0] : str.Split(',');
        // Anything but exactly two integer parts fails: "1,2,3", "1" or null all log an error and
        // leave 0,0, even if TryParse had already set x.
        if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), out x) || !int.TryParse(parts[1].Trim(), out y))
        {
            Debug.LogError("IntVec2 :: Error Parsing '" + str + "'");
            x = 0;
            y = 0;
        }
    }

    public override string ToString()
    {
        return x + "," + y;
    }

    public static bool operator ==(IntVec2 a, IntVec2 b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(IntVec2 a, IntVec2 b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        // A null or any other boxed type compares unequal.
        return obj is IntVec2 && this == (IntVec2)obj;
    }

    public override int GetHashCode()
    {
        // Equal values hash equally, as Dictionary and HashSet keys need.
        return x * 73856093 ^ y * 19349663;
    }
}
