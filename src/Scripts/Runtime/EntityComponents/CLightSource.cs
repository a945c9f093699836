using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;

/** An Entity Component that manages creating a point light source for a GameEntity. */
public class CLightSource : EntityComponent
{
    /** Range of the light source. */
    private float _range = 10.0f;

    /** Intensity of the light source. */
    private float _intensity = 1.0f;

    /** Enables hard shadows for the light source. */
    private bool _shadows;

    /** If the light needs to be offset from origin. */
    private float _offsetX;
    private float _offsetY;
    private float _offsetZ;

    /** UnityEngine Light Component. */
    private Light _lightSrc;

    /** Light source color. Will default to white if none found.*/
    private Color _color = Color.white;

    /** If light is true, then can the player manipulate it with a UI? */
    private bool _allowColorChange;

    /** Should only work if the a cable is connected to this lightsource. */
    private bool _requirePowerConnection;

    /** Can only control this light via code, which disables lighting from affecting
     * gameplay. */
    private bool _manualControl;

    /** Material Property block for changing material colors. */
    private MaterialPropertyBlock _matColorBlock;

    /** Event that triggers when the light color changes. Mainly for ui binding. */
    public System.Action<CLightSource, Color> CBColorChanged;

    public CLightSource() {
        _shadows = false;
    }

    public override string SectionUIClass {
        get {
            if(_allowColorChange) {
                return "UISectionLightColor";
            }

            return base.SectionUIClass;
        }
    }

    public override string SectionUIHeaderStrID {
        get {
            return "uisecheader.lightcolor";
        }
    }

    /** From MonoBehaviour. Called when this entity component becomes attached to a game entity. **/
    public override void OnAddedToEntity() {
        base.OnAddedToEntity();

        if(_parent == null || _parent.IsTemplateObject) {
            return;
        }

        _matColorBlock = new MaterialPropertyBlock();

        ParentAsEntity.RegisterUpdateVisualsCallback(OnParentUpdatedVisuals);
        ParentAsEntity.CBEntityMessageReceived += OnParentRecieveMessage;
        ParentAsEntity.CBEnabled += OnParentEntityStateChanged;
        ParentAsEntity.CBDisabled += OnParentEntityStateChanged;
        ParentAsEntity.CBEntityPlaced += OnParentEntityStateChanged;
        MF.Core.GM.CameraMgr.CBModeChanged += OnCameraModeChange;
    }

    public override void OnParentEntityCreated() {
        base.OnParentEntityCreated();

        // Initiate Emissive Color Lerps
        ParentAsEntity.GameObjectComp.CBMaterialPropertiesChanged += OnMatPropertiesChanged;
    }

    /** From MonoBehaviour.  Called when this entity component becomes removed from
     * a game entity. */
    public override void OnRemovedFromEntity(GameData OldParent) {
        base.OnRemovedFromEntity(OldParent);

        GameEntity oldEntity = OldParent as GameEntity;

        oldEntity.UnregisterUpdateVisualsCallback(OnParentUpdatedVisuals);
        oldEntity.CBEntityMessageReceived -= OnParentRecieveMessage;
        oldEntity.CBEnabled -= OnParentEntityStateChanged;
        oldEntity.CBDisabled -= OnParentEntityStateChanged;
        oldEntity.CBEntityPlaced -= OnParentEntityStateChanged;
        MF.Core.GM.CameraMgr.CBModeChanged -= OnCameraModeChange;

        // Unregister material call
        if (oldEntity.GameObjectComp != null) {
            oldEntity.GameObjectComp.CBMaterialPropertiesChanged -= OnMatPropertiesChanged;
        }

        if(_lightSrc != null) {
            Object.Destroy(_lightSrc.gameObject);
        }

        _matColorBlock = null;

        CBColorChanged = null;
    }

    /** Called from a parent entity when it makes a draw call on an entity gameobject. */
    private void OnParentUpdatedVisuals(GameEntity e) {
        GameObject lightObj = new GameObject(_parent.Name + "_light");
        _lightSrc = lightObj.AddComponent<Light>();

        // Link light parent to the root gameobject
        lightObj.transform.SetParent(e.GameObjectComp.GameObject.transform);
        lightObj.transform.localPosition = new Vector3(_offsetX, _offsetY, _offsetZ);

        // Update Details
        _lightSrc.range = _range;
        _lightSrc.intensity = _intensity;
        _lightSrc.color = _color;

        // Restrict which layers the light affects.
        if(_parent is PlanetEntity) {
            _lightSrc.cullingMask = 1 << 17;
        }
        else {
            _lightSrc.cullingMask = 1 << 9 | 1 << 0;
        }

        if(_shadows) {
            _lightSrc.shadows = LightShadows.Hard;
        }

        UpdateLightState();
    }

    /** Callback when our parent entitys state is changed. IE: on/off */
    private void OnParentEntityStateChanged(GameData obj) {
        UpdateLightState();
    }

    /** Callback from GameEntity when a message has been received. */
    private void OnParentRecieveMessage(GameEntity entity, Enums.EMessageType messageType) {
        UpdateLightState();
    }

    /** Callback from the CameraManager when camera mode changes. */
    private void OnCameraModeChange(CameraManager cameraMgr, CameraManager.CameraMode mode) {
        UpdateLightState();
    }

    private void OnMatPropertiesChanged(Renderer renderer, MaterialPropertyBlock propertyblock) {
        UpdateLightState();
    }

