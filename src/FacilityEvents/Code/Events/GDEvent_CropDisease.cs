/*
 * Game event that infects one randomly chosen active plant crop with CCropPlantDisease and
 * notifies the player. RunValidation refuses to run while any disease component already exists,
 * and otherwise stores a target in _targetCrop. OnEventStarted adds the component to the crop's
 * parent, posts a notification that selects and focuses the crop, and finishes the event.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static MF.Core.GM;

public class GDEvent_CropDisease : GDGameEvent
{
    private CCropGrower _targetCrop;

    public GDEvent_CropDisease() : base()
    {

    }

    public override bool RunValidation()
    {
        // Only one disease may exist at a time, so any existing CCropPlantDisease blocks the
        // event.
        if (ComponentsMgr.FindComponents<CCropPlantDisease>().Any())
        {
            return false;
        }

        HashSet<EntityComponent> comps = ComponentsMgr.FindComponents<CPlantGrower>();

        List<CCropGrower> valid = new List<CCropGrower>();
        foreach (CPlantGrower cGrower in comps)
        {
            // A grower qualifies only if it holds an active GDCropPlant and is not disease
            // resistant.
            if (cGrower.CropGrower == null || cGrower.CropGrower.CurrentCrop is null || !cGrower.CropGrower.CurrentCrop.Active)
            {
                continue;
            }
            else if (cGrower.CropGrower.CurrentCrop is GDCropPlant && !cGrower.CropGrower.DiseaseResist)
            {
                valid.Add(cGrower.CropGrower);
            }
        }

        if (valid.Count > 0)
        {
            // Shuffling and then taking the first entry gives each valid crop an equal chance.
            valid.Shuffle();
            _targetCrop = valid[0];
            valid.Clear();
            valid = null;
            return true;
        }

        return false;
    }

    public override void OnEventStarted()
    {
        if (_targetCrop is object)
        {
            _targetCrop.Parent.AddComponent(new CCropPlantDisease(), true);
        }

        UIMgr.PushNotification("notice_event_cropdisease", (data, button) =>
        {
            if (_targetCrop.ParentAsEntity is object)
            {
                SelectionMgr.SetSelectedClickEntity(_targetCrop.ParentAsEntity);
                CameraMgr.FacilityCamController.SetPosition(_targetCrop.ParentAsEntity.Transform.Position);
            }
        });

        FinishEvent();
    }
}
