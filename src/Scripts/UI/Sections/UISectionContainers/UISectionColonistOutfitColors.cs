/*
 * Shows a row of color buttons, one per outfit color of a colonist, or a "none" text when the
 * colonist has none. Each button stores its color index in CustomData; choosing a color writes it
 * to the colonist at that index and redraws the portrait. _activeBtn tracks the button whose
 * picker was opened last, so opening another picker hides the previous one, and Destroy hides any
 * that is still open. The section subscribes to no colonist events, so the buttons show the colors
 * read at build time.
 */
using UnityEngine;

/// <summary>
/// One color button per outfit color of a colonist; picking a color repaints that part of the outfit.
/// </summary>
public class UISectionColonistOutfitColors : UISectionContainer
{
    GDColonist _colonist;
    /// <summary>
    /// The button whose color picker was opened last, or null.
    /// </summary>
    UISectionItemColorButton _activeBtn;

    public UISectionColonistOutfitColors() { }

    public override void Build()
    {
        base.Build();

        if (_colonist == null)
        {
            _colonist = FindColonist();
            if (_colonist == null)
            {
                return;
            }
        }

        // Zero or a negative count shows the "none" text instead of an empty group.
        if (_colonist.NumOutfitColors <= 0)
        {
            _parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor(ExtString.Translate("uigen.none"));
            return;
        }

        UISectionItemHGroup group = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;
        group.LayoutGroup.childForceExpandWidth = false;
        group.LayoutGroup.spacing = 4;

        for (int i = 0; i < _colonist.NumOutfitColors; i++)
        {
            // Buttons are created without a section and then put into the horizontal group, so
            // they lay out side by side.
            UISectionItemColorButton btn = _parentWin.AddItem(UISectionItemType.ColorButton, null) as UISectionItemColorButton;
            btn.SetHexColor(_colonist.OutfitColors[i]);
            btn.CustomData = i.ToString();
            btn.TooltipData.Type = ToolTipType.WordWrap;
            // Tooltips number the colors from 1, so index 0 shows as color 1.
            btn.TooltipData.Text = ExtString.Translate("uiseccinfo.outfitcolor.tt", i + 1);
            btn.CBColorClicked += OnColorButtonClicked;
            btn.CBColorSelected += OnColorSelected;
            group.AddItem(btn);
        }
    }

    /// <summary>
    /// Resolves the colonist from an entity component's parent, a colonist entity, colonist data,
    /// or the window's entity, in that order.
    /// </summary>
    GDColonist FindColonist()
    {
        EntityComponent component = _dataObject as EntityComponent;
        if (component != null)
        {
            return component.Parent as GDColonist;
        }

        EColonist colonistEntity = _dataObject as EColonist;
        if (colonistEntity != null)
        {
            return colonistEntity.ColonistData;
        }

        if (_dataObject is GDColonist)
        {
            return _dataObject as GDColonist;
        }

        // no data given: the colonist of the window
        IGameDataInfoWindow infoWindow = _parentWin as IGameDataInfoWindow;
        if (infoWindow != null)
        {
            GameData entity = infoWindow.GetEntity();
            if (entity is EColonist)
            {
                return (entity as EColonist).ColonistData;
            }
            return entity as GDColonist;
        }

        return null;
    }

    void OnColorButtonClicked(UISectionItemColorButton btn, string hexColor)
    {
        // Hides the previously opened picker so only one is open at a time.
        if (_activeBtn != null && _activeBtn != btn)
        {
            _activeBtn.HideColorPicker();
        }
        _activeBtn = btn;
    }

    void OnColorSelected(UISectionItemColorButton btn, string hexColor)
    {
        int index;
        // A CustomData value that is not a number is logged and the change is dropped.
        if (!int.TryParse(btn.CustomData, out index))
        {
            Debug.LogError(this + " :: Error On Outfit Color Change. Invalid Color Index");
            return;
        }

        _colonist.SetOutfitColor(index, hexColor);
        // The portrait is redrawn after the color is stored, so it shows the new outfit.
        _colonist.UpdatePortrait();
    }

    public override void Destroy()
    {
        if (_activeBtn != null)
        {
            _activeBtn.HideColorPicker();
            _activeBtn = null;
        }
        base.Destroy();
    }
}
