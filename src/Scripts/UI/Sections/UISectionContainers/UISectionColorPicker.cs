/*
 * Builds a ten-column grid of colour swatches from the palette_default colour palette and reports
 * the hex string of a clicked swatch through CBColorPicked. SetSelectedColor marks the swatches
 * matching a given hex colour, and Destroy drops the callback and button list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class UISectionColorPicker : UISectionContainer
{
    private List<UISectionItemColorButton> _colorButtons;
    public Action<UISectionColorPicker, string> CBColorPicked;

    public UISectionColorPicker() { }

    public override void Build()
    {
        base.Build();

        UISectionItemGrid colorGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
        colorGrid.SetDescriptor(null);
        colorGrid.ShowProgress(false);
        // Fixed ten columns of 16 by 16 cells spaced 4 apart, so a 25-colour palette fills three
        // rows.
        colorGrid.LayoutGrid.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
        colorGrid.LayoutGrid.constraintCount = 10;
        colorGrid.LayoutGrid.spacing = new Vector2(4, 4);
        colorGrid.SetCellSize(16, 16);

        _colorButtons = new List<UISectionItemColorButton>();

        GDColorPalette palette = MF.Core.GM.DB.FindDataByType<GDColorPalette>("palette_default");
        foreach (string hexColor in palette.HexColors)
        {
            // Buttons are created with no parent section and placed into the grid instead; a click
            // only raises the callback, with no picker shown.
            UISectionItemColorButton colorBtn = _parentWin.AddItem(UISectionItemType.ColorButton, null) as UISectionItemColorButton;
            colorBtn.SetHexColor(hexColor);
            colorBtn.CBColorClicked += OnColorClicked;
            colorBtn.ShowPickerOnClick = false;
            colorGrid.AddGridItem(colorBtn);
            _colorButtons.Add(colorBtn);
        }
    }

    public void SetSelectedColor(string hexColor)
    {
        // Parsed with alpha 1 and compared by exact Color equality, so every button whose colour
        // matches exactly is selected and all others are cleared.
        Color selectedColor = GenUtil.HexStrToColor(hexColor, 1);
        foreach (UISectionItemColorButton btn in _colorButtons) {
            if (btn.GetColor() == selectedColor) {
                btn.SetSelected(true);
            }
            else {
                btn.SetSelected(false);
            }
        }
    }

    void OnColorClicked(UISectionItemColorButton btn, string hexColor)
    {
        if (CBColorPicked != null) {
            CBColorPicked(this, hexColor);
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        CBColorPicked = null;
        _colorButtons.Clear();
        _colorButtons = null;
    }
}
