using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of every UI window. A window is shown and hidden through its CanvasGroup (it stays active while hidden),
/// updates itself every frame through OnUpdate, and tells its listeners when it is shown, hidden or destroyed.
/// UIManager.SpawnWindow reads ModalWindow / Escapable / DestroyOnEscape to place it and to close it with Escape.
/// </summary>
public class UIWindowPanel : MonoBehaviour
{
    [Header("Window")]
    [Tooltip("Header label of the window (either one may be set).")]
    public Text HeaderText;
    public TextMeshProUGUI HeaderTextTM;

    [Tooltip("A modal window is spawned inside a modal background that blocks the windows behind it.")]
    public bool ModalWindow = false;
    [Tooltip("The window is pushed on the escape stack when spawned, and the Escape key closes it.")]
    public bool Escapable = false;
    [Tooltip("Escape destroys the window instead of hiding it.")]
    public bool DestroyOnEscape = false;

    protected bool _updateOnHidden = false;

    private bool _visible = true;
    private bool _destroyed = false;
    private CanvasGroup _canvasGroup;

    public Action<UIWindowPanel> CBWindowShow;
    public Action<UIWindowPanel> CBWindowHide;
    public Action<UIWindowPanel> CBWindowDestroyed;

    /// <summary>
    /// The modal background object this window was spawned in (null when the window isn't modal).
    /// </summary>
    public GameObject ModalGO { get; set; }

    public bool Visible
    {
        get { return _visible; }
    }

    public bool Destroyed
    {
        get { return _destroyed; }
    }

    public CanvasGroup canvasGroup
    {
        get
        {
            if (_canvasGroup == null)
            {
                _canvasGroup = GetComponent<CanvasGroup>();
                if (_canvasGroup == null)
                {
                    _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }
            return _canvasGroup;
        }
    }

    private void Update()
    {
        if (_destroyed)
        {
            return;
        }

        if (_visible || _updateOnHidden)
        {
            OnUpdate(Time.unscaledDeltaTime);
        }
    }

    /// <summary>
    /// Called each frame while the window is visible (and while hidden when _updateOnHidden is set).
    /// </summary>
    protected virtual void OnUpdate(float deltatime)
    {
        // update your window in the class that inherits from this.
    }

    public virtual void Init()
    {
        _canvasGroup = canvasGroup;
    }

    public virtual void Show()
    {
        _visible = true;
        canvasGroup.alpha = 1;
        canvasGroup.blocksRaycasts = true;

        if (CBWindowShow != null)
        {
            CBWindowShow(this);
        }
    }

    public virtual void Hide()
    {
        _visible = false;
        canvasGroup.alpha = 0;
        canvasGroup.blocksRaycasts = false;

        if (CBWindowHide != null)
        {
            CBWindowHide(this);
        }
    }

    /// <summary>
    /// Closes the window for good: listeners are told it was hidden (if it was on screen) and destroyed,
    /// then the window (and the modal background it sits in) is destroyed.
    /// </summary>
    public virtual void Destroy()
    {
        if (_destroyed)
        {
            return;
        }
        _destroyed = true;

        if (_visible)
        {
            _visible = false;
            if (CBWindowHide != null)
            {
                CBWindowHide(this);
            }
        }

        if (CBWindowDestroyed != null)
        {
            CBWindowDestroyed(this);
        }

        CBWindowShow = null;
        CBWindowHide = null;
        CBWindowDestroyed = null;

        if (ModalGO != null)
        {
            Destroy(ModalGO);
            ModalGO = null;
        }
        Destroy(gameObject);
    }

    public void SetHeaderText(string headerText)
    {
        if (HeaderText != null)
        {
            HeaderText.text = headerText;
        }

        if (HeaderTextTM != null)
        {
            HeaderTextTM.text = headerText;
        }
    }

    public void SetHeaderTextActive(bool active)
    {
        if (HeaderText != null)
        {
            HeaderText.gameObject.SetActive(active);
        }

        if (HeaderTextTM != null)
        {
            HeaderTextTM.gameObject.SetActive(active);
        }
    }
}
