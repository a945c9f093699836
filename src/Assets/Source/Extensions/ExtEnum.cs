/*
 * Steps an enum value forward or backward through the order Enum.GetValues returns, wrapping
 * around at either end.
 */
using System;

public static class ExtEnum
{
    /// <summary>
    /// Gets the next enum value.
    /// </summary>
    public static T Next<T>( this T src ) where T : struct
    {
        if( !typeof(T).IsEnum ) throw new ArgumentException(String.Format("Argument {0} is not an Enum", typeof(T).FullName));

        T[] Arr = (T[])Enum.GetValues(src.GetType());
        int j = Array.IndexOf<T>(Arr, src) + 1;
        // For values A,B,C, Next(C) gives j=3, which equals Length, so it wraps to A. An undefined
        // value gives IndexOf -1, so j=0 and Next returns the first value.
        return (Arr.Length==j) ? Arr[0] : Arr[j];            
    }

    /// <summary>
    /// Gets the previous enum value.
    /// </summary>
    public static T Previous<T>(this T src) where T : struct
    {
        if (!typeof(T).IsEnum) throw new ArgumentException(String.Format("Argument {0} is not an Enum", typeof(T).FullName));

        T[] Arr = (T[])Enum.GetValues(src.GetType());
        // Previous(A) gives j=-1 and wraps to the last value. An undefined value gives j=-2, which
        // also returns the last value.
        int j = Array.IndexOf<T>(Arr, src) - 1;
        return (j < 0) ? Arr[Arr.Length - 1] : Arr[j];
    }
}
