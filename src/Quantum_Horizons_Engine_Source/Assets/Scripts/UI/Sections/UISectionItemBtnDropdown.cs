/*
 * Builds a custom dropdown out of a template row: each added option is stored as data, and the
 * whole row list is rebuilt from that data by cloning the template into the list's content
 * container. Clicking a row makes its DropdownButtonItem raise CBItemClicked, which the dropdown
 * resolves back to an index and mirrors into the header text and icon. The container and toggle
 * group are assigned in OnInit and must exist before any option is added, because the rebuild
 * reads both. When SelectMultiple is false, every row joins one ToggleGroup, so turning one row on
 * turns the others off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISectionItemBtnDropdown : UISectionItem, IGameInitNotifier
{
    public Text Label;
    public Image ButtonIcon;
    public Text ButtonText;
    public GameObject TemplateItem;
    public GameObject TemplateList;

    /// <summary>
    /// Parent of the cloned rows, found under TemplateList at the child path Viewport/Content.
    /// </summary>
    private GameObject _listContainer;

    public bool SelectMultiple;
    private ToggleGroup _toggleGroup;

    /// <summary>
    /// _options holds the data and _optionButtonItems holds the spawned rows; UpdateOptions
    /// rebuilds the rows from the data, so the two lists stay the same length and share indices.
    /// </summary>
    private List<Dropdown.OptionData> _options = new List<Dropdown.OptionData>();
    private List<DropdownButtonItem> _optionButtonItems = new List<DropdownButtonItem>();
    private int _selectedIndex;

    public void OnGameManagerInit(GameManager gm)
    {
        // Setup comes before the AddOption calls because each of them rebuilds rows under
        // _listContainer, which OnInit assigns.
        Init();

        AddOption("Test 1", null, string.Empty);
        AddOption("Test 2", null, string.Empty);
        AddOption("Test 3", null, string.Empty);
        SetSelectedOption(0);
    }

    void Start()
    {
    }

    public override void OnInit()
    {
        base.OnInit();

        _listContainer = TemplateList.transform.Find("Viewport/Content").gameObject;
        _toggleGroup = TemplateList.GetComponent<ToggleGroup>();

        // The template stays hidden; UpdateOptions activates each clone after filling it in.
        TemplateItem.SetActive(false);

        TooltipData.Type = ToolTipType.WordWrap;
        TooltipData.Text = "Sort Type";
    }

    public void AddOption(string displayText, Sprite icon, string data)
    {
        // Every add rebuilds all rows, so adding three options one at a time instantiates 1 + 2 +
        // 3 = 6 rows in total.
        _options.Add(new CustomDropDownOptionData(displayText, icon, data));
        UpdateOptions();
    }


    public void SetSelectedOption(int idx)
    {
        // Bounds are checked against the spawned rows, which match _options one to one; an
        // out-of-range index leaves the selection and the header unchanged.
        if(idx < 0 || idx >= _optionButtonItems.Count)
        {
            return;
        }

        // In single-select mode, turning this toggle on lets the ToggleGroup switch the previously
        // active row off.
        _optionButtonItems[idx].toggle.isOn = true;
        _selectedIndex = idx;
        var selectedOption = GetSelectedOption();

        if(ButtonText != null)
        {
            ButtonText.text = selectedOption.text;
        }

        if(ButtonIcon != null)
        {
            ButtonIcon.sprite = selectedOption.image;
        }
    }

    public CustomDropDownOptionData GetSelectedOption()
    {
        // AddOption only stores CustomDropDownOptionData, so the cast succeeds; _options must not
        // be empty, since _selectedIndex is read directly.
        return _options[_selectedIndex] as CustomDropDownOptionData;
    }

    public void ClearOptions()
    {
        // Rows are destroyed before the data is cleared; the header text and icon keep their last
        // values.
        ClearOptionGameObjects();
        _options.Clear();
        _selectedIndex = 0;
    }

    private void ClearOptionGameObjects()
    {
        // The template lives under the same container, so it is detached first to survive
        // DestroyChildren and then reattached with its local layout kept.
        TemplateItem.transform.SetParent(null);
        GenUtil.DestroyChildren(_listContainer.transform);
        TemplateItem.transform.SetParent(_listContainer.transform, false);
        _optionButtonItems.Clear();
    }

    public override void SetDescriptor(string descriptor)
    {
        Label.text = descriptor;
    }

    public void OnOpenListButtonClicked()
    {
        TemplateList.SetActive(!TemplateList.activeSelf);
    }

    private void UpdateOptions()
    {
        ClearOptionGameObjects();

        int i = 0;
        foreach(var option in _options)
        {
            // Each clone is named "Option Item i", and OnOptionItemClicked matches rows by this
            // name to find their index.
            var optionGO = GameObject.Instantiate(TemplateItem, _listContainer.transform);
            optionGO.name = "Option Item " + i;

            var dropDownButtonItem = optionGO.AddComponent<DropdownButtonItem>();
            dropDownButtonItem.image = optionGO.transform.Find("Item Icon").GetComponent<Image>();
            if(option.image == null)
            {
                dropDownButtonItem.image.gameObject.SetActive(false);
            }
            else
            {
                dropDownButtonItem.image.gameObject.SetActive(true);
                dropDownButtonItem.image.sprite = option.image;
            }

            dropDownButtonItem.text = optionGO.transform.Find("Item Label").GetComponent<Text>();
            dropDownButtonItem.text.text = option.text;
            
            dropDownButtonItem.toggle = optionGO.transform.GetComponent<Toggle>();
            dropDownButtonItem.toggle.isOn = false;

            dropDownButtonItem.CBItemClicked += OnOptionItemClicked;

            // With SelectMultiple set, the rows stay ungrouped, so the group may report no active
            // toggle and the click handler falls back to the clicked row's own toggle.
            if (!SelectMultiple)
            {
                // assign toggle to group
                dropDownButtonItem.toggle.group = _toggleGroup;
            }

            dropDownButtonItem.rectTransform = optionGO.transform.GetComponent<RectTransform>();
            dropDownButtonItem.rectTransform.localScale = Vector3.one;

            optionGO.SetActive(true);
            _optionButtonItems.Add(dropDownButtonItem);
            i++;
        }
    }

    private void OnToggleValueChanged(bool isOn)
    {
        
    }

    private void OnOptionItemClicked(DropdownButtonItem btnItem)
    {
        // In single-select mode, the group's active toggle is the chosen row; if the group reports
        // none, the clicked row's toggle is used instead.
        Toggle activeToggle = _toggleGroup.ActiveToggles().FirstOrDefault() ?? btnItem.toggle;

        // find the index of the selected toggle
        var selectedIndex = 0;
        // Names are unique within one rebuild: clicking the third row matches "Option Item 2" and
        // yields index 2, and no match leaves the index at 0.
        for(int i = 0; i < _optionButtonItems.Count; i++)
        {
            if(_optionButtonItems[i].toggle.gameObject.name == activeToggle.gameObject.name)
            {
                selectedIndex = i;
                break;
            }
        }

        _selectedIndex = selectedIndex;
        var selectedOption = GetSelectedOption();

        if(ButtonText != null)
        {
            ButtonText.text = selectedOption.text;
        }

        if(ButtonIcon != null)
        {
            ButtonIcon.sprite = selectedOption.image;
        }

        Debug.Log("Selected Index: " + _selectedIndex);
    }
}

/// <summary>
/// Per-row component added at runtime by UpdateOptions; it holds the row's icon, label, toggle and
/// rect, and forwards pointer clicks through CBItemClicked.
/// </summary>
public class DropdownButtonItem : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler, ICancelHandler
{
    public Image image { get; set; }
    public RectTransform rectTransform { get; set; }
    public Text text { get; set; }
    public Toggle toggle { get; set; }

    public System.Action<DropdownButtonItem> CBItemClicked;

    public virtual void OnCancel(BaseEventData eventData)
    {
        
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        CBItemClicked?.Invoke(this);
    }

    public void OnDestroy()
    {
        // Drops subscribers so the destroyed row no longer holds the dropdown's handler.
        CBItemClicked = null;
    }
}
