/*
 * Builds a debug panel of map-mode buttons, a seed input, a Generate button and a text item for
 * mouse coordinates. Build reads the current planet map from the world manager, and each mode
 * button sets MapMode on that map. Generate replaces it with the map returned by the controller's
 * BuildMap for the typed seed. SetData must have been called for Generate to do anything.
 * SetMouseCoords needs Build to have run first, because _mousePos is created there.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UISectionPlanetMapInfoTest : UISectionContainer
{
    PlanetMap _map;

    UIPlanetMapTest _uiMapController;
    UISectionItem _mousePos;

    PlanetMapTile _hoverTile;

    UISectionItemInput _seedInput;

    public UISectionPlanetMapInfoTest() {

    }

    public void SetData(UIPlanetMapTest uimapcontroller) {
        _uiMapController = uimapcontroller;
    }

    public override void Build() {
        base.Build();

        _map = Singleton<GameManager>.Instance.WorldMgr.GetPlanetMap();

        // The group is owned by this section, while each button is added with a null owner and
        // then put into the group, so the four buttons share the group's row.
        UISectionItemHGroup groupObjH = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;
        UISectionItemButton btnObjHeight = _parentWin.AddItem(UISectionItemType.Button, null) as UISectionItemButton;
        btnObjHeight.SetDescriptor("Height");
        btnObjHeight.OnButtonClick += OnHeightModeBtnClicked;
        groupObjH.AddItem(btnObjHeight);

        UISectionItemButton btnObjTemp = _parentWin.AddItem(UISectionItemType.Button, null) as UISectionItemButton;
        btnObjTemp.SetDescriptor("Temp");
        btnObjTemp.OnButtonClick += OnTempModeBtnClicked;
        groupObjH.AddItem(btnObjTemp);

        UISectionItemButton btnObjMoisture = _parentWin.AddItem(UISectionItemType.Button, null) as UISectionItemButton;
        btnObjMoisture.SetDescriptor("Moisture");
        btnObjMoisture.OnButtonClick += OnMoistureModeBtnClicked;
        groupObjH.AddItem(btnObjMoisture);

        UISectionItemButton btnObjBiome = _parentWin.AddItem(UISectionItemType.Button, null) as UISectionItemButton;
        btnObjBiome.SetDescriptor("Biome");
        btnObjBiome.OnButtonClick += OnBiomeModeBtnClicked;
        groupObjH.AddItem(btnObjBiome);

        _seedInput = _parentWin.AddItem(UISectionItemType.InputText, this) as UISectionItemInput;
        _seedInput.SetDescriptor("Seed");

        UISectionItemButton btnObjGenerate = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        btnObjGenerate.SetDescriptor("Generate");

        _mousePos = _parentWin.AddItem(UISectionItemType.Text, this);

        btnObjGenerate.OnButtonClick += OnGeneratedClicked;
    }

    public void SetMouseCoords(Vector3 coords) {
        _mousePos.SetDescriptor(coords.ToString());
    }

    void OnHeightModeBtnClicked(UISectionItemButton obj) {
        // The map can be null if the world manager had none at Build time and Generate has not yet
        // produced one; a click then does nothing.
        if(_map == null) {
            return;
        }
        _map.MapMode = EMapMode.Height;
    }
    void OnTempModeBtnClicked(UISectionItemButton obj) {
        if (_map == null) {
            return;
        }
        _map.MapMode = EMapMode.Heat;
    }
    void OnMoistureModeBtnClicked(UISectionItemButton obj) {
        if (_map == null) {
            return;
        }
        _map.MapMode = EMapMode.Moisture;
    }
    void OnBiomeModeBtnClicked(UISectionItemButton obj) {
        if (_map == null) {
            return;
        }
        _map.MapMode = EMapMode.Biome;
    }

    void OnGeneratedClicked(UISectionItemButton btn) {
        // With no controller or an empty seed the click is ignored, and _map keeps pointing at the
        // previous map.
        if(_uiMapController != null && !string.IsNullOrEmpty(_seedInput.InputValue())) {
            // The seed text becomes an int through string.GetHashCode, so any non-empty text is
            // accepted; the same text gives the same seed within one run.
            _map = _uiMapController.BuildMap(_seedInput.InputValue().GetHashCode());
        }
    }

}
