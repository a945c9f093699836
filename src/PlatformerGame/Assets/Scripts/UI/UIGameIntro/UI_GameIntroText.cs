/*
 * Plays the game intro: pauses the game, fades in three translated text blocks one after another,
 * and reveals a continue button after a wait. Clicking continue resumes normal speed, fades the
 * whole panel out, then spawns the intro story and destroys the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using static Enums;

public class UI_GameIntroText : UIWindowPanel {

	public CanvasGroup TextBlock1;
	public Text Text1;
	public CanvasGroup TextBlock2;
	public Text Text2;
	public CanvasGroup TextBlock3;
	public Text Text3;
	public Button ContinueButton;

	private YieldRoutine _updateRoutine;

	private void Start() {
		TextBlock1.alpha = 0;
		Text1.text = ExtString.Translate("ui.introtext.s1");
		TextBlock2.alpha = 0;
		Text2.text = ExtString.Translate("ui.introtext.s2");
		TextBlock3.alpha = 0;
		Text3.text = ExtString.Translate("ui.introtext.s3");
		ContinueButton.gameObject.SetActive(false);

		// Each block fades in over 3 seconds, starting at 0, 4 and 8 seconds; iTween finds the
		// onupdate methods by name, so they must keep these names.
		iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", 3f, "onupdate", "OnTextBlock1Update"));
		iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", 3f, "delay", 4f, "onupdate", "OnTextBlock2Update"));
		iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", 3f, "delay", 8f, "onupdate", "OnTextBlock3Update"));

		// Runs YieldUpdate, which shows the continue button after its 3 second wait.
		_updateRoutine = new YieldRoutine(YieldUpdate(), true);

		GameManager.Instance.TimeMgr.GameSpeedMode = EGameSpeedMode.Paused;
	}

	private void OnTextBlock1Update(float value) {
		TextBlock1.alpha = value;
	}

	private void OnTextBlock2Update(float value) {
		TextBlock2.alpha = value;
	}

	private void OnTextBlock3Update(float value) {
		TextBlock3.alpha = value;
	}

	private System.Collections.IEnumerator YieldUpdate() {		
		yield return new YTWaitForSeconds(3f, true);
		ContinueButton.gameObject.SetActive(true);
	}

	public void OnContinueClicked() {
		// Disabling the button component stops repeat clicks during the 0.5 second fade.
		ContinueButton.enabled = false;
		iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "time", 0.5f, "onupdate", "OnMainFadeUpdate", "oncomplete", "OnMainFadeComplete"));
		GameManager.Instance.TimeMgr.GameSpeedMode = EGameSpeedMode.Normal;
	}

	private void OnMainFadeUpdate(float value) {
		canvasGroup.alpha = value;
	}

	private void OnMainFadeComplete() {
		PlayIntroStory();
		Destroy();
	}

	private void PlayIntroStory() {
		MF.Core.GM.UIMgr.SpawnStory("cs_intro_01", EStoryType.World);
	}

}
