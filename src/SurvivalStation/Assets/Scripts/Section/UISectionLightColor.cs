/*
 * Shows a colour button that is set to the light colour of the CLightSource taken from the data
 * object. A chosen hex string is converted to a Color and applied to that light source.
 */
using UnityEngine;

public class UISectionLightColor : UISectionContainer {

    private UISectionItemColorButton _activeBtn;
    private CLightSource _lightSource;

    public UISectionLightColor():base()
    {

    }

    public override void Build()
    {
        base.Build();
        if(_lightSource == null)
        {
            // The data object is cast once and kept for later rebuilds.
            _lightSource = _dataObject as CLightSource;
        }

        _activeBtn = _parentWin.AddItem(UISectionItemType.ColorButton, this) as UISectionItemColorButton;
        _activeBtn.SetColor(_lightSource.LightColor);
        _activeBtn.CBColorSelected += OnColorSelected;
    }

    private void OnColorSelected(UISectionItemColorButton btn, string hexColor)
    {
        // The selection arrives as a hex string and is converted with GenUtil before being applied
        // to the light.
        Color color = GenUtil.HexStrToColor(hexColor);
        _lightSource.SetColor(color);
    }


}
