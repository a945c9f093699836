/*
 * Keeps the active missions, fetched from the game database by id, and up to three tracked ones in
 * a fixed array whose empty slots are null. Adding a mission subscribes the manager to its
 * completion callback. On completion the manager unsubscribes, untracks it, raises
 * CBMissionComplete, then removes and destroys it. Listeners hear of changes through the public
 * Action callbacks, each checked for null before it is invoked. Entering the game world adds two
 * starting missions, and Reset destroys the active missions and empties every list and slot.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

public class MissionManager : IManager, IManagerSaveLoad {

    List<GDMission> _activeMissions;
    List<GDMission> _completeMissions;

    public Action<GDMission> CBMissionAdded;
    public Action<GDMission> CBMissionRemoved;
    public Action<GDMission> CBMissionComplete;
    public Action<GDMission> CBTrackedMissionAdded;
    public Action<GDMission> CBTrackedMissionRemoved;


    public MissionManager() {
        _activeMissions = new List<GDMission>();
        _completeMissions = new List<GDMission>();
        _trackedMissions = new GDMission[NUM_TRACKED_MISSIONS];
    }

    public List<GDMission> ActiveMissions {
        get { return _activeMissions; }
    }

    public void AddMission(string missionId) {
        GDMission m = MF.Core.GM.DB.GetInstanceOf<GDMission>(missionId);
        if(m == null) {
            Debug.LogError(this + " :: Error Adding Mission. No Mission Found With Id '" + missionId + "'");
            return;
        }

        // Adding the same instance again neither lists it twice nor subscribes OnMissionComplete a
        // second time.
        if (!_activeMissions.Contains(m)) {
            _activeMissions.Add(m);
            m.CBMissionComplete += OnMissionComplete;

            if (CBMissionAdded != null)
                CBMissionAdded(m);

            // objectives already met when the mission was created completed before anyone listened
            if (m.MissionComplete)
                OnMissionComplete(m);
        }
    }

    public void RemoveMission(GDMission mission) {
        if(_activeMissions.Remove(mission)) {
            if (CBMissionRemoved != null)
                CBMissionRemoved(mission);

            // Listeners get CBMissionRemoved before Destroy runs on the mission.
            mission.Destroy();
        }
    }

    const int NUM_TRACKED_MISSIONS = 3;
    GDMission[] _trackedMissions;

    public GDMission[] TrackedMissions {
        get { return _trackedMissions; }
    }

    public bool IsMissionTracked(GDMission mission) {
        // Matches by reference, while RemoveTrackedMission matches by Name.
        return _trackedMissions.Contains(mission);
    }

    public bool TrackedMissionsFull {
        // True only when no slot is null: three missions give true, and clearing any one gives
        // false.
        get { return !_trackedMissions.Where(m => m == null).Any(); }
    }

    public void ToggleMissionTracked(GDMission mission) {
        if (MF.Core.GM.MissionMgr.IsMissionTracked(mission))
            MF.Core.GM.MissionMgr.RemoveTrackedMission(mission);
        else
            MF.Core.GM.MissionMgr.AddTrackedMission(mission);
    }

    public bool AddTrackedMission(GDMission mission) {
        // Takes the first null slot, so a slot freed at index 0 is reused before 1 and 2. When all
        // three are taken it returns false and raises no callback.
        for (int i = 0; i < _trackedMissions.Length; i++) {
            if (_trackedMissions[i] == null) {
                _trackedMissions[i] = mission;
                if (CBTrackedMissionAdded != null)
                    CBTrackedMissionAdded(mission);
                return true;
            }
        }

        return false;
    }

    public bool RemoveTrackedMission(GDMission mission) {
        for (int i = 0; i < _trackedMissions.Length; i++) {
            // Clears only the first slot whose mission has the same Name.
            if (_trackedMissions[i] != null && _trackedMissions[i].Name == mission.Name) {
                _trackedMissions[i] = null;
                if (CBTrackedMissionRemoved != null)
                    CBTrackedMissionRemoved(mission);
                return true;
            }
        }
        return false;
    }


    void OnMissionComplete(GDMission mission) {
        Debug.Log(this + " :: Mission Complete: " + mission.Name);
        // Unsubscribing first stops any later completion call from this mission from reaching the
        // manager again.
        mission.CBMissionComplete -= OnMissionComplete;
        // The order is untrack, then CBMissionComplete, then RemoveMission, so completion
        // listeners see the mission before Destroy.
        RemoveTrackedMission(mission);
        if (CBMissionComplete != null)
            CBMissionComplete(mission);
        RemoveMission(mission);
    }

    public GDMission GetActiveMission(string missionId) {
        // Returns null when no active mission has this Name.
        return _activeMissions.Where(m => m.Name == missionId).FirstOrDefault();
    }

    public void OnGameModeChange(GameMode mode) {
        if(mode == GameMode.GameWorld) {
            AddMission("msn_opensupplychest");
            AddMission("msn_deconstructwalls");
        }
    }

    public void Reset() {
        // Reset raises none of the removal callbacks.
        foreach (GDMission m in _activeMissions) {
            m.Destroy();
        }
        _activeMissions.Clear();
        _completeMissions.Clear();
        Array.Clear(_trackedMissions, 0, _trackedMissions.Length);
    }


    public string XmlId() {
        return "missionman";
    }

    public void OnLoadGame(XmlNode node) {

    }

    public void OnSaveGame(XmlWriter writer) {

    }
}
