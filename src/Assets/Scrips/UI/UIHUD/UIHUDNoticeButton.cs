/*
 * Shows an event notice button that dismisses itself after 90 seconds of unscaled time without the
 * pointer over it; Critical notices never count down. In the last 12 seconds its canvas group
 * alpha pulses between about 0.25 and 1, and stays at 1 while hovered. Hovering opens the animator
 * and swaps the sprite. A left click runs the notification's callback and a right click dismisses
 * the notice. Dismissal reports through CBNoticeDismissed, then Destroy tears down the
 * notification and the object.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIHUDNoticeButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public Image IconImg;
    public Text Text;
    public Image BtnBackground;

    public Sprite BtnDefault;
    public Sprite BtnHover;

    [HideInInspector]
    public UIEventNotification Notification;

    private Animator _animator;
    private Image _btnImg;
    private CanvasGroup _canvasGroup;
    private float _closeTimer;
    private float _openCloseCooldown;

    private bool _isMouseOver;
    private bool _isFadeUp;

    private YieldRoutine _fadePulseRoutine;

    public Action<UIHUDNoticeButton, UIEventNotification> CBNoticeDismissed;

    public void Init(UIEventNotification n) {
        this._animator = this.GetComponent<Animator>();
        this._btnImg = this.GetComponent<Image>();
        this._canvasGroup = this.GetComponent<CanvasGroup>();
        this._btnImg.sprite = BtnDefault;
        this.BtnBackground.color = n.EventData.NoticeColor;
        this.Notification = n;
        // Seconds left before auto-dismiss. The count uses unscaled time, so the time scale does
        // not slow it.
        this._closeTimer = 90;
        this._isMouseOver = false;
        this._isFadeUp = false;

        this.Text.text = n.EventData.DescriptionId.Translate(n.Args);
        // Falls back to the event's icon when the notice has none. With neither icon, the prefab's
        // sprite stays.
        var sprite = n.SpriteIcon == null ? n.EventData.SpriteIcon : n.SpriteIcon;
        if (sprite != null) {
            this.IconImg.sprite = sprite;
        }
        
    }

    private void Update() {
        // The cooldown counts down with the time manager's raw delta. Only OnPointerEnter checks
        // it, so leaving the button always closes the notice.
        if (this._openCloseCooldown > 0) {
            this._openCloseCooldown -= Singleton<GameManager>.Instance.TimeMgr.DeltaTimeRaw;
        } else {
            this._openCloseCooldown = 0;
        }

        // While hovered, or for Critical notices, the timer holds. A Critical notice therefore
        // never reaches the 12-second pulse or the auto-dismiss.
        if (!_isMouseOver && this.Notification.EventData.Level != Enums.ENoticeLevel.Critical ) {
            this._closeTimer -= Time.unscaledDeltaTime;
        }

        if (this._closeTimer <= 0) {
            if (this.CBNoticeDismissed != null) {
                this.CBNoticeDismissed(this, this.Notification);
            }
            this.Destroy();
        }

        if (this._closeTimer < 12) {
            if (this._isMouseOver) {
                this._canvasGroup.alpha = 1;
                this._isFadeUp = false;
            }
            else if (_isFadeUp) {
                // Alpha steps by 0.02 per frame rather than per second. At 60 fps, a fall from 1
                // to 0.25 takes about 38 frames, or roughly 0.6 seconds.
                this._canvasGroup.alpha += 0.02f;
                if (this._canvasGroup.alpha >= 1) {
                    _isFadeUp = false;
                }
            }
            else {
                this._canvasGroup.alpha -= 0.02f;
                if (this._canvasGroup.alpha <= 0.25) {
                    _isFadeUp = true;
                }
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData) {
        if (eventData.button == PointerEventData.InputButton.Left) {
            if (this.Notification.CBClicked != null) {
                this.Notification.CBClicked(this.Notification.EventData, this);
            }
        }
        if (eventData.button == PointerEventData.InputButton.Right) {
            if (this.CBNoticeDismissed != null) {
                this.CBNoticeDismissed(this, this.Notification);
            }
            this.Destroy();
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        if (this._openCloseCooldown > 0) {
            return;
        }
        this._animator.SetBool("is_open", true);
        this._btnImg.sprite = BtnHover;
        this._isMouseOver = true;
        // A 0.1 second cooldown stops a re-entry from reopening the animator straight after a
        // close.
        this._openCloseCooldown = .1f;
    }

    public void OnPointerExit(PointerEventData eventData) {
        this._animator.SetBool("is_open", false);
        this._btnImg.sprite = BtnDefault;
        this._isMouseOver = false;
        this._openCloseCooldown = .1f;
    }

    public void Destroy() {
        if (this.Notification != null) {
            this.Notification.Destroy();
        }
        Destroy(this.gameObject);
        this.CBNoticeDismissed = null;
    }
}
