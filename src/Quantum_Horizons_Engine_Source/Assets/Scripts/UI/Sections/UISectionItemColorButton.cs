/*
 * Colour swatch button that stores its colour as a hex string and tints its icon from it. Clicking
 * opens, or reuses, a colour picker window next to the swatch, seeded with the current hex.
 * Picking a colour stores it, closes the picker and raises CBColorSelected. CBColorClicked fires
 * on every click, whether or not the picker is shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UISectionItemColorButton : UISectionItem
{
    public Button ColorButton;
    public Image ColorButtonIcon;

    public Image OutlineSelectImage;

    public System.Action<UISectionItemColorButton, string> CBColorClicked;
    public System.Action<UISectionItemColorButton, string> CBColorSelected;

    private string _hexColor;

    private UIWinColorPicker _picker;

    private bool _showColorPicker = true;

    public override void OnInit()
    {
        base.OnInit();
        OutlineSelectImage.gameObject.SetActive(false);
        ColorButton.onClick.AddListener(OnColorButtonClicked);
    }

    public bool ShowPickerOnClick
    {
        get
        {
            return _showColorPicker;
        }
        set
        {
            _showColorPicker = value;
        }
    }

    public void HideColorPicker()
    {
        if (_picker != null)
        {
            _picker.CBColorPicked -= OnColorPicked;
            _picker.Destroy();
            _picker = null;
        }
    }

    private void OnColorButtonClicked()
    {
        if (_showColorPicker)
        {
            // One picker per button: it is spawned on the first click and reused until
            // HideColorPicker or Destroy releases it.
            if (_picker == null)
            {
                var pickerGO = GameManager.Instance.UIMgr.SpawnWindow("ui_wincolorchooser");
                _picker = pickerGO.GetComponent<UIWinColorPicker>();
                _picker.CBColorPicked += OnColorPicked;
            }

            _picker.SetColor(_hexColor);

            var pickerRect = _picker.GetComponent<RectTransform>();
            var myRectPos = GetComponent<RectTransform>().position;
            // Places the picker 50 units left of this button's world position, at the same height.
            myRectPos.x = myRectPos.x - 50f;
            pickerRect.position = myRectPos;
        }

        if (CBColorClicked != null)
        {
            CBColorClicked(this, _hexColor);
        }
    }

    private void OnColorPicked(UIWinColorPicker picker, string hexColor)
    {
        SetHexColor(hexColor);

        // The picker is destroyed before CBColorSelected runs, so handlers see no open picker.
        HideColorPicker();

        if (CBColorSelected != null)
        {
            CBColorSelected(this, hexColor);
        }
    }

    public void SetSelected(bool selected)
    {
        if (selected)
        {
            OutlineSelectImage.gameObject.SetActive(true);
        }
        else
        {
            OutlineSelectImage.gameObject.SetActive(false);
        }
    }

    public override void SetColor(Color c)
    {
        // ToHtmlStringRGB drops alpha and adds no leading '#', so pure red becomes "FF0000".
        string str = ColorUtility.ToHtmlStringRGB(c);
        SetHexColor(str);
    }

    public override void SetHexColor(string hexColor)
    {
        _hexColor = hexColor;
        Color c = GenUtil.HexStrToColor(hexColor);
        ColorButtonIcon.color = c;
    }

    public Color GetColor()
    {
        return GenUtil.HexStrToColor(_hexColor);
    }

    public override void Destroy()
    {
        base.Destroy();

        // Replacing the onClick event object discards the listener added in OnInit.
        ColorButton.onClick = null;

        CBColorClicked = null;

        if(_picker != null)
        {
            _picker.Destroy();
            _picker = null;
        }
    }
}
