/*
 * Shows power totals for the network of a CElectricConnector: a bar with consumption over output
 * and three icon lines for output, stored power and consumption. On the first Build it subscribes
 * to that network's power-level callback and keeps the network in _connectorNetwork, so Destroy
 * unsubscribes from the same object. UpdateElements reads the connector's current network each
 * time and rewrites every item.
 */
using System;


using UnityEngine;
using UnityEngine.UI;

public class UISectionElectricConnector : UISectionContainer
{
  CElectricConnector  _connector;

	/// <summary>
	/// The network whose callback was subscribed; it is kept apart from _connector.PowerNetwork so
	/// that Destroy removes the handler from that same object.
	/// </summary>
	PowerNetwork        _connectorNetwork;

  UISectionItemProgress _networkPowerLevel;
	UISectionItemIconText _totalPower;
	UISectionItemIconText _totalStored;
	UISectionItemIconText _totalConsumption;

  // Constructor
  public UISectionElectricConnector()
  {
  }

  //-------------------------------------------------------
  public override void Build()
  {
    base.Build();

    if (_connector == null)
    {
      _connector      = _dataObject as CElectricConnector;

      // Subscribes only on the first Build; later builds reuse the same subscription.
      _connector.PowerNetwork.CBPowerLevelsChanged += OnNetworkPowerLevelsChanged;
			_connectorNetwork = _connector.PowerNetwork;
		}


		 PowerNetwork network = _connector.PowerNetwork;

 		_networkPowerLevel = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
    _networkPowerLevel.SetDescriptor("uisecpowerconnector.network_power.label".Translate());

    _totalPower = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
		_totalPower.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconPower"));

		_totalStored = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
    _totalStored.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconPower"));

		_totalConsumption = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
    _totalConsumption.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconPower"));
    // Fills the values at once, because no power-level callback fires while building.
    UpdateElements();
  }
	//-------------------------------------------------------
  public override void Destroy()
  {
    base.Destroy();
    // Cleared after unsubscribing, so a second Destroy does nothing.
    if (_connectorNetwork != null)
		{
			_connectorNetwork.CBPowerLevelsChanged -= OnNetworkPowerLevelsChanged;
			_connectorNetwork = null;
		}
  }
	//-------------------------------------------------------
	void OnNetworkPowerLevelsChanged(PowerNetwork network)
	{
		UpdateElements();
	}
  //-------------------------------------------------------

  private void UpdateElements()
  {
    // The inner text reads "consumption/output", each formatted as wattage; for example, 300
    // consumed of 500 output shows both formatted figures separated by a slash.
    _networkPowerLevel.SetInnerText(string.Format("{0}/{1}", ExtNumber.PowerToWattageFormat(_connector.PowerNetwork.TotalConsumption), ExtNumber.PowerToWattageFormat(_connector.PowerNetwork.TotalOutput)));
    // The fill comes straight from the network's TotalPowerOutputPercent and is not computed from
    // the two figures above.
    _networkPowerLevel.SetProgress(_connector.PowerNetwork.TotalPowerOutputPercent);
    _totalPower.SetDescriptor("uisecpowerconnector.network_total_power.label".Translate(ExtNumber.PowerToWattageFormat(_connector.PowerNetwork.TotalOutput)));
    _totalStored.SetDescriptor("uisecpowerconnector.network_total_stored.label".Translate(ExtNumber.PowerToWattageFormat(_connector.PowerNetwork.TotalStored)));
    _totalConsumption.SetDescriptor("uisecpowerconnector.network_total_consumed.label".Translate(ExtNumber.PowerToWattageFormat(_connector.PowerNetwork.TotalConsumption)));
  }
}
