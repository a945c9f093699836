/*
 * A collapsible list of child toggles under a header toggle that acts as "all". OnInit resets the
 * state, hides the item template, collapses the list, records the check color and attaches the
 * header handler. AddItem clones the template into the container for each entry. Changing the
 * header pushes its value to every child. Changing a child recomputes the header, which is on when
 * any child is on and is tinted with the partial color when any child is off. Two flags stop the
 * header and child handlers from triggering each other.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class UISectionItemToggleListGroup : UISectionItem
{
	public GameObject      			        ListContainer;
    public GameObject                       ListItemTemplate;

    public Sprite                           ArrowRight;
    public Sprite                           ArrowDown;

    public Image                            HeaderArrow;
    public TextMeshProUGUI                  HeaderText;
    public Toggle                           HeaderToggle;
    public Image                            HeaderToggleCheck;

    /// <summary>
    /// The list starts collapsed; OnHeaderClicked flips this value.
    /// </summary>
    private bool                            _open = false;
    private List<UIItemToggleListItem>      _items;
    /// <summary>
    /// Set while UpdateHeaderToggle writes HeaderToggle.isOn, so that write is not handled as a
    /// user click.
    /// </summary>
    private bool                            _ignoreHeaderCallback = false;
    /// <summary>
    /// Set while the header pushes its value to the children, so each child change does not play
    /// its own sound and recompute the header.
    /// </summary>
    private bool                            _ignoreItemCallback = false;


    Color HeaderCheckColorNormal;
    Color HeaderCheckColorPartial;
    

    public override void OnInit()
    {
        base.OnInit();
        _open = false;
        _ignoreHeaderCallback = false;
        _ignoreItemCallback = false;
        _items = new List<UIItemToggleListItem>();
        // The template stays inactive and only its clones are shown; AddItem activates each clone.
        ListItemTemplate.SetActive(false);

        UpdateCollapseState();

        // Records the check color set in the editor before anything tints it, so
        // UpdateHeaderToggle can restore it.
        HeaderCheckColorNormal = HeaderToggleCheck.color;
        HeaderCheckColorPartial = new Color(240.0f / 255.0f, 159.0f / 255.0f, 15.0f / 255.0f);

        HeaderToggle.onValueChanged.AddListener(OnHeaderToggleChanged);
    }


    public override void Destroy()
    {
        base.Destroy();

        // Each child is destroyed and the list emptied, so a later AddItem starts from an empty
        // group.
        foreach(var item in _items)
        {
            item.Destroy();
        }

        _items.Clear();
    }


    public override void SetDescriptor(string descriptor)
    {
        HeaderText.text = descriptor;
    }


    public void OnHeaderClicked()
    {
        _open = !_open;
        UpdateCollapseState();
    }


    private void UpdateCollapseState()
    {
        if(_open)
        {
            HeaderArrow.sprite = ArrowDown;
            ListContainer.SetActive(true);
        }
        else
        {
            HeaderArrow.sprite = ArrowRight;
            ListContainer.SetActive(false);
        }
    }


    /// <summary>
    /// Triggered when the user clicks the toggle for the parent item, not the children.
    /// </summary>
    private void OnHeaderToggleChanged(bool val)
    {
        if(_ignoreHeaderCallback)
        {
            return;
        }


        // With the flag set, OnItemValueChanged returns early for every child written below. The
        // sound and the header recompute then run once after the loop.
        _ignoreItemCallback = true;
        foreach(var item in _items)
        {
            item.Toggle.isOn = HeaderToggle.isOn;
        }

        Singleton<GameManager>.Instance.AudioMgr.PlayUIOneShot("Audio/UI/sfx_UIToggleClick");
        // The header is recomputed after the push, so its tint ends up at the normal color unless
        // some child stayed off.
        UpdateHeaderToggle();
        _ignoreItemCallback = false;
    }


    public List<UIItemToggleListItem> Items
    {
        get 
        {
            return _items;
        }
    }


    /// <summary>
    /// Creates a new child list item.
    /// </summary>
    public void AddItem(Sprite icon, string text, string data, bool toggleState)
    {
        // Each clone is parented to the list container, so collapsing the group hides it as well.
        GameObject           newItem = GameObject.Instantiate(ListItemTemplate, ListContainer.transform);
        newItem.SetActive(true);

        UIItemToggleListItem toggleItem = newItem.GetComponent<UIItemToggleListItem>();
        _items.Add(toggleItem);
        toggleItem.SetData(icon, text, toggleState, data);
        // The handler is attached after SetData, so only later changes reach OnItemValueChanged.
        toggleItem.CBValueChanged += OnItemValueChanged;

        // Recomputes the header so it includes the new child's state.
        UpdateHeaderToggle();
    }


    private void OnItemValueChanged(UIItemToggleListItem item, bool value, string data)
    {
        if(_ignoreItemCallback)
        {
            return;
        }

        Singleton<GameManager>.Instance.AudioMgr.PlayUIOneShot("Audio/UI/sfx_UIToggleClick");
        UpdateHeaderToggle();
    }



    /// <summary>
    /// Sets the state of all child items.
    /// </summary>
    public void SetSelectedAll(bool selected)
    {
        foreach (var item in _items)
        {
            item.SetValue(selected);
        }

        // The header is recomputed once after all children are set, instead of once per child.
        UpdateHeaderToggle();
    }


    /// <summary>
    /// Updates the "all" toggle to reflect the state of all child toggles.
    /// </summary>
    private void UpdateHeaderToggle()
    {
        // Setting isOn on a Unity Toggle raises onValueChanged. Without this flag,
        // OnHeaderToggleChanged would run and push the header's value back to every child.
        _ignoreHeaderCallback = true;
        HeaderToggle.isOn = false;
        HeaderToggleCheck.color = HeaderCheckColorNormal;

        bool partialState = false;

        // Example: children on, off, on give a header that is on with the partial tint. Children
        // all off give a header that is off with the partial tint. With no children, the header is
        // off with the normal tint.
        foreach (var item in _items)
        {
            if(item.Toggle.isOn)
            {
                HeaderToggle.isOn = true;
            }
            else
            {
                partialState = true;
            }
            
        }

        if(partialState)
        {
            HeaderToggleCheck.color = HeaderCheckColorPartial;
        }

        _ignoreHeaderCallback = false;
    }
}
