using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bridge between a GameData (usually a GameEntity) and its Unity GameObject: holds the model spawned from
/// CGraphicModel (or a placeholder where the model prefab is missing), applies the entity's CTransform, layer and
/// active state, keeps the renderers' materials, sets material property colours (highlight included), finds the
/// named point objects of the model, and reports bounds and camera visibility.
/// </summary>
public class CGameObject : EntityComponent
{
    private const string PROP_HIGHLIGHT_COLOR = "_HighlightColor";

    private const int LAYER_IGNORE_RAYCAST = 2;
    private const int LAYER_COLLIDER = 8;
    private const int LAYER_PLANET = 17;

    private GameObject _gameObject;
    private Dictionary<Renderer, Material[]> _materials;
    private Dictionary<string, Color> _materialColors;     // colours set through SetMaterialColor, kept for new models
    private MaterialPropertyBlock _propertyBlock;
    private bool _highlighted;
    private Color _highlightColor;

    // A material property block of a renderer was rewritten: listeners put their own values back into it.
    public Action<Renderer, MaterialPropertyBlock> CBMaterialPropertiesChanged;

    public CGameObject() : base()
    {
        _gameObject = null;
        _materials = new Dictionary<Renderer, Material[]>();
        _materialColors = new Dictionary<string, Color>();
        _highlighted = false;
        _highlightColor = Color.white;
    }

