/*
 * Drives one research item tile in the research UI. SetData stores the GDResearch, caches the
 * Animator and CanvasGroup, and subscribes to research and currency events. Every event reruns
 * UpdateState, which picks the tooltip, background, colours and progress bar. OnDestroy removes
 * the same four subscriptions. Hover and click do nothing unless Interactable passes, and a click
 * is forwarded to SectionResearch.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class UIResearchItemNode : UIElementBase, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler
{
    public Image Icon;
    public Image Progress;
    public Image BackgroundImage;
    public Color ActiveColor;
    public Color CompleteColor;
    public GameObject Outline;

    public Sprite BGActiveSprite;
    public Sprite BGCompleteSprite;
    public Sprite BGAvailableSprite;
    public Sprite BGLockedSprite;

    public UIFacManagerSectionDataRecovery SectionResearch;

    public Material MissingDiscoveriesMat;

    private Animator _animator;
    private CanvasGroup _canvasGroup;

    /// <summary>
    /// Set only by SetData, and read by nearly every other member, so SetData has to run first.
    /// </summary>
    GDResearch _researchItem;

    public void SetData(GDResearch research)
    {
        _researchItem = research;

        Icon.sprite = _researchItem.SpriteIcon;
        Outline.gameObject.SetActive(false);
        // The components are fetched here rather than on creation, so Show, Hide and the hover
        // handlers rely on SetData having been called.
        _animator = GetComponent<Animator>();
        _canvasGroup = GetComponent<CanvasGroup>();

        // Each subscription here is removed in OnDestroy; adding one means removing it there too.
        MF.Core.GM.ResearchMgr.OnActiveResearchChanged += OnActiveResearchChanged;
        MF.Core.GM.ResearchMgr.OnResearchPerformed += OnResearchPerformed;
        MF.Core.GM.ResearchMgr.OnResearchComplete += OnResearchComplete;

        MF.Core.GM.WorldMgr.Currencies.CBCurrencyAmountChanged += OnCurrencyAmountChanged; ;

        UpdateState();
    }

    public void Show()
    {
        _canvasGroup.alpha = 1;
        _canvasGroup.blocksRaycasts = true;
    }

    public void Hide()
    {
        _canvasGroup.alpha = 0;
        _canvasGroup.blocksRaycasts = false;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        MF.Core.GM.ResearchMgr.OnActiveResearchChanged -= OnActiveResearchChanged;
        MF.Core.GM.ResearchMgr.OnResearchPerformed -= OnResearchPerformed;
        MF.Core.GM.ResearchMgr.OnResearchComplete -= OnResearchComplete;
        MF.Core.GM.WorldMgr.Currencies.CBCurrencyAmountChanged -= OnCurrencyAmountChanged;
    }

    /// <summary>
    /// The first matching case wins: complete, then the manager's active research, then available,
    /// and otherwise locked.
    /// </summary>
    void UpdateState()
    {
        // When Interactable fails, the tooltip shows the translated unknown-research label instead
        // of the item's own text.
        if (Interactable())
        {
            TooltipData.Type = ToolTipType.WordWrap;
            TooltipData.Text = _researchItem.TooltipText;
        }
        else
        {
            TooltipData.Type = ToolTipType.WordWrap;
            TooltipData.Text = ExtString.Translate("reswin.unknownres.label");
        }


        ResearchManager manager = MF.Core.GM.ResearchMgr;

        if (manager.IsResearchComplete(_researchItem))
        {
            BackgroundImage.sprite = BGActiveSprite;
            BackgroundImage.color = Color.white;
            Icon.color = Color.white;
            Progress.gameObject.SetActive(true);
            Progress.fillAmount = 1;
            Progress.color = CompleteColor;
        }
        else if (manager.ActiveResearch == _researchItem)
        {
            BackgroundImage.sprite = BGActiveSprite;
            BackgroundImage.color = Color.white;
            // The manager's progress value is used directly as the fill amount, which an Image
            // treats in the 0 to 1 range.
            Progress.fillAmount = manager.ResearchProgressPercent(_researchItem);
            Icon.color = Color.white;
            Progress.gameObject.SetActive(true);
            Progress.color = ActiveColor;
        }
        else if (_researchItem.AvailableForResearch)
        {
            BackgroundImage.sprite = BGAvailableSprite;
            BackgroundImage.color = Color.white;
            Icon.color = Color.white;
            Progress.gameObject.SetActive(false);
        }
        else
        {
            // Locked items get a red tint and a faded grey icon. The missing-discoveries material
            // is added only when Interactable also fails.
            BackgroundImage.sprite = BGLockedSprite;
            BackgroundImage.color = GenUtil.HexStrToColor("#F22424");
            Icon.color = new Color(.8f, .8f, .8f, 0.6f);
            Progress.gameObject.SetActive(false);

            if (!Interactable())
            {
                Icon.material = MissingDiscoveriesMat;
            }
            else
            {
                Icon.material = null;
            }
        }
    }

    public GDResearch ResearchItem
    {
        get
        {
            return _researchItem;
        }
    }

    /// <summary>
    /// An item with an empty ResearchGroupId is always interactable. Otherwise
    /// FoundRequiredDiscoveries(true) decides.
    /// </summary>
    bool Interactable()
    {
        if (!string.IsNullOrEmpty(_researchItem.ResearchGroupId))
        {
            if (!_researchItem.FoundRequiredDiscoveries(true))
            {
                return false;
            }
        }
        return true;
    }

    void OnResearchComplete(GDResearch research)
    {
        UpdateState();
    }

    void OnCurrencyAmountChanged(GDCurrency currency)
    {
        UpdateState();
    }

    /// <summary>
    /// A null research is ignored. A match is made by Name rather than by reference, and
    /// UpdateState still runs for every other research.
    /// </summary>
    void OnResearchPerformed(GDResearch research)
    {
        if(research == null)
        {
            return;
        }

        if (research.Name == _researchItem.Name)
        {
            Progress.fillAmount = MF.Core.GM.ResearchMgr.ResearchProgressPercent(_researchItem);
        }

        UpdateState();
    }

    public void SetSelected(bool selected)
    {
        Outline.gameObject.SetActive(selected);
    }
    void OnActiveResearchChanged(GDResearch research)
    {
        UpdateState();
    }

    /// <summary>
    /// Resetting the opposite trigger keeps a queued OnExit from firing after OnEnter, and the same
    /// holds the other way round in OnPointerExit.
    /// </summary>
    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);

        if (!Interactable())
        {
            return;
        }
        _animator.ResetTrigger("OnExit");
        _animator.SetTrigger("OnEnter");
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (!Interactable())
        {
            return;
        }
        _animator.ResetTrigger("OnEnter");
        _animator.SetTrigger("OnExit");
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!Interactable())
        {
            return;
        }

        // SectionResearch is an inspector field and is used here without a null check.
        SectionResearch.OnResearchItemClicked(this);
    }
}
