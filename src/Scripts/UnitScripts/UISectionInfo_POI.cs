/// <summary>
/// Shows a surface point of interest's description from its POI data and, when debug mode is on,
/// adds a row with its story id.
/// </summary>
public class UISectionInfo_POI : UISectionContainer
{
	ESurfacePOI _poi;
	public UISectionInfo_POI()
	{}

	public override void Build()
	{
		base.Build();

		if(_poi == null)
		{
			_poi = _dataObject as ESurfacePOI;
		}

		_parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor(_poi.POIData.Data.Description);

        if(MF.Core.GM.GameMgr.DebugMgr.DebugOn)
        {
			UISectionItem id = _parentWin.AddItem(UISectionItemType.Text, this);
			id.SetDescriptor("Story Id: " + _poi.POIData.Data.StoryId);
        } 
	}
}
