/*
 * Crop variant that also loads an optional hex algae_color; when that property is absent
 * AlgaeColor stays the default Color value.
 */
using UnityEngine;

public class GDCropAlgae : GDCrop
{
    Color _algaeColor;
    public GDCropAlgae() : base() 
    {}

    public override void OnLoaded()
    {
        base.OnLoaded();
        if(HasPropertyValue("algae_color"))
        {
            _algaeColor = GenUtil.HexStrToColor(GetPropertyValue<string>("algae_color"));
        }
    }

    public Color AlgaeColor => _algaeColor;    
}
