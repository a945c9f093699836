/*
 * About once per second, rebuilds the agent memory list ClosestMiningTargets from the entities the
 * player selected for mining, or for deep mining when the robot colonist can deep mine. Candidates
 * are ordered by distance from the agent and kept only if they have a CMineable component and a
 * walkable border cell. The same list and the Err_ClosestMiningTargets set stay in memory across
 * passes and change in place, so any holder of those references sees each update.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GPSensorClosestMiningTargets : GDGOAPSensor
{
    private YieldRoutine _workRoutine = null;

    public GPSensorClosestMiningTargets() : base() { }

    public override void InitSensor()
    {
        base.InitSensor();

        _useUpdateTimer = true;
        _updateInterval = 1.0f;

        _workRoutine = new YieldRoutine(YieldUpdate());
    }

    IEnumerator YieldUpdate()
    {
        while (true)
        {
            if (Agent == null || Agent.GetState() == CGOAPAgent.EAgentState.Dead)
            {
                yield break;
            }

            // ==============================
            // Get Targets
            var MiningTargets = Agent.Memory.State.Get("ClosestMiningTargets") as List<CMineable>;
            // Set of mineables kept under an error key; this sensor only clears it, when there are
            // no selections or no valid targets.
            var InvalidMiningTargets = Agent.Memory.State.Get("Err_ClosestMiningTargets") as HashSet<CMineable>;

            // Cache Lists for efficiency reasons
            if (MiningTargets == null)
            {
                MiningTargets = new List<CMineable>();
                Agent.Memory.State.Set("ClosestMiningTargets", MiningTargets);
            }
            if (InvalidMiningTargets == null)
            {
                InvalidMiningTargets = new HashSet<CMineable>();
                Agent.Memory.State.Set("Err_ClosestMiningTargets", InvalidMiningTargets);
            }

            // The cached list is emptied and refilled on each pass instead of being replaced.
            MiningTargets.Clear();

            // Get Selected Targets
            List<GameEntity> selectedEntities = null;
            // Robots that can deep mine read only the deep-mining selection, not the ordinary one.
            if (CanDeepMine())
            {
                selectedEntities = Singleton<GameManager>.Instance.SelectionMgr.GetSelectedEntities(SelectionManager.EMultiSelectType.DeepMining);
            }
            else
            {
                selectedEntities = Singleton<GameManager>.Instance.SelectionMgr.GetSelectedEntities(SelectionManager.EMultiSelectType.Mining);
            }

            if (selectedEntities == null || selectedEntities.Count == 0)
            {
                InvalidMiningTargets.Clear();
                Agent.Memory.State.Set("Err_ClosestMiningTargets", InvalidMiningTargets);
                Agent.Memory.State.Set("ClosestMiningTargets", MiningTargets);
                yield return new YTWaitForSeconds(2.0f);
                continue;
            }

            // 1. Order by distance to agent
            var agentPos = Agent.WorldPosition;
            // The agent position is captured once, so all distances use where the agent stood when
            // the pass began, even though the loop spans several frames.
            var mineables = selectedEntities.OrderBy(e => Vector3.Distance(agentPos, e.Transform.Position));

            foreach (var e in mineables)
            {
                // Yields one frame per candidate, so 20 selected entities take at least 20 frames
                // to check.
                yield return null;
                var cm = e.FindComponent<CMineable>();

                // 2. Must be a mineable
                if (cm == null)
                {
                    continue;
                }

                // 3. Needs a walkable position
                if (e.ClosestWalkableBorderCell(agentPos) == null)
                {
                    continue;
                }

                // Valid Target
                MiningTargets.Add(cm);
            }

            // 5. Write To Blackboard
            if (MiningTargets.Count == 0)
            {
                InvalidMiningTargets.Clear();
                Agent.Memory.State.Set("Err_ClosestMiningTargets", InvalidMiningTargets);
            }

            Agent.Memory.State.Set("ClosestMiningTargets", MiningTargets);
            yield return new YTWaitForSeconds(1.0f);
        }
    }

    bool CanDeepMine()
    {
        // False for colonists whose data is not a GDColonistRobot or whose CanDeepMine flag is
        // off.
        var robotData = Agent.ParentColonist.ColonistData as GDColonistRobot;
        if (robotData == null || !robotData.CanDeepMine)
        {
            return false;
        }

        return true;
    }
}
