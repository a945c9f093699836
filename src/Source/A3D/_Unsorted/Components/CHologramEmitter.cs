/*
 * Displays another entity as a hologram at the parent's "hologramdisplay" point, tinted with a
 * chosen color, and switches the parent's light source to match. Every parent event (visual
 * update, message, enable, disable, placement) ends in UpdateHologram, which rebuilds the display
 * from the stored entity id. Enable, disable and placement first look up the light source.
 * Changing only the color retints the hologram without rebuilding it. The id and color are written
 * to the save file.
 */
using System.Xml;
using UnityEngine;

public class CHologramEmitter : EntityComponent {
    private static readonly string ST_COLOR_ID = "color";
    private static readonly string ST_ENTITY_ID = "ent_id";

    private string _hologramEntityId;
    private GameEntity _hologramEntity;
    private Material _hologramMaterial;
    private GameObject _displayPoint;
    private CLightSource _lightSource;
    private Color _color = Color.white;

    public CHologramEmitter() { }

    // State Properties ------------------

    public override string SectionUIHeaderStrID {
        get { return "uisecheader.hologramemitter"; }
    }

    public override string SectionUIClass {
        get { return "UISectionHologramEmitter"; }
    }

    // Event Registration ------------------

    public override void OnAddedToEntity() {
        base.OnAddedToEntity();

        _hologramMaterial = MF.Core.GM.DB.GetResource<Material>("Materials/HologramDisplay");

        // Template objects still load the material but get no event hooks and no initial refresh.
        if(_parent == null || _parent.IsTemplateObject) { return; }
        ParentAsEntity.RegisterUpdateVisualsCallback(OnParentUpdateVisuals);
        ParentAsEntity.CBEntityMessageReceived += OnParentRecieveMessage;

        ParentAsEntity.CBEnabled += OnParentEntityStateChanged;
        ParentAsEntity.CBDisabled += OnParentEntityStateChanged;
        ParentAsEntity.CBEntityPlaced += OnParentEntityPlaced;

        // Clearing the id runs UpdateHologram, which with an empty id empties the display point
        // and turns the light off if both exist.
        SetHologramEntity(null);
    }

    public override void OnRemovedFromEntity(GameData OldParent) {
        base.OnRemovedFromEntity(OldParent);

        GameEntity parentEntity = OldParent as GameEntity;
        if(parentEntity != null) {
            parentEntity.UnregisterUpdateVisualsCallback(OnParentUpdateVisuals);
            parentEntity.CBEntityMessageReceived -= OnParentRecieveMessage;

            parentEntity.CBEnabled -= OnParentEntityStateChanged;
            parentEntity.CBDisabled -= OnParentEntityStateChanged;
            parentEntity.CBEntityPlaced -= OnParentEntityPlaced;
        }
    }

    /// <summary>
    /// The light source is looked up only once. ManualControl hands its on and off switching to
    /// this component.
    /// </summary>
    private void InitLightSource() {
        if(ParentAsEntity == null) { return; }
        if(_lightSource == null) {
            _lightSource = ParentAsEntity.FindComponent<CLightSource>();
        }
        if(_lightSource != null) {
            _lightSource.ManualControl = true;
        }
    }

    private void OnParentRecieveMessage(GameEntity parentEntity, Enums.EMessageType message) {
        UpdateHologram();
    }

    private void OnParentEntityStateChanged(GameData parent) {
        InitLightSource();
        UpdateHologram();
    }

    private void OnParentEntityPlaced(GameEntity parentEntity) {
        InitLightSource();
        UpdateHologram();
    }

    private void OnParentUpdateVisuals(GameEntity parentEntity) {
        UpdateHologram();
    }

    // ======== PUBLIC ACCESSOR METHODS ========

    public void SetHologramEntity(string entityId) {
        _hologramEntityId = entityId;
        UpdateHologram();
    }

    // ======== GETTERS / SETTERS ========

    public string HologramEntityId {
        get { return _hologramEntityId; }
    }

    public Color Color {
        get => _color;
        set {
            // Assigning the current color does nothing, so no retint happens.
            if(value != _color) {
                _color = value;
                UpdateHologramColor();
            }
        }
    }

