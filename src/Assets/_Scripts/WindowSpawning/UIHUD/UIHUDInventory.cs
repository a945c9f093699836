/*
 * Hosts the HUD inventory section and four toggles that set its display options: zero-quantity
 * items, category grouping, and alphabetical or quantity sorting. Start wires every toggle to one
 * handler that branches on the toggle's custom data, then selects quantity sorting. The same three
 * options are written to save XML and read back from it. Loading sets both the toggles and the
 * section so that they agree. The background colour changes while the pointer is over the panel.
 */
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIHUDInventory : UISectionPanel, IPointerEnterHandler, IPointerExitHandler, ISaveLoadXml
{
    public Image BackgroundImage;
    public Color BackgroundColor;
    public Color BackgroundHoverColor;

    public UISectionItemToggle ShowByListToggle;
    public UISectionItemToggle ShowZeroQuantity;
    public UISectionItemToggle SortAlphabeticalToggle;
    public UISectionItemToggle SortQtyToggle;

    /// <summary>
    /// Set in BuildSections; the toggle handler and save/load both read and write it.
    /// </summary>
    private UISectionHUDInventory _hudInv;
    
    private void Start()
    {
        Init();
        Refresh();

        BackgroundImage.color = BackgroundColor;
        
        ShowByListToggle.Init();
        ShowByListToggle.OnValueChanged += OnSortToggleChanged;
        
        ShowZeroQuantity.Init();
        ShowZeroQuantity.OnValueChanged += OnSortToggleChanged;
        
        SortAlphabeticalToggle.Init();
        SortAlphabeticalToggle.OnValueChanged += OnSortToggleChanged;
        
        SortQtyToggle.Init();
        SortQtyToggle.OnValueChanged += OnSortToggleChanged;
        
        // Runs after the handlers are attached, so any change event it raises reaches
        // OnSortToggleChanged.
        SortQtyToggle.SetValue(true, true);
    }

    private void OnSortToggleChanged(UISectionItemToggle sortToggle)
    {
        switch (sortToggle.CustomData)
        {
            case "zero_quantity":
                // The two display toggles are inverted, so a toggle that is on turns its option
                // off. For example, zero_quantity switched on sets ShowZeroQuantity to false.
                _hudInv.ShowZeroQuantity = !sortToggle.toggle.isOn;
                break;
            case "showlist":
                _hudInv.ShowCategories = !sortToggle.toggle.isOn;
                break;
            case "alphabetical":
                // Switching a sort toggle off does nothing; only the toggle being turned on sets
                // SortType.
                if (sortToggle.toggle.isOn)
                {
                    _hudInv.SortType = UISectionHUDInventory.EInvSortType.Alphabetical;
                }
                break;
            case "quantity":
                if (sortToggle.toggle.isOn)
                {
                    _hudInv.SortType = UISectionHUDInventory.EInvSortType.Quantity;   
                }
                break;
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        
        ShowByListToggle.Destroy();
        ShowZeroQuantity.Destroy();
        SortAlphabeticalToggle.Destroy();
        SortQtyToggle.Destroy();
    }

    protected override void BuildSections()
    {
        base.BuildSections();
        
        _hudInv = AddSection<UISectionHUDInventory>("Inventory", string.Empty, string.Empty, "UI/UISection");
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        BackgroundImage.color = BackgroundHoverColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        BackgroundImage.color = BackgroundColor;
    }

    public string RootNodeID()
    {
        return "uihud_inventory";
    }

    public void OnSaveGame(XmlWriter writer)
    {
        writer.WriteStartElement(RootNodeID());

        writer.WriteElementString("zero_qty", _hudInv.ShowZeroQuantity.ToString());
        writer.WriteElementString("cats", _hudInv.ShowCategories.ToString());
        // The sort type is stored as its integer value and read back as the enum on load.
        writer.WriteElementString("sort_t", ((int)_hudInv.SortType).ToString());
        
        writer.WriteEndElement();
    }

    public void OnLoadGame(XmlNode node)
    {
        var el = node as XmlElement;
        // zero_qty
        bool showZeroQty = true;
        // Each option is applied only when the helper reports that it found and parsed the
        // element; otherwise the current setting stays.
        if (XmlUtil.XmlNodeBoolValue(el, "zero_qty", out showZeroQty))
        { 
            ShowZeroQuantity.SetValue(!showZeroQty, true); // must inverse the bool due to language reasons
            _hudInv.ShowZeroQuantity = showZeroQty;
        }
        // cats
        bool byCat = false;
        if (XmlUtil.XmlNodeBoolValue(el, "cats", out byCat))
        {
            ShowByListToggle.SetValue(!byCat, true);
            _hudInv.ShowCategories = byCat;
        }
        // sort_t
        object sortType;
        // A sort value other than Alphabetical or Quantity still sets SortType but leaves both
        // toggles unchanged.
        if (XmlUtil.XmlNodeEnumValue(el, "sort_t", typeof(UISectionHUDInventory.EInvSortType), out sortType))
        {
            var st = (UISectionHUDInventory.EInvSortType)sortType;
            switch (st)
            {
                case UISectionHUDInventory.EInvSortType.Alphabetical:
                    SortAlphabeticalToggle.SetValue(true, true);
                    SortQtyToggle.SetValue(false, true);
                    break;
                case UISectionHUDInventory.EInvSortType.Quantity:
                    SortAlphabeticalToggle.SetValue(false, true);
                    SortQtyToggle.SetValue(true, true);
                    break;
            }
            _hudInv.SortType = st;
        }
    }
}
