

/// <summary>
/// Shows a CElectricConsumer's desired and maximum consumption and the power level available to it.
/// The first Build subscribes to three consumer callbacks and to the current network's power-level
/// callback. When the consumer changes network, the network subscription moves from the old network
/// to the new one, tracked in _network. The value callbacks rewrite both labels through
/// UpdateElements, and Destroy removes every subscription still in place.
/// </summary>
public class UISectionElectricConsumer : UISectionContainer
{
  CElectricConsumer   _consumer;
  /// <summary>
  /// The network currently subscribed for power-level changes; it may be null while the consumer
  /// has no network.
  /// </summary>
  PowerNetwork        _network;

  UISectionItemIconText _powerLevelLabel;
  UISectionItemText _powerConsumptionEnabled;
	UISectionItemText _currentConsumptionLabel;
	UISectionItemIconText _consumptionLabel;

	// Constructor
	public UISectionElectricConsumer()
  {
  }
	//-------------------------------------------------------
	public override void Build()
	{
		base.Build();

		if (_consumer == null)
		{
			_consumer = _dataObject as CElectricConsumer;

			_consumer.CBPowerReceivedChanged += OnPowerReceivedChanged;
			_consumer.CBPowerConsumptionChanged += OnPowerConsumedChanged;
			_consumer.CBPowerNetworkChanged += OnPowerNetworkChanged;
			_network = _consumer.Network;

			// A consumer may have no network yet; OnPowerNetworkChanged subscribes once one is
			// assigned.
			if (_consumer.Network != null)
			{
				_consumer.Network.CBPowerLevelsChanged += OnNetworkPowerLevelsChanged;
			}
		}

		_consumptionLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
		_consumptionLabel.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconPower"));
		// Build writes the same texts as UpdateElements, so the labels are correct before any
		// callback fires.
		_consumptionLabel.SetDescriptor("uisecresconsumer.consuming.label".Translate(ExtNumber.PowerToWattageFormat(_consumer.DesiredConsumptionAmount), ExtNumber.PowerToWattageFormat(_consumer.MaxConsumptionAmount)));

		_powerLevelLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
    _powerLevelLabel.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconPower"));
    _powerLevelLabel.SetDescriptor("uisecresconsumer.network_power.label".Translate(ExtNumber.PowerToWattageFormat(_consumer.AvailablePowerLevel)));
	}
  //-------------------------------------------------------
  public override void Destroy()
  {
    base.Destroy();

    // With no consumer the section never subscribed, so there is nothing to remove.
    if (_consumer != null)
		{
			_consumer.CBPowerReceivedChanged -= OnPowerReceivedChanged;
			_consumer.CBPowerConsumptionChanged -= OnPowerConsumedChanged;
			_consumer.CBPowerNetworkChanged -= OnPowerNetworkChanged;
			if (_network != null)
			{
				_network.CBPowerLevelsChanged -= OnNetworkPowerLevelsChanged;
			}
		}
  }
	//-------------------------------------------------------
	void OnPowerNetworkChanged(CElectricConsumer consumer, PowerNetwork network)
	{
		// Unsubscribes from the old network before switching, so no stale network keeps calling
		// this section; a null new network leaves it unsubscribed.
		if (_network != null)
		{
			_network.CBPowerLevelsChanged -= OnNetworkPowerLevelsChanged;
		}
		_network = network;
		if (network != null)
		{
			network.CBPowerLevelsChanged += OnNetworkPowerLevelsChanged;
		}
	}
	//-------------------------------------------------------
	void OnPowerReceivedChanged(CElectricConsumer consumer, int receivedAmt)
	{
		UpdateElements();
	}
	//-------------------------------------------------------
	void OnNetworkPowerLevelsChanged(PowerNetwork network)
	{
		UpdateElements();
	}
	//-------------------------------------------------------
	void OnPowerConsumedChanged(CElectricConsumer consumer, int powerLevel)
	{
		UpdateElements();
	}
	//-------------------------------------------------------
	private void UpdateElements()
	{
    _powerLevelLabel.SetDescriptor("uisecresconsumer.network_power.label".Translate(ExtNumber.PowerToWattageFormat(_consumer.AvailablePowerLevel)));
	// Both labels are rewritten on every callback, whichever value changed.
	_consumptionLabel.SetDescriptor("uisecresconsumer.consuming.label".Translate(ExtNumber.PowerToWattageFormat(_consumer.DesiredConsumptionAmount), ExtNumber.PowerToWattageFormat(_consumer.MaxConsumptionAmount)));
	}
	//-------------------------------------------------------
}
