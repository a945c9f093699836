/*
 * Holds a water conduit's level, clamped to 0..1, and shows it as an emission colour on each
 * renderer through the renderer's property block. SetResourceLevel rewrites every renderer's block
 * at once. The handler hooked in OnCreated writes the colour again whenever the object's material
 * properties change, so the level survives other property writes. A conduit that is not built
 * shows black.
 */
using UnityEngine;

/// <summary>
/// A water pipe in the water conduit layer of a cell. Its resource level (0..1, the share of water the
/// distribution group still carries here) is shown as the emission colour of its materials, from
/// GColors.WaterConduitMin to GColors.WaterConduitMax.
/// </summary>
public class EWaterConduit : EStructure
{
    private const string PROP_EMISSION_COLOR = "_EmissionColor";

    private float _resourceLevel;

    public EWaterConduit() : base()
    {
        _cellLayer = Enums.ECellLayer.WaterConduit;
        _allowEnableDisable = false;
        _resourceLevel = 0f;
    }

    public override void OnCreated()
    {
        base.OnCreated();
        _resourceLevel = 0f;
        // The handler is hooked once per creation, so each later property change on the object
        // gets the level colour written again.
        GameObjectComp.CBMaterialPropertiesChanged += OnMaterialPropertiesChanged;
    }

    public override bool IgnoreWalkableCheck
    {
        get { return true; }
    }

    public float ResourceLevel
    {
        get { return _resourceLevel; }
    }

    public void SetResourceLevel(float lvl)
    {
        // The level is clamped, so 1.4 becomes 1 and -0.2 becomes 0.
        _resourceLevel = Mathf.Clamp01(lvl);

        foreach (Renderer r in GameObjectComp.Materials.Keys)
        {
            if (r == null)
            {
                continue;
            }

            MaterialPropertyBlock block = new MaterialPropertyBlock();
            // The current block is read first so properties already set are kept and only the
            // emission colour is replaced.
            r.GetPropertyBlock(block);
            WriteLevelColor(block);
            r.SetPropertyBlock(block);
        }
    }

    private void OnMaterialPropertiesChanged(Renderer renderer, MaterialPropertyBlock block)
    {
        renderer.GetPropertyBlock(block);
        WriteLevelColor(block);
        renderer.SetPropertyBlock(block);
    }

    private void WriteLevelColor(MaterialPropertyBlock block)
    {
        // For example, a level of 0.5 gives the colour halfway between WaterConduitMin and
        // WaterConduitMax.
        Color color = GenUtil.IsEntityBuilt(this) ? Color.Lerp(GColors.WaterConduitMin, GColors.WaterConduitMax, _resourceLevel) : Color.black;
        block.SetColor(PROP_EMISSION_COLOR, color);
    }

    public override bool IsValidPosition(Vector3 position)
    {
        Cell c = MF.Core.GM.WorldMgr.GetFacility().CellAt(position);
        if (c == null)
        {
            return false;
        }

        CellLayer cellLayer = c.GetCellLayer(_cellLayer);
        // Unlike the structure check, only the cell's conduit layer matters here: the position is
        // refused when that layer already holds its maximum number of entities.
        if (cellLayer != null && cellLayer.HasMaxEntities)
        {
            return false;
        }

        return true;
    }
}
