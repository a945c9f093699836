/*
 * A mod-list row showing a mod's name, author and optional preview image. Its toggle writes
 * straight to the mod's Enabled flag, and its button reports the row through CBClicked. Init must
 * run first because it sets up both child controls, and OnDestroy tears them down.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIModListItem : MonoBehaviour {
	
	public Text ModNameText;
	public Text ModAuthorText;

	public UISectionItemButton button;
	public UISectionItemToggle toggle;
	
	public RawImage previewImage;

	GameMod _mod;
	
	public System.Action<UIModListItem> CBClicked;
	
	public void Init(GameMod mod) {
		_mod = mod;
		
		ModNameText.text = _mod.DisplayName;
		ModAuthorText.text = _mod.Author;
		
		
		if (_mod.PreviewImage == null) {
			previewImage.gameObject.SetActive(false);
		}
		else {
			previewImage.texture = _mod.PreviewImage;
		}
		button.Init();
		button.OnButtonClick += this.OnButtonClick;

		toggle.Init();
		// The starting state comes from the mod and is set before OnValueChanged is hooked.
		toggle.SetValue(_mod.Enabled,true);
		toggle.OnValueChanged += this.OnToggleValueChanged;

	}
	
	void OnDestroy() {
		button.Destroy();
		toggle.Destroy();
	}
	
	public GameMod Mod { get { return _mod; } }
	
	
	void OnToggleValueChanged(UISectionItemToggle toggle) {
		Mod.Enabled = toggle.toggle.isOn;
	}
	
	void OnButtonClick(UISectionItemButton btn) {
		
		if (CBClicked != null) {
			CBClicked(this);
		}
	}

	public void mouseEnter() {
		CBClicked(this);
	}
	public void mouseExit() {
		CBClicked(this);
	}
}
