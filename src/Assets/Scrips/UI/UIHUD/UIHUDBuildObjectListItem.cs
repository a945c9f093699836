/*
 * Shows one buildable object in the build menu. Init chooses the object's icon, or a research icon
 * while research is still needed. When the buildable component reports its placement limit
 * reached, the entry gets InactiveColor and a 60% alpha icon. Clicks on an available entry pass
 * the object to the build menu and play a sound. Hovering always asks the menu to show the
 * object's info; on an available entry it also applies the hover colour, plays a sound and sets
 * the animator's hover flag.
 */
using MF;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIHUDBuildObjectListItem : UIElementBase, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public Image Icon;
    public Text ItemText;
    public Image Background;
    public Color NormalColor;
    public Color HoverColor;
    public Color PressedColor;
    public Color InactiveColor;

    public AudioClip HoverAudio;
    public AudioClip ClickAudio;

    private GameData _gameData;
    private CBuildable _buildInfo;
    private UIHUDBuildMenu _buildMenu;

    private AudioSource _audioSrc;
    private Animator _animator;

    public UIHUDBuildObjectListItem()
    {

    }

    public void Init(UIHUDBuildMenu buildMenu, GameData gameData) {
        this.ItemText.gameObject.SetActive(false);

        if (!gameData.NeedsResearchComplete) {
            this.Icon.sprite = gameData.SpriteIcon;
        }
        else {
            // While research is needed, the object's own icon is replaced by the research icon
            // taken from the GenUI sprite set.
            this.Icon.sprite = Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconResearch");
        }

        this._gameData = gameData;
        // This may be null for objects with no buildable component, and every later check treats
        // null as not limited.
        this._buildInfo = this._gameData.FindComponent<CBuildable>();
        this._buildMenu = buildMenu;
        this._audioSrc = this.GetComponent<AudioSource>();
        this._animator = this.GetComponent<Animator>();
        // MaxAllowedPlaced is read only here. The colours do not follow later changes to it unless
        // Init runs again.
        if (this._buildInfo != null && this._buildInfo.MaxAllowedPlaced) {
            this.Background.color = this.InactiveColor;
            this.Icon.color = new Color(1f, 1f, 1f, 0.6f);
        }
        else {
            this.Background.color = this.NormalColor;
            this.Icon.color = Color.white;
        }
    }

    public void OnPointerClick(PointerEventData eventData) {
        // Research-locked and limit-reached entries ignore clicks, so neither the menu call nor
        // the sound happens.
        if (_gameData.NeedsResearchComplete) { return; }
        if (this._buildInfo != null && this._buildInfo.MaxAllowedPlaced) {
            return;
        }
        this._buildMenu.OnBuildObjectBtnClicked(this._gameData);
        this._audioSrc.PlayOneShot(this.ClickAudio);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        base.OnPointerEnter(eventData);
        this._buildMenu.ShowInfo(_gameData);

        if (this._buildInfo != null && this._buildInfo.MaxAllowedPlaced) {
            return;
        }
        // Research-locked entries still show their info but get no hover colour, sound or
        // animation.
        if (_gameData.NeedsResearchComplete) { return; }
        
        this.Background.color = this.HoverColor;
        this._audioSrc.PlayOneShot(this.HoverAudio);
        if (this._animator != null) {
            this._animator.SetBool("hover", true);
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        base.OnPointerExit(eventData);
        // Limit-reached entries return before HideInfo. Research-locked entries continue and are
        // reset to NormalColor with the hover flag cleared.
        if (this._buildInfo != null && this._buildInfo.MaxAllowedPlaced) {
            return;
        }
        this._buildMenu.HideInfo();
        this.Background.color = this.NormalColor;
        if (this._animator != null) {
            this._animator.SetBool("hover", false);
        }
    }
}