    // ======== PRIVATE METHODS ========

    private void UpdateHologramColor() {
        // Retints the existing hologram's "_MainColor" and the light in place; blueprints are
        // skipped.
        if(ParentAsEntity == null || ParentAsEntity.IsBuildBlueprint) { return; }
        if(_lightSource != null) {
            _lightSource.SetColor(_color);
        }
        if(_hologramEntity != null) {
            _hologramEntity.GameObjectComp.SetMaterialColor("_MainColor", _color);
        }
    }

    /// <summary>
    /// Rebuilds the hologram in order: find the display point, check the id and parent state, fetch
    /// the entity, clear old children, load visuals, parent the entity to the point, then apply the
    /// material, color and light.
    /// </summary>
    private void UpdateHologram() {
        if(ParentAsEntity == null || ParentAsEntity.IsBuildBlueprint) { return; }

        // check for holopoint
        if(_displayPoint == null) {
            // The point is cached once found. If the model lacks it, each call returns here and
            // retries on the next event.
            _displayPoint = ParentAsEntity.GameObjectComp.GetPoint("point", "hologramdisplay");

            if(_displayPoint == null) { return; }
        }

        // check entity id, enabled, and operational status
        if(string.IsNullOrEmpty(_hologramEntityId) || !ParentAsEntity.Enabled || !GenUtil.IsEntityOperational(ParentAsEntity)) {
            GenUtil.DestroyChildren(_displayPoint.transform);
            if(_lightSource != null) { _lightSource.TurnOff(); }
            return;
        }

        _hologramEntity = MF.Core.GM.DB.GetInstanceOf<GameEntity>(_hologramEntityId, -1, false);
        if(_hologramEntity == null) {
            UnityEngine.Debug.LogError(this + " :: Error Setting Hologram Entity. Entity Not Found '" + _hologramEntityId + "'");
            return;
        }

        // Old children are removed only after the new entity is found, so an unknown id leaves the
        // previous hologram showing.
        GenUtil.DestroyChildren(_displayPoint.transform);

        // The visuals are loaded so the entity has a GameObject; the check below catches a failed
        // load.
        _hologramEntity.UpdateVisuals();

        if(_hologramEntity.GameObjectComp == null || _hologramEntity.GameObjectComp.transform == null) {
            UnityEngine.Debug.LogError(this + " :: Error Updating Hologram Mesh. GameObject Not Loaded!");
            return;
        }

        // The entity is placed at the point's pose and then parented to it, so it follows the
        // emitter.
        _hologramEntity.SetPositionRotationScale(_displayPoint.transform.position, _displayPoint.transform.rotation, Vector3.one, true);
        _hologramEntity.GameObjectComp.transform.SetParent(_displayPoint.transform);

        _hologramEntity.GameObjectComp.SetMaterial(_hologramMaterial);
        _hologramEntity.GameObjectComp.SetMaterialColor("_MainColor", _color);

        if(_lightSource != null) {
            _lightSource.TurnOn();
            _lightSource.SetColor(_color);
        }
    }

    // ======== PERSISTENCE ========
    public override void OnSaveGame(XmlWriter writer) {
        base.OnSaveGame(writer);
        WriteSaveStartElement(writer);
        // ToHtmlStringRGB writes six hex digits with no '#' and drops alpha.
        writer.WriteElementString(ST_COLOR_ID, ColorUtility.ToHtmlStringRGB(_color));
        writer.WriteElementString(ST_ENTITY_ID, _hologramEntityId);
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node) {
        base.OnLoadGame(node);
        XmlElement element = node as XmlElement;

        XmlNode colorNode = element.SelectSingleNode(ST_COLOR_ID);
        // The '#' is added back because TryParseHtmlString needs it for hex colors.
        if(!ColorUtility.TryParseHtmlString("#" + colorNode.InnerXml, out _color)) {
        }

        // Loading only sets the fields; the next parent event rebuilds the display.
        if(!XmlUtil.XmlNodeStringValue(element, ST_ENTITY_ID, out _hologramEntityId)) { }
    }
}
