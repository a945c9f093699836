/*
 * Shows a resource generator in a window section and keeps the section current. Build takes the
 * generator from the section's data object, subscribes once to its output and fuel callbacks, adds
 * the items through the parent window and fills them with UpdateOutput and UpdateFuel. The
 * generator callbacks and the refill slider re-run those update methods, while the slider and
 * toggle write the refill settings back to the generator. Destroy removes the subscriptions and
 * the slider listeners before the base teardown. Fuel items exist only for generators that need
 * fuel, and their null fields tell the update code to skip them.
 */
using UnityEngine;

/// <summary>
/// A resource generator (power or water): its output against its maximum, the consumers it supplies and,
/// for generators that burn fuel, the fuel item, fuel level, refill level and the refill switch.
/// </summary>
public class UISectionPowerGen : UISectionContainer
{
    /// <summary>
    /// Bound on the first Build that finds a CResourceGen and kept afterwards. The null check in
    /// Build therefore subscribes the callbacks only once, even if Build runs again.
    /// </summary>
    CResourceGen _generator;

    UISectionItemIconText _outputLabel;
    UISectionItemProgress _outputProgress;
    UISectionItemIconText _consumersLabel;
    /// <summary>
    /// Null when the generator burns no fuel. UpdateFuel treats this field as the marker for the
    /// whole fuel group, so it touches the slider only when this field is set.
    /// </summary>
    UISectionItemProgress _fuelLevelProgress;
    UISectionItemSlider _refillLevelSlider;
    UISectionItemToggle _disableRefillToggle;

    public UISectionPowerGen() { }

    public override void Build()
    {
        base.Build();

        if (_generator == null)
        {
            // If the data object is not a CResourceGen, Build stops here with only what base.Build
            // made: no items and no subscriptions.
            _generator = _dataObject as CResourceGen;
            if (_generator == null)
            {
                return;
            }
            _generator.CBOutputLevelChanged += OnOutputLevelChanged;
            _generator.CBFuelLevelChanged += OnFuelLevelChanged;
        }

        // The header key is built from the lowercased resource type, so a Power generator looks up
        // "uirestype.power.name".
        SetHeader(ExtString.Translate(string.Format("uirestype.{0}.name", _generator.ResourceType.ToString().ToLower())));

        _outputLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
        _outputLabel.SetLeftIcon(_generator.SpriteIcon);
        _outputLabel.HideRightcon();

        _outputProgress = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
        _outputProgress.HideTitle();
        _outputProgress.TooltipData.Type = ToolTipType.WordWrap;
        _outputProgress.TooltipData.Text = ExtString.Translate(string.Format("uirestype.{0}.tt", _generator.ResourceType.ToString().ToLower()));

        _consumersLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
        _consumersLabel.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconInfo"));
        _consumersLabel.HideRightcon();

        if (_generator.FuelRequired)
        {
            // The fuel item row is added only if the allowed fuel id resolves to a GDItem. The
            // fuel level bar, slider and toggle are added either way.
            GDItem fuelItem = MF.Core.GM.DB.FindDataByType<GDItem>(_generator.AllowedFuelItem, false);
            if (fuelItem != null)
            {
                UISectionItemIconText fuelTypeLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
                fuelTypeLabel.HideLeftIcon();
                fuelTypeLabel.SetDescriptor(ExtString.Translate("uisecresgenerator.fuelitem.label", fuelItem.DisplayName));
                fuelTypeLabel.SetRightIcon(fuelItem.SpriteIcon);
                fuelTypeLabel.ShowRightIcon();
                fuelTypeLabel.TooltipData.Type = ToolTipType.WordWrap;
                fuelTypeLabel.TooltipData.Text = fuelItem.TooltipText;
            }

            _fuelLevelProgress = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
            _fuelLevelProgress.SetDescriptor(ExtString.Translate("uisecresgenerator.fuellevel.label"));

            _refillLevelSlider = _parentWin.AddItem(UISectionItemType.Slider, this) as UISectionItemSlider;
            // The slider holds the same fraction the generator stores: a value of 0.4 is written
            // back unchanged and shown as 40 by UpdateFuel.
            _refillLevelSlider.SetValue(_generator.RefillLevelPercent);
            _refillLevelSlider.TooltipData.Type = ToolTipType.WordWrap;
            _refillLevelSlider.TooltipData.Text = ExtString.Translate("uisecresgenerator.refillat.tooltip");
            _refillLevelSlider.Progress.onValueChanged.AddListener(OnRefillSliderChanged);

            _disableRefillToggle = _parentWin.AddItem(UISectionItemType.Toggle, this) as UISectionItemToggle;
            _disableRefillToggle.SetDescriptor(ExtString.Translate("uisecresgenerator.disablerefill.btn"));
            _disableRefillToggle.SetValue(_generator.DisableFuelRefill, true);
            _disableRefillToggle.OnValueChanged += OnDisableRefillToggleChanged;
        }
        else
        {
            // Cleared so that a rebuild without fuel keeps no stale items and UpdateFuel returns
            // early.
            _fuelLevelProgress = null;
            _refillLevelSlider = null;
            _disableRefillToggle = null;
        }

        // Fills the new items with current values; the generator callbacks keep them current
        // afterwards.
        UpdateOutput();
        UpdateFuel();
    }

