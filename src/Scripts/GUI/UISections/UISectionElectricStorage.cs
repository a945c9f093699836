/*
 * Displays an electric storage's charge as a progress bar whose inner text reads current over
 * maximum in wattage format. Build resolves and subscribes to the storage once, the change
 * callback redraws the bar from the storage's own values, and Destroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.Events;

public class UISectionElectricStorage : UISectionContainer
{
    // Member Variables
    private CElectricStorage _storage = null;

    // UI Parts
    private UISectionItemProgress _powerStorageLevel = null;


    public UISectionElectricStorage() : base() { }

    public override void Build()
    {
        base.Build();

        // Subscribing only while the field is null keeps a rebuilt section from registering the
        // handler twice.
        if(_storage == null)
        {
            _storage = _dataObject as CElectricStorage;
            _storage.CBCurrentStorageAmountChanged += OnCurrentPowerLevelChanged;
        }

        _powerStorageLevel = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
        // The descriptor is blanked, so only the bar and its current/maximum text are shown.
        _powerStorageLevel.SetDescriptor(string.Empty);
        _powerStorageLevel.SetInnerText(string.Format("{0}/{1}", ExtNumber.PowerToWattageFormat(_storage.CurrentStoreAmount), ExtNumber.PowerToWattageFormat(_storage.MaxStorageAmount)));
        _powerStorageLevel.SetProgress(_storage.CurrentStoreAmountPercent);
    }

    public override void Destroy()
    {
        base.Destroy();
        if(_storage != null)
        {
            _storage.CBCurrentStorageAmountChanged -= OnCurrentPowerLevelChanged;
        }
    }

    private void OnCurrentPowerLevelChanged(CElectricStorage storage, float currentAmt)
    {
        _powerStorageLevel.SetInnerText(string.Format("{0}/{1}", ExtNumber.PowerToWattageFormat(_storage.CurrentStoreAmount), ExtNumber.PowerToWattageFormat(_storage.MaxStorageAmount)));
        _powerStorageLevel.SetProgress(_storage.CurrentStoreAmountPercent);
    }
}
