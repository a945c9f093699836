/*
 * Holds shared geometry constants for a flat-topped hexagon of outer radius 1; innerRadius, the
 * distance from the centre to an edge midpoint, is the outer radius times √3/2. corners lists the
 * six vertices clockwise as seen from above, starting top-left. TexCoords gives one UV per corner
 * in the same order.
 */
using UnityEngine;

public static class HexMetrics {

	public const float outerRadius = 1f;

	public const float innerRadius = outerRadius * 0.866025404f;
	
	public const float HexWidth = 1.5f;
	public const float HexHeight = innerRadius * 2;
	public const int VertsPerHexTile = 7;
	public const int TriangleIndicesPerHexTile = 18;

	public const float TileSizeInMiles = 10f;
	public const float TileSizeInUnits = 2.12f;
	public const float MilesPerUnit = TileSizeInMiles / TileSizeInUnits;
	public const float KilometersPerUnit = 7.5912266f;

	public const float AtlasTileSize = 1f/ 16f;

	public static Vector3[] corners = {
		new Vector3(-0.5f, 0f, 0.866025404f),
		new Vector3(0.5f, 0f, 0.866025404f),
		new Vector3(1f, 0f, 0f),
		new Vector3(0.5f, 0f, -0.866025404f),
		new Vector3(-0.5f, 0f, -0.866025404f),
		new Vector3(-1f, 0f, 0f)
    };

    public static Vector2[] TexCoords = new Vector2[] {
        new Vector2(0.25f, 0.92f),
        new Vector2(0.75f, 0.92f),
        new Vector2(1f, 0.5f),
        new Vector2(0.75f, 0.08f),
        new Vector2(0.25f, 0.08f),
        new Vector2(0f, 0.5f)
    };
}
