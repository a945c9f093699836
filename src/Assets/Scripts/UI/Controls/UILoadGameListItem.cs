/*
 * One entry in the load-game list. It shows a save's name and date, joins the given toggle group,
 * and tells the load window when its toggle turns on so the window can track the chosen save.
 */
using UnityEngine;
using UnityEngine.UI;
using MF;

public class UILoadGameListItem : MonoBehaviour {
	public Text NameText;
	public Text DateText;
	
	SaveFileInfo _saveFileInfo;
	UIWinLoadGame _loadGameUI;
	
	public void Init(SaveFileInfo sfInfo, ToggleGroup tGroup, UIWinLoadGame loadGameUI) {
		_saveFileInfo = sfInfo;
		_loadGameUI = loadGameUI;
		
		NameText.text = sfInfo.FileName;
		DateText.text = sfInfo.DateStr;
		GetComponent<Toggle>().group = tGroup;
	}
	
	public SaveFileInfo GetFileInfo { get { return _saveFileInfo; } }
	
	public void OnToggleChanged(Toggle t) {
		if (t.isOn) {
			_loadGameUI.SetSelectedItem(this);
		}
	}
	
	public SaveFileInfo Info { get { return _saveFileInfo; } }
}
