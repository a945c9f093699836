/*
 * Lists each created vehicle that is currently in the bay, with its custom name and an Embark
 * button. Clicking the button opens the embark vehicle window for that vehicle.
 */
using UnityEngine;
using UnityEngine.UI;

    public class UISectionVehicleBay : UISectionContainer
    {
        public override void Build()
        {
            base.Build();
            foreach (GDVehicle vehicle in Singleton<GameManager>.Instance.PlanetMapData.CreatedVehicles)
            {
                if (!Singleton<GameManager>.Instance.PlanetMapData.IsVehicleInBay(vehicle))
                    continue;

                _parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor(vehicle.CustomName);
                UISectionItemButton btn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
                btn.SetDescriptor("Embark");
                // The instance id is stored as text on the button and parsed back in
                // OnEmbarkBtnClicked to look the vehicle up again.
                btn.CustomData = vehicle.InstanceID.ToString();
                btn.OnButtonClick += OnEmbarkBtnClicked;
            }
        }

        private void OnEmbarkBtnClicked(UISectionItemButton btn)
        {
            int iid = int.Parse(btn.CustomData);
            GDVehicle vehicle = Singleton<GameManager>.Instance.PlanetMapData.GetVehicleDataFromInstanceID(iid);
            // If the id no longer maps to a vehicle, the click does nothing.
            if (vehicle != null)
            {
                GameObject window = Singleton<GameManager>.Instance.UIMgr.SpawnWindow("ui_embarkvehicle");
                UIWinEmbarkVehicle scWindow = window.GetComponent<UIWinEmbarkVehicle>();
                // The window is shown first and then given the vehicle whose button was clicked.
                scWindow.Show();
                scWindow.SetVehicleData(vehicle);
            }
        }
    }
