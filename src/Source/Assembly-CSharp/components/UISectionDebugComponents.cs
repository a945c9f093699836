/*
 * Lists the type name of every component of a GameData data object, one text row each, under a
 * debug header on the entity window's debug tab. Any other data object logs an error and adds no
 * rows.
 */
using UnityEngine.UI;




[UIWinPanelID("entity_win")]
[UITabID("tab_debug")]
public class UISectionDebugComponents : UISectionContainer
{
  public UISectionDebugComponents()
  {
  }
	//-------------------------------------------------------
	public override void Build()
	{
		base.Build();

		GameData data = _dataObject as GameData;
		// The header is also skipped here, so a wrong data object leaves the section empty.
		if (data == null)
		{
			UnityEngine.Debug.LogError(this + " :: Error Building Debug Component List. GameData is null");
			return;
		}

		SetHeader("uisecheader.compdebug".Translate());

		foreach (EntityComponent comp in data.Components)
		{
      UISectionItem resItem = _parentWin.AddItem(UISectionItemType.Text, this);
      resItem.SetDescriptor(comp.TypeName);
    }
	}
	//-------------------------------------------------------
}
