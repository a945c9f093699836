/*
 * Debug info section showing power-grid totals and counts for the network under the mouse cursor.
 * Build creates eight text rows and fills the four totals from the power manager once. It also
 * subscribes three callbacks that keep those rows current, and Destroy removes the same three
 * subscriptions. The four per-network rows start without text and are filled only once the cursor
 * moves onto a cell.
 */
using MF.Core;
using UnityEngine.UI;

[UITabID("tab_debug_info")]
public class UISectionDbg_Power : UISectionContainer
{
	/// <summary>
	/// The first four rows show grid-wide totals refreshed by power-manager callbacks; the four
	/// selected-network rows below them are refreshed by mouse movement instead.
	/// </summary>
	UISectionItemText		_totalNetworksLabel;
	UISectionItemText		_totalPowerCreated;	
	UISectionItemText		_totalPowerStoredLabel;
	UISectionItemText		_totalPowerAvailable;
	UISectionItemText		_selectedNetworkNumConnectorsLabel;
	UISectionItemText		_selectedNetworkNumConsumersLabel;
	UISectionItemText		_selectedNetworkNumCreatorsLabel;
	UISectionItemText		_selectedNetworkNumStoragesLabel;

	///////////////////////////////////////////////////////////////////////////////

	public UISectionDbg_Power() { }
	
	///////////////////////////////////////////////////////////////////////////////
	

	public override void Build()
	{
		base.Build();

		// The handlers write to the row fields assigned further down, so they depend on Build
		// finishing before the mouse controller or power manager raises a callback.
		GM.MouseController.CBCellUnderMouseChanged += OnCellUnderMouseChanged;
		GM.PowerMgr.CBNetworkCountChanged		   += OnNetworkNumChanged;
		GM.PowerMgr.CBPowerLevelsChanged		   += OnPowerLevelsChanged;

		_totalNetworksLabel      = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		// Seeded here because OnNetworkNumChanged only runs on a change; without this the row
		// would stay empty until a network is added or removed.
		_totalNetworksLabel.SetDescriptor("Num Networks: " + GM.PowerMgr.NumNetworks);

		_totalPowerCreated		 = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		_totalPowerCreated.SetDescriptor("Total Power Created: " + ExtNumber.PowerToWattageFormat(GM.PowerMgr.TotalPowerCreated));
		
		_totalPowerStoredLabel   = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		_totalPowerStoredLabel.SetDescriptor("Total Power Stored: " + ExtNumber.PowerToWattageFormat(GM.PowerMgr.TotalPowerStored));

		_totalPowerAvailable	 = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		_totalPowerAvailable.SetDescriptor("Total Power Available: " + ExtNumber.PowerToWattageFormat(GM.PowerMgr.TotalPowerOutput));


		// Added without text; OnCellUnderMouseChanged writes these four once the cursor is over a
		// cell.
		_selectedNetworkNumConnectorsLabel = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		_selectedNetworkNumConsumersLabel  = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		_selectedNetworkNumCreatorsLabel   = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		_selectedNetworkNumStoragesLabel   = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
	}

	///////////////////////////////////////////////////////////////////////////////

	public override void Destroy()
	{
		base.Destroy();

		// Must mirror the three subscriptions made in Build; a handler left attached would keep
		// writing to the rows of a destroyed section.
		GM.MouseController.CBCellUnderMouseChanged -= OnCellUnderMouseChanged;
		GM.PowerMgr.CBNetworkCountChanged		   -= OnNetworkNumChanged;
		GM.PowerMgr.CBPowerLevelsChanged		   -= OnPowerLevelsChanged;
	}

	///////////////////////////////////////////////////////////////////////////////
	// event handlers
	///////////////////////////////////////////////////////////////////////////////

	private void OnPowerLevelsChanged(PowerManager obj)
	{
		// Reads the totals from GM.PowerMgr rather than the passed manager, and rewrites all three
		// rows on every power-level change.
		_totalPowerCreated.SetDescriptor("Total Power Created: " + ExtNumber.PowerToWattageFormat(GM.PowerMgr.TotalPowerCreated));		
		_totalPowerStoredLabel.SetDescriptor("Total Power Stored: " + ExtNumber.PowerToWattageFormat(GM.PowerMgr.TotalPowerStored));		
		_totalPowerAvailable.SetDescriptor("Total Power Available: " + ExtNumber.PowerToWattageFormat(GM.PowerMgr.TotalPowerOutput));
	}

	private void OnNetworkNumChanged(PowerManager powermgr, int count)
	{		
		// Uses the count carried by the callback, whereas Build reads NumNetworks directly.
		_totalNetworksLabel.SetDescriptor("Num Networks: " + count);
	}

	private void OnCellUnderMouseChanged(Cell c)
	{
		// Leaving the grid gives a null cell, which keeps the last network's counts on screen
		// instead of clearing them.
		if(c == null)
			return;

		var network = GM.PowerMgr.GetNetworkAtCell(c);

		// A cell on no network shows N/A in all four rows, so counts from the previously hovered
		// network are not left behind.
		if(network == null)
		{
			_selectedNetworkNumConnectorsLabel.SetDescriptor("N/A");
			_selectedNetworkNumConsumersLabel.SetDescriptor("N/A");
			_selectedNetworkNumCreatorsLabel.SetDescriptor("N/A");
			_selectedNetworkNumStoragesLabel.SetDescriptor("N/A");
		}
		else
		{
			_selectedNetworkNumConnectorsLabel.SetDescriptor("Connectors: " + network.NumConnectors);
			_selectedNetworkNumConsumersLabel.SetDescriptor("Consumers: " + network.NumConsumers);
			_selectedNetworkNumCreatorsLabel.SetDescriptor("Creators: " + network.NumCreators);
			_selectedNetworkNumStoragesLabel.SetDescriptor("Storages: " + network.NumStorages);
		}
	}
}
