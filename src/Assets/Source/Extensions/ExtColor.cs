/*
 * Scales a colour's red, green and blue by a factor while keeping its alpha; the caller's Color
 * struct is not changed.
 */
using UnityEngine;

public static class ExtColor
{
    public static Color Multiply(this Color c, float darkAmt)
    {
        c.r = c.r * darkAmt;
        c.g = c.g * darkAmt;
        c.b = c.b * darkAmt;
        return c;
    }


}
