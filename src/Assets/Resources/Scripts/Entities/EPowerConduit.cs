/*
 * Power conduit on its own cell layer that glows according to the power network it is connected
 * to. Its CElectricConnector reports network changes, and the conduit then listens to that
 * network's power levels. It sets the emission colour to black when no power is available and to
 * the conduit maximum colour otherwise. The colour is written into renderer property blocks and
 * reapplied whenever the game object reports changed material properties, so other block writes do
 * not erase it.
 */
using MF;
using UnityEngine;

public class EPowerConduit : EStructure
{
    private Material                _offMaterial;
    private Material                _onMaterial;
    private float                   _targetLevel;
    private float                   _currentLevel;
    private CameraManager           _camMgr;
    private MaterialPropertyBlock   _conduitMatPropertyBlock;
    private Color                   _activeColor;
    private CElectricConnector       _connector;

    public EPowerConduit() : 
        base()
    {
        _cellLayer = Enums.ECellLayer.PowerConduit;
        _allowEnableDisable = false;

        _targetLevel = 0;
        _currentLevel = 0;
    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        _offMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/Conduit/mat_powerconduit_off");
    }

    public override void OnCreated()
    {
        base.OnCreated();
        
        _onMaterial = new Material(Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/Conduit/mat_powerconduit_on"));
        _conduitMatPropertyBlock = new MaterialPropertyBlock();

        GameObjectComp.CBMaterialPropertiesChanged += OnMaterialPropertiesChanged;

        // Starts black, so a network with zero available power at the first update causes no
        // property-block write.
        _activeColor = Color.black;

        _connector = FindComponent<CElectricConnector>();
        // A CElectricConnector component is required; creation assumes it exists.
        _connector.CBPowerNetworkChanged += OnPowerNetworkChanged;
    }

    public override void Destroy()
    {
        base.Destroy();

        // Handlers are removed after the base Destroy, and only when a connector was found.
        if (_connector != null)
        {
            _connector.CBPowerNetworkChanged -= OnPowerNetworkChanged;
            if (_connector.PowerNetwork != null)
                _connector.PowerNetwork.CBPowerLevelsChanged -= OnPowerLevelsChanged;
        }
    }

    public override bool IgnoreWalkableCheck
    {
        // Placement skips the walkability check; IsValidPosition only checks the conduit layer's
        // entity limit.
        get { return true; }
    }

    private void OnPowerNetworkChanged(CElectricConnector connector, PowerNetwork network)
    {
        // Each network change subscribes to the connector's current network, and UpdateColorState
        // then reads that network's available power.
        _connector.PowerNetwork.CBPowerLevelsChanged += OnPowerLevelsChanged;

        UpdateColorState();
    }

    private void OnPowerLevelsChanged(PowerNetwork obj)
    {
        UpdateColorState();
    }

    public void SetResourceLevel(float lvl)
    {
        // Only records the target level; it does not change the displayed colour.
        _targetLevel = lvl;
    }

    private void UpdateColorState()
    {
        if (_connector.PowerNetwork.AvailablePower == 0)
            UpdateMaterial(Color.black);
        else
            UpdateMaterial(GColors.PowerConduitMax);
    }

    public override bool UpdateVisuals()
    {
        if (!base.UpdateVisuals())
            return false;

        _gameObject.SetLayer(GLookup.CAMERA_LAYER_POWERCONDUIT);

        // The off material is applied only once build work is done, so a conduit under
        // construction keeps its base visuals.
        if (BuildInfo.IsDoneWork())
            _gameObject.SetMaterial(_offMaterial, true);

        return true;
    }

    private void UpdateMaterial(Color color)
    {   
        // Repeating the current colour returns early without touching any renderer.
        if (_activeColor == color)
            return;

        _activeColor = color;

        // Loop Through Object Materials. If This Has The Emissive Property, Update it
        foreach(var matSet in GameObjectComp.Materials)
        {
            // Renderers that are gone or have lost their game object are skipped.
            if (matSet.Key == null || matSet.Key.gameObject == null)
                continue;

            foreach(Material m in matSet.Value)
            {
                if(m.HasProperty("_EmissionColor"))
                {
                    // The existing block is read first, so other properties already set on the
                    // renderer survive the emission change. Only materials that expose
                    // _EmissionColor trigger a write.
                    matSet.Key.GetPropertyBlock(_conduitMatPropertyBlock);
                    _conduitMatPropertyBlock.SetColor("_EmissionColor", _activeColor);
                    matSet.Key.SetPropertyBlock(_conduitMatPropertyBlock);
                }
            }
        } 
    }

    private void OnMaterialPropertiesChanged(Renderer renderer, MaterialPropertyBlock materialBlock)
    {
        renderer.GetPropertyBlock(_conduitMatPropertyBlock);
        _conduitMatPropertyBlock.SetColor("_EmissionColor", _activeColor);

        renderer.SetPropertyBlock(_conduitMatPropertyBlock);
    }

    public override bool IsValidPosition(Vector3 position)
    {
        Cell        c = MF.Core.GM.WorldMgr.GetFacility().CellAt(position);
        CellLayer   cellLayer = c.GetCellLayer(_cellLayer);

        // A missing layer, or one below its limit, accepts the conduit.
        if (cellLayer != null && cellLayer.HasMaxEntities)
            return false;

        return true;
    }
}
