/*
 * Holds the shared color palette as static fields, each built once at type initialization. Most
 * are parsed from hex strings by GenUtil.HexStrToColor, and a few are built from direct 0–1 float
 * components. The fields are public and not readonly, so assigning one changes the color for every
 * later reader. The arrays are lookup tables read by index, where each entry's position carries
 * its meaning.
 */
using UnityEngine;

public class GColors {

    #region TEXT COLORS
    public static Color TextColorDefault = GenUtil.HexStrToColor("#BDF1FF");
    public static Color TextColorWarn = GenUtil.HexStrToColor("#FF9D23");
	public static Color TextColorError = GenUtil.HexStrToColor("#FF3B26");
    public static Color TextColorDisabled = GenUtil.HexStrToColor("#829398");
    #endregion

    #region RESOURCE COLORS
    //RESOURCES COLORS
    public static Color PowerMeter = GenUtil.HexStrToColor("#C9831A");
	public static Color WaterMeter = GenUtil.HexStrToColor("#63AFB6");
	#endregion

	#region CONDUIT COLORS
	public static Color PowerConduitMax = GenUtil.HexStrToColor("#FFFF00");
	public static Color PowerConduitMin = GenUtil.HexStrToColor("#202001");
	public static Color WaterConduitMax = GenUtil.HexStrToColor("#16B8D8");
	public static Color WaterConduitMin = GenUtil.HexStrToColor("#031B1F");
	/// <summary>
	/// Strings without a leading '#' parse the same way, since HexStrToColor trims the '#' only
	/// when it is present.
	/// </summary>
	public static Color ConnectedResConsumerColor = GenUtil.HexStrToColor("04FF29");
	public static Color ConnectedResGenColor = GenUtil.HexStrToColor("FF8D04");
	#endregion

	#region SELECT INDICATOR COLORS
    /// <summary>
    /// Components are given directly as 0–1 floats instead of being parsed from hex.
    /// </summary>
    public static Color HasItemOutlineColor = new Color(0.1f, 0.756f, 0.1f, 1f);
	public static Color HasNotItemOutlineColor = new Color(0.756f, 0.1f, 0.1f, 1f);
	#endregion

    #region MINIMAP COLORS
    /// <summary>
    /// Zero alpha makes this minimap color fully transparent.
    /// </summary>
    public static Color MinimapHidden = new Color(0f,0f,0f,0f);
    public static Color MinimapBuildHighlight = GenUtil.HexStrToColor("4aaee2");
    #endregion
    
    #region PLANET COLORS
    public static Color PMResourceMin = GenUtil.HexStrToColor("b1dbff");
    public static Color PMResourceMax = GenUtil.HexStrToColor("1f24ff");
    public static Color PMDisplayInvalidTile = GenUtil.HexStrToColor("cc4444");
    #endregion

    #region BUILD MODE COLORS
    public static Color ConstructionColorDefault = GenUtil.HexStrToColor("00A0FF");
	public static Color ConstructionColorFirst = GenUtil.HexStrToColor("00DD6F");
	#endregion

	#region UI BUTTON COLORS
	public static Color ButtonStyleColorPrimary = GenUtil.HexStrToColor("41FF3B");
	public static Color ButtonStyleColorDanger = GenUtil.HexStrToColor("DC0009");
	public static Color ButtonStyleColorWarning = GenUtil.HexStrToColor("DB9300");
	public static Color ButtonStyleColorInfo = GenUtil.HexStrToColor("00D2FF");
	#endregion

	#region NOTICE COLORS
		public static Color NoticeColorDefault = GenUtil.HexStrToColor("6A91AD");
		public static Color NoticeColorCritical = GenUtil.HexStrToColor("E41618");
		public static Color NoticeColorWarning = GenUtil.HexStrToColor("E4AC16");
		public static Color NoticeColorInfo = GenUtil.HexStrToColor("16BEE4");
		public static Color NoticeColorPositive = GenUtil.HexStrToColor("21E416");
	#endregion

	#region ROOM COLORS
	public static Color RoomValidColor = GenUtil.HexStrToColor("5a91f5");
	public static Color RoomInvalidColor = GenUtil.HexStrToColor("FF0000");
	#endregion

	#region ATTRIBUTE COLORS
	public static Color AttributePositiveColor = GenUtil.HexStrToColor("00EA27");
	public static Color AttributeNegativeColor = GenUtil.HexStrToColor("FF3B26");
	#endregion

    /// <summary>
    /// White RGB with alpha 0, so it is fully transparent.
    /// </summary>
    public static Color AlphaZeroColor = new Color(1,1,1,0);


	/// <summary>
	/// Eleven entries indexed 0 to 10, with the same red at both ends; indices 1 to 9 step from
	/// green through yellow at 5 toward red. An index outside 0–10 throws IndexOutOfRangeException.
	/// </summary>
	public static Color[] PriorityColors = new Color[]{
		new Color(1.000f, 0.000f, 0.000f),  //0 - Red
		new Color(0.008f, 0.835f, 0.231f),  //1 - Green
		new Color(0.153f, 0.835f, 0.192f),  //2
		new Color(0.353f, 0.835f, 0.137f),  //3
		new Color(0.573f, 0.835f, 0.075f),  //4
		new Color(0.882f, 0.827f, 0.000f),  //5 - Yellow
		new Color(0.882f, 0.718f, 0.008f), 	//6
		new Color(0.882f, 0.529f, 0.031f),  //7
		new Color(0.882f, 0.333f, 0.055f),  //8
		new Color(0.882f, 0.118f, 0.082f),  //9 
		new Color(1.000f, 0.000f, 0.000f)   //10 - Red
	};

	/// <summary>
	/// Indexed by the footprint state named in the trailing comments. Entries 0 and 4 are fully
	/// transparent, the alphas of 0.2–0.3 keep the valid, invalid and selected overlays
	/// see-through, and completed uses 0.7.
	/// </summary>
	public static Color[] FootprintColors = new Color[]{
		new Color(0f, 0f, 0f, 0f),      //0  NONE (Clear)
		new Color(0.2f, 0.75f, 0.1f, 0.2f),    //1  VALID (Low Green)
		new Color(0.8f, 0.35f, 0f, 0.3f),       //2  INVALID (Low Orange)
		new Color(0.8f, 0.75f, 0.01f, 0.3f),    //3  SELECTED (Low Yellow)
		new Color(0f, 0f, 0f, 0f),             //4
		new Color(1.000f, 1.000f, 1.000f, 0.7f) //5  COMPLETED (White)
	};

	/// <summary>
	/// Index 0 is transparent for space, and index 1 is opaque dark blue for the station.
	/// </summary>
	public static Color[] MiniMapDefaultColors = new Color[]{
		new Color(0,0,0,0),	        // Space
		new Color(0,0,0.1f,1f)      // Station (Dark Blue)
	};

}
