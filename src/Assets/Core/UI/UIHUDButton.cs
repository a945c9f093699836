/*
 * Drives a HUD category button. Init binds it to a structure category and to the owning HUD, and a
 * build click hands that category to the HUD's OnBuildBtnClicked. Hovering flips a fade direction
 * that Update turns, frame by frame, into the background alpha, and it also shows the highlight
 * and plays the hover sound. An optional counter badge shows a pending number and pops an
 * animation when that number changes.
 */
using MF;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIHUDButton : UIElementBase, IPointerClickHandler
{
    public Image Highlight;

    public Image Background;
    public float MinOpacity;
    public float MaxOpacity;

    public Image Icon;
    public string CustomData = string.Empty;

    public GameObject CounterObject;
    public TextMeshProUGUI CounterText;

    public AudioClip AudioHover;
    public AudioClip AudioClick;

    public string ShortcutKeyId;

    private UIGameHUD _mainHUD;
    private GDUIStructCat _category;
    private AudioSource _audioSrc;
    public Animator CounterAnimator;
    private int _counterNum;

    /// <summary>
    /// Current background alpha. It moves at _fadeSpeed alpha units per second, in direction
    /// _fadeDir: +1 while hovered, -1 otherwise.
    /// </summary>
    private float _currOpacity;
    private float _fadeSpeed;
    private float _fadeDir;

    
    private void Start() {
        // Starts at zero and fading out. The first Update clamps it up to MinOpacity if MinOpacity
        // is above zero.
        this._currOpacity = 0;
        this._fadeSpeed = 1f;
        this._fadeDir = -1;

        this.Highlight.gameObject.SetActive(false);

        this._audioSrc = this.GetComponent<AudioSource>();

        if (this.CounterObject != null) {
            this.CounterObject.SetActive(false);
        }
    }

    public void Init(UIGameHUD hud, GDUIStructCat category ) {
        this.TooltipData.Text = category.DisplayName;
        this.Icon.sprite = category.SpriteIcon;
        this._category = category;
        this._mainHUD = hud;
        if (this.CounterObject != null) {
            this.CounterObject.SetActive(false);
        }
    }

    public GDUIStructCat Category {
        get { return this._category; }
    }

    /// <summary>
    /// An unchanged number returns early, so the pop trigger fires only on a real change. A missing
    /// counter object leaves _counterNum untouched. Zero or a negative number hides the badge. For
    /// example, 12 shows "9+" and 3 shows "3".
    /// </summary>
    public void SetCounterNum(int num) {
        if (this._counterNum == num) {
            return;
        }

        if (this.CounterObject == null) {
            return;
        }
        this._counterNum = num;
        if (num <= 0) {
            this.CounterObject.SetActive(false);
            return;
        }
        
        if (num > 9) {
            this.CounterText.text = "9+";
        }
        else {
            this.CounterText.text = num.ToString();
        }
        this.CounterObject.SetActive(true);

        // The trigger is only sent to an animator that is active and enabled.
        if (CounterAnimator != null && CounterAnimator.isActiveAndEnabled) {
            CounterAnimator.SetTrigger("PopNew");
        }
    }

    public override void Update() {
        base.Update();

        // With a speed of 1 at 60 fps, alpha moves about 0.0167 per frame, so a full fade from 0
        // to 1 takes about one second. The clamp then holds alpha at the bound.
        this._currOpacity += this._fadeDir * this._fadeSpeed * Time.deltaTime;
        this._currOpacity = Mathf.Clamp(this._currOpacity, this.MinOpacity, this.MaxOpacity);

        this.ApplyBackgroundOpacity();
    }

    private void ApplyBackgroundOpacity() {
        Color c = this.Background.color;
        c.a = this._currOpacity;
        this.Background.color = c;
    }

    /// <summary>
    /// Init must have run first, because it is what sets _mainHUD and _category.
    /// </summary>
    public void OnBuildBtnClicked() {
        this._mainHUD.OnBuildBtnClicked(this._category);
    }

    public override void OnPointerEnter(PointerEventData eventData) {
        base.OnPointerEnter(eventData);
        this._fadeDir = 1;
        this.Highlight.gameObject.SetActive(true);
        // Needs an AudioSource on the same object, which Start fetches.
        this._audioSrc.PlayOneShot(this.AudioHover);
    }

    public override void OnPointerExit(PointerEventData eventData) {
        base.OnPointerExit(eventData);
        this._fadeDir = -1;
        this.Highlight.gameObject.SetActive(false);
    }

    public void OnPointerClick(PointerEventData eventData) {
        this._audioSrc.PlayOneShot(this.AudioClick);
    }
}