    /// Turns the light on or off depending on the parent entity's state.
    private void UpdateLightState() {
        // If manually controlled, do not update. Causes conflicts.
        if(_manualControl) {
            return;
        }

        // If the entity isn't done building, then no light.
        if(!GenUtil.IsEntityBuilt(ParentAsEntity)) {
            TurnOff();
        }
        else {
            // Check entity state.
            if(_requirePowerConnection) {
                if(!GenUtil.IsEntityOperational(ParentAsEntity)) {
                    TurnOff();
                }
                else {
                    TurnOn();
                }
            }
            else {
                if(ParentAsEntity.Enabled) {
                    TurnOn();
                }
                else {
                    TurnOff();
                }
            }
        }
    }

    /** Getter for if a specific light source has the color change property. */
    public bool AllowColorChange {
        get {
            return _allowColorChange;
        }
    }

    /** Getter to see color of light */
    public Color LightColor {
        get {
            return _color;
        }
    }

    /** Getter/Setter that allows for this to be controlled by code rather than
     * system. */
    public bool ManualControl {
        get {
            return _manualControl;
        }
        set {
            _manualControl = value;
        }
    }

    /** Disable lighting for this source. */
    public bool TurnOff() {
        if(_lightSrc != null) {
            _lightSrc.intensity = 0.0f;
            UpdateMaterialColor(Color.black);
            return true;
        }

        return false;
    }

    /** Enable lighting for this source with base light color. */
    public bool TurnOn() {
        if(_lightSrc != null) {
            _lightSrc.intensity = _intensity;
            UpdateMaterialColor(_color);
            return true;
        }

        return false;
    }

    /// Private helper method for updating all light source visuals from data.
    private void UpdateMaterialColor(Color color) {
        if(ParentAsEntity == null || Parent.Destroyed || ParentAsEntity.GameObjectComp == null) {
            return;
        }

        foreach(var ogIter in ParentAsEntity.GameObjectComp.Materials) {
            foreach(Material matIter in ogIter.Value) {
                if(!matIter.HasProperty("_EmissionColor")) {
                    continue;
                }

                ogIter.Key.GetPropertyBlock(_matColorBlock);

                // Change emmisive materials to light colour.
                _matColorBlock.SetColor("_EmissionColor", color);

                // Update block
                ogIter.Key.SetPropertyBlock(_matColorBlock);
            }
        }
    }

    /** Change the light color, if allowed.*/
    public void SetColor(Color c) {
        if(_color == c) {
            return;
        }

        _color = c;

        if(_lightSrc != null) {
            _lightSrc.color = _color;
        }

        UpdateLightState();

        if(CBColorChanged != null) {
            CBColorChanged(this, _color);
        }
    }

    public override bool SetFromXml(XmlElement element) {
        if(!base.SetFromXml(element)) {
            return false;
        }

        // Range to the light source
        XmlElement rangeElement = element.SelectSingleNode("range") as XmlElement;
        if(rangeElement != null && float.TryParse(rangeElement.InnerXml.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _range) == false) {
            Debug.LogError(this + " :: Error parsing range value.");
        }

        // Light intensity
        XmlElement intensityElement = element.SelectSingleNode("intensity") as XmlElement;
        if(intensityElement != null && float.TryParse(intensityElement.InnerXml.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _intensity) == false) {
            Debug.LogError(this + " :: Error parsing intensity value.");
        }

        // Light default color.
        XmlElement colorElement = element.SelectSingleNode("color") as XmlElement;
        if(colorElement != null && ColorUtility.TryParseHtmlString(colorElement.InnerXml, out _color) == false) {
            Debug.LogError(this + " :: Error parsing color value.");
        }

        // Can the player change the light color?
        XmlElement allowColorChangeElement = element.SelectSingleNode("allow_color_change") as XmlElement;
        if(allowColorChangeElement != null && bool.TryParse(allowColorChangeElement.InnerXml, out _allowColorChange) == false) {
            _allowColorChange = false;
            Debug.LogError(this + " :: Error parsing color value.");
        }

        // Should enable shadows
        XmlElement castShadowElement = element.SelectSingleNode("shadows") as XmlElement;
        if(castShadowElement != null && bool.TryParse(castShadowElement.InnerXml, out _shadows) == false) {
            Debug.LogError(this + " :: Error parsing shadows value.");
        }

        // Light offset x
        XmlElement offsetXElement = element.SelectSingleNode("offset_x") as XmlElement;
        if(offsetXElement != null && float.TryParse(offsetXElement.InnerXml, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _offsetX) == false) {
            Debug.LogError(this + " :: Error parsing offset x value.");
        }

        // Light offset y
        XmlElement offsetYElement = element.SelectSingleNode("offset_y") as XmlElement;
        if(offsetYElement != null && float.TryParse(offsetYElement.InnerXml, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _offsetY) == false) {
            Debug.LogError(this + " :: Error parsing offset y value.");
        }

        // Light offset z
        XmlElement offsetZElement = element.SelectSingleNode("offset_z") as XmlElement;
        if(offsetZElement != null && float.TryParse(offsetZElement.InnerXml, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _offsetZ) == false) {
            Debug.LogError(this + " :: Error parsing offset z value.");
        }

        if(XmlUtil.XmlNodeBoolValue(element, "reqire_power", out _requirePowerConnection) == false) {
            _requirePowerConnection = false;
        }
        return true;
    }

    /*
        Save / Load
    */
    public override void OnSaveGame(XmlWriter writer) {
        base.OnSaveGame(writer);
        WriteSaveStartElement(writer);
        writer.WriteElementString("color",ColorUtility.ToHtmlStringRGB(_color));
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node) {
        base.OnLoadGame(node);

        XmlElement element = node as XmlElement;
        XmlNode colorNode = element.SelectSingleNode("color");
        ColorUtility.TryParseHtmlString("#"+colorNode.InnerXml, out _color);
    }
}
