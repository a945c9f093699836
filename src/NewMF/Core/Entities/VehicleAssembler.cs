/*
 * Shows a vehicle being assembled on a station, driven by CVehicleAssembly events. When materials
 * arrive, or visuals refresh during construction, the output vehicle's model is found through the
 * recipe's output item and its vehicle entity. The model is instantiated under the station's
 * vehicle point, and every material on it is replaced by a copy of the construction build material
 * that carries the original textures. Progress events push ProgressPercent into all those copies
 * as _BuildProgress, and a finished or stopped build clears the mount point. UpdateMaterial
 * switches the station itself between idle and active materials.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class EVehicleAssembler : EStructure
{
    CVehicleAssembly _assemblyComp;
    Transform _vehicleMountPoint;
    /// <summary>
    /// Every build material copy made for the current vehicle model; the list is cleared before
    /// each respawn, so progress updates reach only the live model.
    /// </summary>
    List<Material> _buildMaterials;
    Material _idleMaterial;
    Material _activeMaterial;

    public EVehicleAssembler()
    {

    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        _idleMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/VehicleAssembler/mat_vehicleassemblystation_off");
        _activeMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/VehicleAssembler/mat_vehicleassemblystation_active");
    }

    public override void OnCreated()
    {
        base.OnCreated();
        _assemblyComp = FindComponent<CVehicleAssembly>();
        _assemblyComp.CBMaterialsDelivered += OnMaterialsDelivered; ;
        // Finishing and stopping share one handler, because both clear the vehicle model and reset
        // the station material.
        _assemblyComp.CBConstructionFinished += OnConstructionStopped;
        _assemblyComp.CBConstructionStopped += OnConstructionStopped;
        _assemblyComp.CBConstructionProgress += OnConstructionProgress;
        _buildMaterials = new List<Material>();
    }

    public override void PlaceEntity(Cell c, bool updateVisuals)
    {
        Destroy();
    }

    public override bool UpdateVisuals()
    {
        if (base.UpdateVisuals() == false)
        {
            return false;
        }

        SpawnVehicleGraphic();
        UpdateMaterial();

        return true;
    }

    void SpawnVehicleGraphic()
    {
        if (_assemblyComp.Constructing == false)
        {
            return;
        }

        // Two lookups chain together: the recipe's output item gives a GDVehicle, and its EntityID
        // gives the ESurfaceVehicle that holds the model's resource path.
        GDVehicle gdCreationData = MF.Core.GM.DB.FindDataByType<GDVehicle>(_assemblyComp.ActiveRecipe.OutputItemID);
        if (gdCreationData == null)
        {
            Debug.Log(this + " :: Error Spawning Vehicle Graphic");
            return;
        }

        ESurfaceVehicle entity = MF.Core.GM.DB.FindDataByType<ESurfaceVehicle>(gdCreationData.EntityID);

        // make gameObject get res path
        GameEntity tempGameEntity = new GameEntity();

        CGraphicModel graphic = new CGraphicModel(entity.FindComponent<CGraphicModel>().ResourcePath, CGraphicModel.EConnectedType.Single);
        tempGameEntity.AddComponent(graphic);


        _vehicleMountPoint = _gameObject.GameObject.transform.Find("points/point_vehicle");
        // Old children are removed first, so repeated spawns, such as one per materials delivery,
        // leave a single model on the mount.
        GenUtil.DestroyChildren(_vehicleMountPoint);
        GameObject vehicleModel = MF.Core.GM.DB.GetResource<GameObject>(entity.FindComponent<CGraphicModel>().ResourcePath);
        GameObject obj = GameObject.Instantiate(vehicleModel);
        obj.transform.SetParent(_vehicleMountPoint.transform);
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localRotation = Quaternion.identity;

        _buildMaterials.Clear();

        Renderer r = obj.GetComponent<Renderer>();
        if (r != null)
        {
            AddAndApplyBuildMaterial(r);
        }

        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            AddAndApplyBuildMaterial(renderer);
        }
    }

    void UpdateMaterial()
    {
        if (GenUtil.IsEntityBuilt(this) == false)
        {
            return;
        }

        // The active material needs all three conditions: construction running, the needed
        // resources present and the entity enabled; anything else shows idle.
        if (_assemblyComp.Constructing && HasNeededResources() && Enabled)
        {
            _gameObject.SetMaterial(_activeMaterial);
        }
        else
        {
            _gameObject.SetMaterial(_idleMaterial);
        }
    }

    void AddAndApplyBuildMaterial(Renderer r)
    {
        // Renderer.materials returns an array of per-renderer instances, and the edited array must
        // be written back at the end for the replacements to take effect.
        Material[] mats = r.materials;
        for (int i = 0; i < mats.Length; i++)
        {
            Material origMat = mats[i];

            // Each slot gets a fresh instance, so it can keep its own textures and progress value.
            Material buildMat = MonoBehaviour.Instantiate(Singleton<GameManager>.Instance.ConstructionMgr.BuildMaterial);

            // A texture is copied only when the original material defines that slot, so the model
            // keeps its look under the build effect.
            if (origMat.HasProperty("_MainTex"))
            {
                buildMat.SetTexture("_MainTex", origMat.GetTexture("_MainTex"));
            }
            if (origMat.HasProperty("_BumpMap"))
            {
                buildMat.SetTexture("_BumpMap", origMat.GetTexture("_BumpMap"));
            }
            if (origMat.HasProperty("_MREM"))
            {
                buildMat.SetTexture("_MREM", origMat.GetTexture("_MREM"));
            }
            buildMat.SetFloat("_BuildProgress", _assemblyComp.ProgressPercent);

            mats[i] = buildMat;

            _buildMaterials.Add(buildMat);
        }
        r.materials = mats;
    }

    void OnMaterialsDelivered(CVehicleAssembly assembler)
    {
        SpawnVehicleGraphic();
        UpdateMaterial();
    }

    void OnConstructionStopped(CVehicleAssembly assembler)
    {
        GenUtil.DestroyChildren(_vehicleMountPoint);
        UpdateMaterial();
    }

    void OnConstructionProgress(CVehicleAssembly assembler, float progress)
    {
        // Reads the component's ProgressPercent rather than the progress argument, and applies it
        // to every stored copy.
        foreach (Material m in _buildMaterials)
        {
            m.SetFloat("_BuildProgress", _assemblyComp.ProgressPercent);
        }
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);
    }
}
