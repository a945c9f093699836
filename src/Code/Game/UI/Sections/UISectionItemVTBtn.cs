/*
 * Shows a button for one vehicle template. Assigning VehicleTemplate fills the name from the
 * template's custom name. It then looks up the GDVehicle for the template's type ID in the game
 * data and takes the type name and icon from it. A click on the Unity button invokes OnButtonClick
 * with this item. Destroy drops that callback and every listener on the button.
 */
using UnityEngine.UI;
using UnityEngine;
using System;

public class UISectionItemVTBtn : UISectionItem
{
    public Button       Button;
    public Image        VehicleIcon;
    public Text         VehicleName;
    public Text         VehicleType;

    public Action<UISectionItemVTBtn>   OnButtonClick;

    private GDVehicleTemplate           _vehicleTemplate;


    private void Start()
    {
        // The listener is attached in Start, so clicks reach OnBtnClick only after Unity has
        // started this component.
        Button.onClick.AddListener( ()  => 
                                        { 
                                            OnBtnClick(); 
                                        });
    }


    public GDVehicleTemplate VehicleTemplate
    {
        get { return _vehicleTemplate; }
        set 
        {
            _vehicleTemplate = value;
            // The setter refreshes the display at once. A null template returns early and leaves
            // the previous texts and icon in place.
            ApplyVehicleData();
        }
    }


    private void ApplyVehicleData()
    {
        if(_vehicleTemplate == null)
        {
            return;
        }

        VehicleName.text = _vehicleTemplate.CustomName;

        GDVehicle vData = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDVehicle>(_vehicleTemplate.VehicleTypeID);

        // When no GDVehicle matches the type ID, the type text and icon keep their previous values
        // while the name is still updated.
        if(vData != null)
        {
            VehicleType.text = vData.DisplayName;
            VehicleIcon.sprite = vData.SpriteIcon;
        }
    }


    public void OnBtnClick()
    {
        OnButtonClick?.Invoke(this);
    }


    public override void Destroy()
    {
        base.Destroy();
        OnButtonClick = null;
        Button.onClick.RemoveAllListeners();
    }

}
