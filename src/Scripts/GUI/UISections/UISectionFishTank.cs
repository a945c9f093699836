/*
 * Shows which fish a CFishTank is set to raise and lets the player change it. Build draws an icon
 * label for the current fish and a button that opens an item chooser limited to GDCropFish
 * entries. The chosen entry's name is written to the tank and the label is redrawn. The open
 * chooser is kept in a field so that Destroy can close it along with the section.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISectionFishTank : UISectionContainer
{
    // Member Variables
    private CFishTank _fishTank = null;

    // UISectionItems
    UISectionItemIconText _currentFishLabel = null;
    UIWinItemChooser _itemChooserWin = null;

    // Public Methods
    public UISectionFishTank() : base() { }
    public override void Build()
    {
        base.Build();
        if(_fishTank == null)
        {
            _fishTank = _dataObject as CFishTank;
        }

        GDCropFish fishData = MF.Core.GM.DB.FindDataByType<GDCropFish>(_fishTank.FishCropID, true);
        _currentFishLabel =  _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
        // A missing or unknown fish id shows the translated none text and hides the icon.
        if(fishData != null)
        {
            _currentFishLabel.SetLeftIcon(fishData.SpriteIcon);
        }
        else
        {
            _currentFishLabel.HideLeftIcon();
        }

        _currentFishLabel.SetDescriptor(string.Format(ExtString.Translate("uisecfishtank.currentfish.label",
            fishData == null ? ExtString.Translate("uigen.none") : fishData.DisplayName)));
            
        UISectionItemButton selectCropTypeBtn =  _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        selectCropTypeBtn.SetDescriptor(ExtString.Translate("uisecfishtank.setfish.btn"));
        // Assigning with = replaces any click handler already set on the button.
        selectCropTypeBtn.OnButtonClick = (UISectionItemButton b) => 
        {
            _itemChooserWin = MF.Core.GM.UIMgr.SpawnWindow("ui_itemchooser").GetComponent<UIWinItemChooser>();
            _itemChooserWin.ShowItemQuantities = false;
            _itemChooserWin.LoadItems<GDCropFish>(null, null, null,
                 ExtString.Translate("uiwinheader.choosefish"), false,
                 (gd) =>
                 {
                     // Fish whose NeedsResearchComplete flag is set are filtered out of the
                     // chooser.
                     if (gd.NeedsResearchComplete)
                     {
                         return false;
                     }

                     return true;
                 });
            _itemChooserWin.CBItemChosen += OnCropTypeChosen;

        };
    }

    private void OnCropTypeChosen(UIWinItemChooser chooser, GameData gamedata)
    {
        // The chosen entry's name becomes the tank's crop id, and the label is redrawn from a
        // fresh lookup of that id.
        _fishTank.FishCropID = gamedata.Name;
        GDCropFish fishData = MF.Core.GM.DB.FindDataByType<GDCropFish>(_fishTank.FishCropID, true);
        _currentFishLabel.SetDescriptor(string.Format(ExtString.Translate("uisecfishtank.currentfish.label",
            fishData == null ? ExtString.Translate("uigen.none") : fishData.DisplayName)));

        if(fishData != null)
        {
            _currentFishLabel.SetLeftIcon(fishData.SpriteIcon);
        }
        else
        {
            _currentFishLabel.HideLeftIcon();
        }

        // Once a choice arrives the field is cleared, so Destroy leaves that chooser alone.
        _itemChooserWin = null;
    }

    public override void Destroy()
    {
        base.Destroy();
        if(_itemChooserWin != null)
        {
            _itemChooserWin.Destroy();
            _itemChooserWin = null;
        }

       
    }
}
