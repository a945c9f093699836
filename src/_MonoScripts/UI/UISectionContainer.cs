/*
 * Manages one collapsible block of UI items inside a section panel. Init takes the header label,
 * item container, header button, arrow, hover outline and help button from a UISectionLoader, then
 * calls the virtual Build so a subclass can fill the block. Items added through AddItem are
 * tracked in a list and reparented under the container object. Refresh clears the items and
 * rebuilds them, and Destroy removes listeners, items and the GameObject. Size changes of the
 * RectTransform are reported through CBRectDimensionsChanged, which the owning panel uses to
 * recompute its height. Init must run before most other members, since they dereference the fields
 * it sets.
 */
using System;
using System.Collections.Generic;
using MF.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// UI Section Container is a GameObject that holds items to display within a section of the UI.
/// </summary>
public class UISectionContainer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private Text _headerLabel;
    private TextMeshProUGUI _headerLabelTM;
    private GameObject _container;

    private Button _headerButton;
    private Image _headerButtonArrow;
    private Sprite _spriteArrowDown;
    private NicerOutline _hoverOutline;

    private Button _helpBtn;
    private string _helpTopicID;
    
    private List<UISectionItem> _sectionItems;
    private RectTransform _rectTransform;

    /// <summary>
    /// Set by Init to the panel that created this container.
    /// </summary>
    protected UISectionPanel _parentWin;
    protected object _dataObject;
    /// <summary>
    /// When true the item container is hidden. The header button toggles it and SetCollapsed sets
    /// it.
    /// </summary>
    protected bool _collapsed;

    /// <summary>
    /// Invoked from OnRectTransformDimensionsChange with this container and its RectTransform.
    /// UISectionPanel subscribes to it when the section is added.
    /// </summary>
    public Action<UISectionContainer, RectTransform> CBRectDimensionsChanged;
    
    /// <summary>
    /// Initialize The Window With Loader Script and Passed In Data.
    /// </summary>
    public void Init(UISectionLoader loader, string headerTextID, string guideTopicID, UISectionPanel parentWindow)
    {
        _headerLabel = loader.HeaderLabel;
        _headerLabelTM = loader.HeaderLabelTM;
        // The ID is translated before display. Whichever of the Text or TextMeshPro labels the
        // loader supplied receives the result.
        SetHeader(headerTextID.Translate());
        
        _container = loader.Container;
        // Cached here and exposed by the RectTransform property, which stays null until Init runs.
        _rectTransform = GetComponent<RectTransform>();
        _parentWin = parentWindow;
        _collapsed = false;

        // The arrow, outline and help button are wired only when the loader has a header button.
        // ShowHeader, SetCollapsed and SetHelpTopic rely on the fields set in this block.
        if (loader.HeaderButton != null)
        {
            _headerButton = loader.HeaderButton;
            _headerButton.onClick.AddListener(OnHeaderButtonClicked);
            
            _headerButtonArrow = loader.HeaderButtonArrow;
            _spriteArrowDown = loader.ArrowDownSprite;
            _hoverOutline = loader.HoverOutline;
            if (_hoverOutline != null)
            {
                _hoverOutline.enabled = false;
            }

            _helpBtn = loader.HelpButton;
            // The help button starts hidden and is shown only by SetHelpTopic with a non-empty
            // topic.
            _helpBtn.gameObject.SetActive(false);
            if (!string.IsNullOrEmpty(guideTopicID))
            {
                SetHelpTopic(guideTopicID);
            }
        }
        
        // Build runs last, so a subclass sees every field populated, including the data object
        // that the panel sets before calling Init.
        Build();
    }

    private void OnRectTransformDimensionsChange()
    {
        if (CBRectDimensionsChanged != null)
        {
            CBRectDimensionsChanged(this, _rectTransform);
        }
    }

    public void SetHeader(string headerText)
    {
        if (_headerLabel != null)
        {
            _headerLabel.text = headerText;    
        }

        if (_headerLabelTM != null)
        {
            _headerLabelTM.text = headerText;
        }
    }

    /// <summary>
    /// SetItemSpacing and SetItemPadding require a VerticalLayoutGroup on the container object.
    /// </summary>
    public void SetItemSpacing(int spacing)
    {
        var layoutGroup = _container.GetComponent<VerticalLayoutGroup>();
        layoutGroup.spacing = spacing;
    }

    public void SetItemPadding(RectOffset padding)
    {
        var layoutGroup = _container.GetComponent<VerticalLayoutGroup>();
        layoutGroup.padding = padding;
    }

    public void ShowHeader()
    {
        _headerButton.gameObject.SetActive(true);
    }

    public void HideHeader()
    {
        if (_headerButton.gameObject != null)
        {
            _headerButton.gameObject.SetActive(false);
        }
    }

    public void SetHelpTopic(string helpTopic)
    {
        if (string.IsNullOrEmpty(helpTopic))
        {
            return;
        }

        _helpTopicID = helpTopic;
        _helpBtn.gameObject.SetActive(true);
        // Each call adds another listener. Refresh removes them all and re-adds exactly one.
        _helpBtn.onClick.AddListener(OnHeaderHelpClicked);
    }

    private void OnHeaderHelpClicked()
    {
        Singleton<GameManager>.Instance.UIMgr.GameHUD.UIFacilityManagement.ShowGuideSection(_helpTopicID);
    }

    public UISectionPanel ParentWin
    {
        get { return _parentWin; }
    }

    public RectTransform RectTransform
    {
        get { return _rectTransform; }
    }

    public List<UISectionItem> SectionItems
    {
        get { return _sectionItems; }
    }

    public object DataObject
    {
        get { return _dataObject; }
    }

    private void OnHeaderButtonClicked()
    {
        _collapsed = !_collapsed;
        UpdateCollapsedState();
    }

    public void SetCollapsed(bool val)
    {
        _collapsed = val;
        UpdateCollapsedState();
    }

    /// <summary>
    /// Both states use the same down-arrow sprite. Collapsing rotates it 90 degrees about z, and
    /// expanding resets the rotation.
    /// </summary>
    private void UpdateCollapsedState()
    {
        if (_collapsed)
        {
            _container.SetActive(false);
            _headerButtonArrow.sprite = _spriteArrowDown;
            _headerButtonArrow.rectTransform.localRotation = Quaternion.Euler(0, 0, 90);
        }
        else
        {
            _container.SetActive(true); 
            _headerButtonArrow.sprite = _spriteArrowDown;
            _headerButtonArrow.rectTransform.localRotation = Quaternion.identity;
        }
    }
    
    public void SetDataObject(object gd)
    {
        _dataObject = gd;
    }
    
    /// <summary>
    /// The list is created on the first added item. Passing false to SetParent keeps the item's
    /// local layout values, so the layout group positions it.
    /// </summary>
    public void AddItem(UISectionItem item)
    {
        if (_sectionItems == null)
        {
            _sectionItems = new List<UISectionItem>();
        }
        
        _sectionItems.Add(item);
        item.transform.SetParent(_container.transform, false);
    }
    
    public void RemoveItem(UISectionItem item, bool destroy=true)
    {
        // An item not in the list is ignored. With destroy false, the item is only untracked and
        // stays under the container transform.
        if (_sectionItems.Contains(item))
        {
            if (destroy)
            {
                item.Destroy();
            }
            
            _sectionItems.Remove(item);
        }
    }

    public void ClearItems()
    {
        if (_sectionItems == null)
        {
            return;
        }
        
        foreach (var item in _sectionItems)
        {
            // Entries whose objects were already destroyed compare equal to null in Unity and are
            // skipped.
            if (item == null)
            {
                continue;
            }
            
            item.Destroy();
        }
        
        _sectionItems.Clear();

        if (_container != null)
        {
            // Destroys every child of the container, including objects placed there without
            // AddItem.
            GenUtil.DestroyChildren(_container.transform);
        }
    }

    public virtual void Build()
    {
        // build your content here in the implementing class
    }

    /// <summary>
    /// Listeners are removed before being re-added, so repeated refreshes leave one handler per
    /// button. Items are then cleared and Build runs again.
    /// </summary>
    public virtual void Refresh()
    {
        if (_headerButton != null)
        {
            _headerButton.onClick.RemoveAllListeners();
            _headerButton.onClick.AddListener(OnHeaderButtonClicked);
        }

        if (_helpBtn != null)
        {
            _helpBtn.onClick.RemoveAllListeners();
            if (!string.IsNullOrEmpty(_helpTopicID))
            {
                _helpBtn.onClick.AddListener(OnHeaderHelpClicked);
            }
        }
        
        ClearItems();
        Build();
    }

    public virtual void Destroy()
    {
        if (_headerButton != null)
        {
            // Setting onClick to null drops the whole event rather than only its listeners.
            _headerButton.onClick = null;
        }
        
        if (_helpBtn != null)
        {
            _helpBtn.onClick = null;
        }
        
        ClearItems();
        // Cleared so the panel is no longer notified while the object is being destroyed.
        CBRectDimensionsChanged = null;
        Destroy(gameObject);
    }

    /// <summary>
    /// The hover outline appears only when the loader supplied one, and it is disabled again on
    /// pointer exit.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (_hoverOutline != null)
        {
            _hoverOutline.enabled = true;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (_hoverOutline != null)
        {
            _hoverOutline.enabled = false;
        }
    }
}
