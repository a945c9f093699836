/*
 * Component data read from XML: a tile type plus a noise scale and distribution bounds. SetFromXml
 * fails only if the base parse or the required tile_type enum read fails; the results of the three
 * float reads are not checked.
 */
using UnityEngine;
using UnityEngine.Events;

using System.Xml;

public class CWorldGenResource : EntityComponent
{
	public WorldGen.WorldGenTile.TileType TileType;
	public float NoiseScale;
	public float minDistribution;
	public float maxDistribution;

	public CWorldGenResource() : base() { }

	public override bool SetFromXml( XmlElement element )
	{
		if ( !base.SetFromXml( element ) )
			return false;

		//Tile Type
		object tVal;
		if ( !XmlUtil.XmlNodeEnumValue( element, "tile_type", typeof( WorldGen.WorldGenTile.TileType ), out tVal ) )
		{
			return false;
		}
		TileType = (WorldGen.WorldGenTile.TileType)tVal;

		XmlUtil.XmlNodeFloatValue( element, "noise_scale", out NoiseScale );
		XmlUtil.XmlNodeFloatValue( element, "min_distribution", out minDistribution );
		XmlUtil.XmlNodeFloatValue( element, "max_distribution", out maxDistribution );

		return true;
	}
}
