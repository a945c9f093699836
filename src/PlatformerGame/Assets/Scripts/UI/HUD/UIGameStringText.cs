/*
 * Sets this object's Text, or failing that its TextMeshPro text, to the translation of
 * GameStringID, at Start if the game manager is ready, otherwise when notified of its
 * initialisation.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class UIGameStringText : MonoBehaviour, IGameInitNotifier {

	public string GameStringID;

	void Start() {
		if(GameManager.Instance.Initialized) {
			SetGameString();
		}
	}

	public void OnGameManagerInit(GameManager gm) {
		SetGameString();
	}

	void SetGameString() {
		Text t = GetComponent<Text>();
		if(t != null) {
			t.text = GameStringID.Translate();
		} else {
			TextMeshProUGUI tMP = GetComponent<TextMeshProUGUI>();
			if(tMP != null) {
				tMP.text = GameStringID.Translate();
			}
		}
	}

}
