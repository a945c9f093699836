/*
 * On each update, rebuilds the memory entry "ResGenComps" with the research generator components
 * whose parent entity is enabled, built and has its needed resources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GPSensorResearchStations : GDGOAPSensor
{
    public override void InitSensor()
    {
        base.InitSensor();
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        // The list in memory is cleared and refilled in place; a new one is created only when it
        // is missing or of another type.
        List<CGenResearch> list = Agent.Memory.State.Get("ResGenComps") as List<CGenResearch> ?? new List<CGenResearch>();
        list.Clear();
        HashSet<EntityComponent> hashSet = Singleton<GameManager>.Instance.CompMgr.FindComponents<CGenResearch>();

        // When no component set comes back, the list is stored empty.
        if (hashSet != null)
        {
            foreach (CGenResearch genComp in hashSet)
            {
                // Null components and components without a parent entity are logged and skipped.
                if (genComp == null)
                {
                    Debug.Log(this + " :: Research Component is null");
                }
                else if (genComp.ParentAsEntity == null)
                {
                    Debug.Log(this + " :: Research Component Parent Entity is null");
                }
                else if (genComp.ParentAsEntity.Enabled && GenUtil.IsEntityBuilt(genComp.ParentAsEntity) && genComp.ParentAsEntity.HasNeededResources())
                {
                    list.Add(genComp);
                }
            }
        }

        Agent.Memory.State.Set("ResGenComps", list);
    }
}
