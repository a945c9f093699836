/*
 * Groups planet map tiles into one land mass, stored as a set so duplicates collapse, with a
 * random color picked once at construction.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlanetLandMass
{
    public PlanetLandMass(PlanetMapTile[] tiles)
    {
        Tiles = new HashSet<PlanetMapTile>(tiles);
        Color = Random.ColorHSV();
    }

    public HashSet<PlanetMapTile> Tiles { get; private set; }
    public Color Color { get; private set; }
}