    string UnitString()
    {
        return ExtString.Translate(string.Format("uirestype.{0}.unit", _generator.ResourceType.ToString().ToLower()));
    }

    void UpdateOutput()
    {
        string unit = UnitString();
        // With an output of 30 out of a maximum of 50, the label receives "30/50" followed by the
        // translated unit.
        _outputLabel.SetDescriptor(ExtString.Translate("uisecresgenerator.output.label",
            string.Format("{0}/{1} {2}", _generator.CurrentResourceOutput, _generator.MaxResourceOutput, unit)));

        _outputProgress.SetProgress(_generator.CurrentResourceOutputPercent);
        // The "{0:0}" format rounds to a whole number: a fraction of 0.456 becomes 45.6, which
        // shows as "46%".
        _outputProgress.SetInnerText(string.Format("{0:0}%", _generator.CurrentResourceOutputPercent * 100f));

        // A null consumer list is shown as zero consumers.
        int numConsumers = _generator.ConnectedConsumers == null ? 0 : _generator.ConnectedConsumers.Count;
        _consumersLabel.SetDescriptor(ExtString.Translate("uisecresgenerator.consumers.label", numConsumers));
    }

    void UpdateFuel()
    {
        if (_fuelLevelProgress == null)
        {
            return;
        }

        // A maximum of 0 shows an empty bar instead of dividing by zero. The casts keep the
        // division fractional, so 30 of 120 gives 0.25 and the text "30/120".
        float fuelPercent = _generator.MaxFuelLevel == 0 ? 0f : (float)_generator.CurrentFuelLevel / (float)_generator.MaxFuelLevel;
        _fuelLevelProgress.SetProgress(fuelPercent);
        _fuelLevelProgress.SetInnerText(string.Format("{0}/{1}", _generator.CurrentFuelLevel, _generator.MaxFuelLevel));
        // The refill label is refreshed here, so fuel changes and slider moves both update it. A
        // stored fraction of 0.25 is passed as 25.
        _refillLevelSlider.SetDescriptor(ExtString.Translate("uisecresgenerator.refillat.label", _generator.RefillLevelPercent * 100.0f));
    }

    void OnOutputLevelChanged(CResourceGen generator)
    {
        // The generator argument is ignored; the section always reads from its own bound
        // generator.
        UpdateOutput();
    }

    void OnFuelLevelChanged(CResourceGen generator, int fuelLevel)
    {
        UpdateFuel();
    }

    void OnRefillSliderChanged(float value)
    {
        // Slider events that arrive before a generator is bound are ignored.
        if (_generator == null)
        {
            return;
        }

        _generator.SetRefillLevelPercent(value);
        // Refreshes the refill label from the value the generator now holds.
        UpdateFuel();
    }

    void OnDisableRefillToggleChanged(UISectionItemToggle toggle)
    {
        if (_generator != null)
        {
            // Only the generator flag changes here; nothing shown in the section reads it.
            _generator.DisableFuelRefill = toggle.toggle.isOn;
        }
    }

    public override void Destroy()
    {
        if (_generator != null)
        {
            // The generator's callbacks hold delegates to this section, so they are removed before
            // the section goes away.
            _generator.CBOutputLevelChanged -= OnOutputLevelChanged;
            _generator.CBFuelLevelChanged -= OnFuelLevelChanged;
        }

        if (_refillLevelSlider != null)
        {
            // Drops every listener on the slider's value event, not only OnRefillSliderChanged.
            _refillLevelSlider.Progress.onValueChanged.RemoveAllListeners();
        }
        base.Destroy();
    }
}
