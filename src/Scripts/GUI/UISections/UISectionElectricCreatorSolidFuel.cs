/*
 * Shows the fuel state and power output of a solid-fuel electric creator and lets the player edit
 * its refuel settings. Build takes the creator from the section's data object and subscribes to
 * its fuel and output change callbacks. It then adds a fuel-type label, a refill toggle, a fuel
 * progress bar, a refill-level slider and an output label to the parent window. The callbacks
 * refresh the progress bar and output label while the section is open, and Destroy unsubscribes
 * them. The toggle and slider write straight back into the creator.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// UISection for an electrical creator that drives it's power output by burning solid fuel. Such as a coal generator, uranium power plant, etc.
/// </summary>
public class UISectionElectricCreatorSolidFuel : UISectionContainer
{
    // Member Variables
    private CElectricCreatorSolidFuel _creator = null;

    // UI Parts
    private UISectionItemProgress _fuelLevelProgress = null;
    private UISectionItemIconText _outputLabel = null;
    private UISectionItemSlider _refillLevelSlider = null;
    private UISectionItemToggle _disableFuelRefillToggle = null;

    public UISectionElectricCreatorSolidFuel() : base() { }

    // Public Methods
    public override void Build()
    {
        base.Build();
        // The creator is looked up and subscribed to only while the field is still null, so a
        // repeated Build reuses it without adding a second pair of handlers.
        if(_creator == null)
        {
            _creator = _dataObject as CElectricCreatorSolidFuel;
            _creator.CBFuelAmountChanged += OnFuelAmountChanged;
            _creator.CBOutputAmountChanged += OnOutputAmountChanged;
        }

        GDItem fuelItem = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(_creator.FuelItemId, false);
        // The fuel-type row is shown only when the creator's fuel item id resolves to a GDItem;
        // otherwise the row is left out.
        if(fuelItem != null)
        {
            UISectionItemIconText fuelTypeLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            fuelTypeLabel.HideLeftIcon();
            fuelTypeLabel.SetDescriptor(ExtString.Translate("uisecresgenerator.fuelitem.label", fuelItem.DisplayName));
            fuelTypeLabel.SetRightIcon(fuelItem.SpriteIcon);
            fuelTypeLabel.ShowRightIcon();
        }

        _disableFuelRefillToggle = _parentWin.AddItem(UISectionItemType.Toggle, this) as UISectionItemToggle;
        _disableFuelRefillToggle.SetDescriptor(ExtString.Translate("uisecresgenerator.disablerefill.btn"));
        _disableFuelRefillToggle.SetValue(_creator.DisableFuelRefill, true);
        _disableFuelRefillToggle.OnValueChanged += OnDisableFuelRefillToggleChanged;

        _fuelLevelProgress = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
        _fuelLevelProgress.SetDescriptor(ExtString.Translate("uisecresgenerator.fuellevel.label"));
        // The "0.#" format keeps at most one decimal, so a FuelPercent of 0.456 shows as 45.6% and
        // 0.5 shows as 50%.
        _fuelLevelProgress.SetInnerText(string.Format("{0:0.#}%", _creator.FuelPercent * 100f));
        _fuelLevelProgress.SetColor(GenUtil.HexStrToColor("#b2d170", 1f));
        _fuelLevelProgress.SetProgress(_creator.FuelPercent);
        _fuelLevelProgress.TooltipData.Type = ToolTipType.WordWrap;
        _fuelLevelProgress.TooltipData.Text = string.Format("Fuel Percent: {0:P1}\nFuel Amount: {1}/{2}", 
            _creator.FuelPercent, _creator.FuelStored, _creator.MaxFuelStore);

        _refillLevelSlider = _parentWin.AddItem(UISectionItemType.Slider, this) as UISectionItemSlider;
        _refillLevelSlider.SetValue(_creator.RefuelPercent);
        // The label receives RefuelPercent multiplied by 100, so a stored 0.25 is passed as 25.
        _refillLevelSlider.SetDescriptor(ExtString.Translate("uisecresgenerator.refillat.label", _creator.RefuelPercent * 100.0f));
        _refillLevelSlider.TooltipData.Text = ExtString.Translate("uisecresgenerator.refillat.tooltip");
        _refillLevelSlider.Title.fontSize = 12;
        // Listens on the slider's underlying Unity control, so each value change writes a new
        // refuel level into the creator.
        _refillLevelSlider.Progress.onValueChanged.AddListener(OnRefillSliderChanged);

        _outputLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
        _outputLabel.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconPower"));
        _outputLabel.HideRightcon();
        _outputLabel.SetDescriptor(ExtString.Translate("uisecresgenerator.output.label", ExtNumber.PowerToWattageFormat(_creator.OutputAmount())));
    }

    public override void Destroy()
    {
        base.Destroy();

        if(_creator != null)
        {
            _creator.CBFuelAmountChanged -= OnFuelAmountChanged;
            _creator.CBOutputAmountChanged -= OnOutputAmountChanged;
        }
    }

    // Private Methods
    private void OnFuelAmountChanged(CElectricCreatorSolidFuel creator, int fuelAmt)
    {
        // Reads current values from the cached creator rather than from the callback arguments,
        // and relies on Build having already created the progress bar.
        _fuelLevelProgress.SetInnerText(string.Format("{0:0.#}%", _creator.FuelPercent * 100f));
        _fuelLevelProgress.SetProgress(_creator.FuelPercent);
        _fuelLevelProgress.TooltipData.Text = string.Format("Fuel Percent: {0:P1}\nFuel Amount: {1}/{2}", 
            _creator.FuelPercent, _creator.FuelStored, _creator.MaxFuelStore);
    }

    private void OnOutputAmountChanged(CElectricCreator creator, int amount)
    {
        _outputLabel.SetDescriptor(ExtString.Translate("uisecresgenerator.output.label", ExtNumber.PowerToWattageFormat(_creator.OutputAmount())));
    }

    private void OnDisableFuelRefillToggleChanged(UISectionItemToggle toggle)
    {
        if(_creator == null)
        {
            return;
        }

        // Copies the toggle's on state directly; the guard above ignores changes that arrive
        // before Build has resolved the creator.
        _creator.DisableFuelRefill = toggle.toggle.isOn;
    }

    private void OnRefillSliderChanged(float value)
    {
        if (_creator == null)
        {
            return;
        }

        _creator.RefuelPercent = value;
        // The descriptor is rebuilt from the creator's value after the assignment, so the label
        // shows what the creator now holds.
        _refillLevelSlider.SetDescriptor(ExtString.Translate("uisecresgenerator.refillat.label", _creator.RefuelPercent * 100.0f));
    }
}
