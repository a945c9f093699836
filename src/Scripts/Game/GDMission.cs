/*
 * A mission built from its objective components. When it is created it starts each objective and
 * subscribes to it, then forwards progress changes to its own listeners and raises
 * CBMissionComplete once every objective reports Completed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GDMission : GameData
{
    private List<CMissionObjectiveBase> _objectives;
    public Action<GDMission> CBMissionComplete;
    public Action<GDMission, CMissionObjectiveBase> CBMissionObjectiveProgressChanged;

    public override void OnCreated()
    {
        base.OnCreated();
        // A mission with no objectives is logged as an error but still created.
        _objectives = FindComponents<CMissionObjectiveBase>();
        if (_objectives.Count == 0)
        {
            Debug.LogError(this + " :: Error Loading Mission. No Objectives Found!");
        }

        foreach (CMissionObjectiveBase item in _objectives)
        {
            item.StartMission();
            item.CBObjectiveComplete += OnObjectiveComplete;
            item.CBObjectiveProgressChanged += OnObjectiveProgressChanged;
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        CBMissionComplete = null;
        CBMissionObjectiveProgressChanged = null;
    }

    /// <summary>
    /// Fires only when every objective is done. Example: with three objectives, the first two
    /// completions do nothing and the third fires the callback.
    /// </summary>
    private void OnObjectiveComplete(CMissionObjectiveBase objective)
    {
        if (MissionComplete && CBMissionComplete != null)
        {
            CBMissionComplete(this);
        }
    }

    private void OnObjectiveProgressChanged(CMissionObjectiveBase objective)
    {
        if (CBMissionObjectiveProgressChanged != null)
        {
            CBMissionObjectiveProgressChanged(this, objective);
        }
    }

    public bool MissionComplete
    {
        // Returns true for an empty objective list.
        get
        {
            foreach (CMissionObjectiveBase item in _objectives)
            {
                if (!item.Completed)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public List<CMissionObjectiveBase> Objectives
    {
        get { return _objectives; }
    }
}