    public override void OnInstanceCreated()
    {
        // A clone gets its own model, materials and listeners (MemberwiseClone shared the template's).
        _gameObject = null;
        _materials = new Dictionary<Renderer, Material[]>();
        _materialColors = new Dictionary<string, Color>();
        _propertyBlock = null;
        _highlighted = false;
        _highlightColor = Color.white;
        CBMaterialPropertiesChanged = null;
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);
        Destroy();
        CBMaterialPropertiesChanged = null;
    }

    #region GameObject

    public GameObject GameObject
    {
        get { return _gameObject; }
    }

    public Transform transform
    {
        get { return _gameObject == null ? null : _gameObject.transform; }
    }

    /// <summary>
    /// Holds the given object as this entity's model, destroying the previous one. A null object (the model prefab
    /// is missing) is replaced by a placeholder named after the model's resource path: an empty object with a
    /// "Collider" child (a box over the footprint, linked to the entity; a thin one for floors and conduits) and the
    /// entity's interact points.
    /// </summary>
    public void SetGameObject(GameObject go)
    {
        if (_gameObject != null && _gameObject != go)
        {
            UnityEngine.Object.Destroy(_gameObject);
        }

        if (go == null && ParentAsEntity != null)
        {
            go = SpawnPlaceholder(ParentAsEntity);
        }

        _gameObject = go;
        CacheMaterials();
        ApplyMaterialColors();
    }

    private GameObject SpawnPlaceholder(GameEntity entity)
    {
        string name = entity.Name;
        CGraphicModel graphic = entity.GraphicModel;
        if (graphic != null && !string.IsNullOrEmpty(graphic.ResourcePath))
        {
            string path = graphic.ResourcePath;
            name = path.Substring(path.LastIndexOf('/') + 1);
        }

        GameObject placeholder = new GameObject(name);

        // A box over the footprint, so the mouse can still pick the entity (CCollision uses a child named "Collider");
        // ground, floor and conduit tiles are flat, so the ray meets what stands on them (and the cells behind) first.
        GameObject colliderObject = new GameObject("Collider");
        colliderObject.transform.SetParent(placeholder.transform, false);
        colliderObject.transform.localPosition = Vector3.zero;
        colliderObject.transform.localRotation = Quaternion.identity;
        colliderObject.transform.localScale = Vector3.one;

        if (entity.IsBuildBlueprint)
        {
            colliderObject.layer = LAYER_IGNORE_RAYCAST;
        }
        else if (entity is PlanetEntity)
        {
            colliderObject.layer = LAYER_PLANET;
        }
        else
        {
            colliderObject.layer = LAYER_COLLIDER;
        }

        // Ground, floors and conduits lie flat on the cell (a box as tall as a structure would hide what stands on
        // the cells in front of it from the mouse).
        Enums.ECellLayer layer = entity.CellLayer;
        bool flat = layer == Enums.ECellLayer.Ground || layer == Enums.ECellLayer.Floor ||
                    layer == Enums.ECellLayer.PowerConduit || layer == Enums.ECellLayer.WaterConduit;
        float height = flat ? 0.05f : 1f;

        IntVec2 size = entity.Size;
        BoxCollider box = colliderObject.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, height / 2f, 0f);
        box.size = new Vector3(Mathf.Max(1, size.x), height, Mathf.Max(1, size.y));

        ColliderToEntity link = colliderObject.AddComponent<ColliderToEntity>();
        link.SetEntity(entity);

        // The interact points the entity's interact spots look up ("interact_<point name>"), at the spot's local
        // position, else at its cell offset from the entity's primary cell (the model stands half a cell beyond it
        // along an even side, as GameEntity.UpdateTransform places it).
        foreach (CInteractSpot spot in entity.GetInteractSpots())
        {
            if (!spot.UsePoint)
            {
                continue;
            }

            Vector2 local = spot.LocalPosition != Vector2.zero ? spot.LocalPosition
                : spot.CellOffset - new Vector2(size.x % 2 == 0 ? 0.5f : 0f, size.y % 2 == 0 ? 0.5f : 0f);
            GameObject point = new GameObject("interact_" + spot.PointName);
            point.transform.SetParent(placeholder.transform, false);
            point.transform.localPosition = new Vector3(local.x, 0f, local.y);
            point.transform.localRotation = Quaternion.identity;
        }

        return placeholder;
    }

    public void SetTransform(CTransform t)
    {
        if (_gameObject == null || t == null)
        {
            return;
        }

        _gameObject.transform.position = t.Position + t.PositionOffset;
        _gameObject.transform.rotation = t.Rotation;
        _gameObject.transform.localScale = t.Scale;
    }

    /// <summary>
    /// Puts the model and its children on a layer; objects holding colliders keep the layer their collision
    /// component gave them (picking uses those layers).
    /// </summary>
    public void SetLayer(int layer)
    {
        if (_gameObject == null)
        {
            return;
        }

        SetLayerRecursive(_gameObject.transform, layer);
    }

    private void SetLayerRecursive(Transform t, int layer)
    {
        if (t.GetComponent<Collider>() == null)
        {
            t.gameObject.layer = layer;
        }

        for (int i = 0; i < t.childCount; i++)
        {
            SetLayerRecursive(t.GetChild(i), layer);
        }
    }

    public void SetActive(bool active)
    {
        if (_gameObject == null)
        {
            return;
        }

        _gameObject.SetActive(active);
    }

    public void Destroy()
    {
        if (_gameObject != null)
        {
            UnityEngine.Object.Destroy(_gameObject);
        }

        _gameObject = null;
        _materials.Clear();
    }

    #endregion

    #region Materials

    /// <summary>
    /// The materials of every renderer of the model (instances, so they can be edited); edits are applied with
    /// ApplyMaterials.
    /// </summary>
    public Dictionary<Renderer, Material[]> Materials
    {
        get { return _materials; }
    }

    private void CacheMaterials()
    {
        _materials.Clear();

        if (_gameObject == null)
        {
            return;
        }

        foreach (Renderer r in _gameObject.GetComponentsInChildren<Renderer>())
        {
            if (r == null || _materials.ContainsKey(r))
            {
                continue;
            }

            _materials.Add(r, r.materials);
        }
    }

    /// <summary>
    /// Puts the material arrays of Materials on their renderers; notify: tell the property listeners afterwards.
    /// </summary>
    public void ApplyMaterials(bool notify)
    {
        foreach (KeyValuePair<Renderer, Material[]> kvp in _materials)
        {
            if (kvp.Key == null)
            {
                continue;
            }

            kvp.Key.materials = kvp.Value;
        }

        if (notify)
        {
            NotifyMaterialPropertiesChanged();
        }
    }

    /// <summary>
    /// Every material slot of every renderer gets the material.
    /// </summary>
    public void SetMaterial(Material material, bool notify = false)
    {
        if (material == null)
        {
            return;
        }

        foreach (KeyValuePair<Renderer, Material[]> kvp in _materials)
        {
            for (int i = 0; i < kvp.Value.Length; i++)
            {
                kvp.Value[i] = material;
            }
        }

        ApplyMaterials(notify);
    }

    /// <summary>
    /// Every material slot of the renderers whose object has the given name gets the material.
    /// </summary>
    public void SetMaterial(Material material, string rendererName)
    {
        if (material == null)
        {
            return;
        }

        foreach (KeyValuePair<Renderer, Material[]> kvp in _materials)
        {
            if (kvp.Key == null || kvp.Key.gameObject.name != rendererName)
            {
                continue;
            }

            for (int i = 0; i < kvp.Value.Length; i++)
            {
                kvp.Value[i] = material;
            }

            kvp.Key.materials = kvp.Value;
        }
    }

    /// <summary>
    /// The material slot at index of the renderers whose object has the given name gets the material.
    /// </summary>
    public void SetMaterial(Material material, string rendererName, int index)
    {
        if (material == null)
        {
            return;
        }

        foreach (KeyValuePair<Renderer, Material[]> kvp in _materials)
        {
            if (kvp.Key == null || kvp.Key.gameObject.name != rendererName || index < 0 || index >= kvp.Value.Length)
            {
                continue;
            }

            kvp.Value[index] = material;
            kvp.Key.materials = kvp.Value;
        }
    }

    /// <summary>
    /// Sets a colour property on every renderer's property block (kept and set again on a new model);
    /// notify: tell the property listeners afterwards.
    /// </summary>
    public void SetMaterialColor(string propertyName, Color color, bool notify = false)
    {
        _materialColors[propertyName] = color;

        foreach (Renderer r in _materials.Keys)
        {
            if (r == null)
            {
                continue;
            }

            MaterialPropertyBlock block = PropertyBlock;
            r.GetPropertyBlock(block);
            block.SetColor(propertyName, color);
            r.SetPropertyBlock(block);

            if (notify && CBMaterialPropertiesChanged != null)
            {
                CBMaterialPropertiesChanged(r, block);
            }
        }
    }

    public void SetMaterialHighlight(bool highlighted)
    {
        _highlighted = highlighted;
        ApplyMaterialColors();
    }

    public void SetMaterialHighlight(bool highlighted, Color color)
    {
        _highlighted = highlighted;
        _highlightColor = color;
        ApplyMaterialColors();
    }

    // Writes the highlight and the kept colours into every renderer's property block, then tells the listeners.
    private void ApplyMaterialColors()
    {
        foreach (Renderer r in _materials.Keys)
        {
            if (r == null)
            {
                continue;
            }

            MaterialPropertyBlock block = PropertyBlock;
            r.GetPropertyBlock(block);
            foreach (KeyValuePair<string, Color> kvp in _materialColors)
            {
                block.SetColor(kvp.Key, kvp.Value);
            }
            block.SetColor(PROP_HIGHLIGHT_COLOR, _highlighted ? _highlightColor : Color.black);
            r.SetPropertyBlock(block);
        }

        NotifyMaterialPropertiesChanged();
    }

    private void NotifyMaterialPropertiesChanged()
    {
        if (CBMaterialPropertiesChanged == null)
        {
            return;
        }

        foreach (Renderer r in new List<Renderer>(_materials.Keys))
        {
            if (r == null)
            {
                continue;
            }

            MaterialPropertyBlock block = PropertyBlock;
            r.GetPropertyBlock(block);
            CBMaterialPropertiesChanged(r, block);
        }
    }

    private MaterialPropertyBlock PropertyBlock
    {
        get
        {
            if (_propertyBlock == null)
            {
                _propertyBlock = new MaterialPropertyBlock();
            }
            return _propertyBlock;
        }
    }

    #endregion

    #region Points

    /// <summary>
    /// The point object of the model named "type_id" (e.g. "interact_bed1", "pfx_deconstruct"), or null.
    /// </summary>
    public GameObject GetPoint(string type, string id)
    {
        if (_gameObject == null)
        {
            return null;
        }

        Transform t = FindDescendant(_gameObject.transform, type + "_" + id);
        return t == null ? null : t.gameObject;
    }

    /// <summary>
    /// Every point object of the model named id or "id_..." (e.g. "crop_01", "crop_02"), in hierarchy order.
    /// </summary>
    public List<GameObject> GetPointsByID(string id)
    {
        List<GameObject> points = new List<GameObject>();
        if (_gameObject != null)
        {
            CollectPoints(_gameObject.transform, id, points);
        }
        return points;
    }

    private static Transform FindDescendant(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name)
            {
                return child;
            }

            Transform found = FindDescendant(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    private static void CollectPoints(Transform parent, string id, List<GameObject> points)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == id || child.name.StartsWith(id + "_"))
            {
                points.Add(child.gameObject);
            }

            CollectPoints(child, id, points);
        }
    }

    #endregion

    #region Bounds and visibility

    /// <summary>
    /// World bounds of the model's renderers (of its colliders when it has no renderer).
    /// </summary>
    public Bounds Bounds
    {
        get
        {
            if (_gameObject == null)
            {
                Vector3 center = ParentAsEntity != null ? ParentAsEntity.Transform.Position : Vector3.zero;
                return new Bounds(center, Vector3.zero);
            }

            bool found = false;
            Bounds bounds = new Bounds(_gameObject.transform.position, Vector3.zero);

            foreach (Renderer r in _gameObject.GetComponentsInChildren<Renderer>())
            {
                if (!found)
                {
                    bounds = r.bounds;
                    found = true;
                }
                else
                {
                    bounds.Encapsulate(r.bounds);
                }
            }

            if (found)
            {
                return bounds;
            }

            foreach (BoxCollider box in _gameObject.GetComponentsInChildren<BoxCollider>())
            {
                Bounds boxBounds = new Bounds(box.transform.TransformPoint(box.center), box.size);
                if (!found)
                {
                    bounds = boxBounds;
                    found = true;
                }
                else
                {
                    bounds.Encapsulate(boxBounds);
                }
            }

            return bounds;
        }
    }

    /// <summary>
    /// Whether the model's centre projects inside the main camera's screen.
    /// </summary>
    public bool VisibleInCameraView()
    {
        if (_gameObject == null || !_gameObject.activeSelf)
        {
            return false;
        }

        Camera cam = Camera.main;
        if (cam == null)
        {
            return false;
        }

        Vector3 screenPoint = cam.WorldToScreenPoint(Bounds.center);
        return screenPoint.z > 0f
            && screenPoint.x >= 0f && screenPoint.x <= cam.pixelWidth
            && screenPoint.y >= 0f && screenPoint.y <= cam.pixelHeight;
    }

    #endregion
}
