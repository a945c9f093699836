/*
 * One profession row. It shows title, level and progress, starts switched on if this is the
 * colonist's chosen profession, and makes it the chosen profession when its toggle turns on.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIProfessionListItem : MonoBehaviour {
	public Text TitleText;
	public Text LevelText;
	public Slider LevelProgress;
	
	string _profID;
	EColonist _colonist;

	public void SetData(EColonist colonist, string id, string title, int level, float levelProgress) {
		TitleText.text = title;
		LevelText.text = level.ToString();
		LevelProgress.value = levelProgress;
		_profID = id;
		
		_colonist = colonist;
		
		
		// Needs a CProfessionsController on the colonist with a chosen profession already set.
		if (_profID == _colonist.FindComponent<CProfessionsController>().ChosenProfession.Name) {
			GetComponent<Toggle>().isOn = true;
		}
		else {
			GetComponent<Toggle>().isOn = false;
		}
	}
	
	public void SetToggleGroup(ToggleGroup g) {
		GetComponent<Toggle>().group = g;
	}

	public void OnToggleClicked(bool isOn) {
		if (isOn) {
			GDProfession prop = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDProfession>(_profID,false);
			_colonist.FindComponent<CProfessionsController>().SetChosenProfession(prop);
		}
	}
}
