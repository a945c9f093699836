/*
 * Makes a colonist idle by walking to a nearby random cell and pausing. Planning picks the cell
 * and stores it on the blackboard. A colonist on a cell with no floor entity steps toward the
 * elevator structure; otherwise it takes a random offset within the facility. The coroutine moves
 * there, aborts if the path runs past 15 units, then waits a random 0.5 to 3 seconds before
 * completing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static Enums;
using MF.Core;
using UnityEngine;
public class GPActionWanderTo : GDGOAPAction
{
    /// <summary>
    /// The blackboard key is written only when a cell is found, so YieldPerform may read a cell
    /// stored by an earlier planning pass, or find none and just pause.
    /// </summary>
    private static string targetCellId = "ACTWanderTo_TargetCell";

    public GPActionWanderTo() : base()
    { }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        Cell wanderToCell = GenerateWanderToPosition();
        if (wanderToCell != null)
        {
            Agent.Blackboard.Set(targetCellId, wanderToCell);
        }
        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        _settings.AnimationID = "Idle";
        _settings.ShouldRun = false;
        _settings.UseYieldPerform = true;

        return base.GetSettings(goalState);
    }

    private Cell GenerateWanderToPosition()
    {
        // No floor entity on the current cell sends the colonist back toward the elevator instead
        // of a random wander.
        if (Agent.ParentAsEntity.PrimaryCell.GetCellLayer(ECellLayer.Floor).EntityCount == 0)
        {
            return WanderBackTowardsFacility();
        }

        return WanderGeneric();
    }

    private Cell WanderGeneric()
    {
        System.Random r = new System.Random();

        // Each axis gets a value in [-1, 1), scaled by a factor in [4, 5). For example, draws of
        // 0.75 and 0.25 give (0.5, 0, -0.5), and a scale draw of 0.5 gives 4.5, so the offset is
        // (2.25, 0, -2.25).
        Vector3 offset = new Vector3((float)(r.NextDouble() * 2) - 1, 0f, (float)(r.NextDouble() * 2) - 1); //Biased towards corners        	
        offset *= (float)r.NextDouble() + 4;

        Vector3 goTo = Agent.WorldPosition + offset;

        // Only one random cell is tried. It is rejected, and null returned, if it falls outside
        // the facility, holds a structure, is not walkable, or is the current cell.
        Cell testCell = GameManager.Instance.WorldMgr.GetFacility().CellAt(goTo);

        if (testCell != null && testCell.GetCellLayer(ECellLayer.Structure).EntityCount == 0 && testCell.IsWalkable() && testCell != Agent.ParentAsEntity.PrimaryCell)
            return testCell;
        else
            return null;
    }

    private Cell WanderBackTowardsFacility()
    {
        EStructure targetCell = GM.WorldMgr.FindFacilityEntity<EStructure>("elevator");
        if (targetCell == null)
        {
            return WanderGeneric();
        }

        float distance = Vector3.Distance(Agent.WorldPosition, targetCell.PrimaryCell.WorldPosition);
        // Candidates are cells within 3 units in shuffled order. The first valid cell closer to
        // the elevator than the colonist is returned, with a generic wander as the fallback.
        List<Cell> cellsInRange = GM.WorldMgr.CellsInRange(Agent.WorldPosition, 3f);
        if (cellsInRange == null || cellsInRange.Count == 0)
        {
            return WanderGeneric();
        }

        cellsInRange.ShuffleThreadSafe<Cell>();
        foreach (Cell cell in cellsInRange)
        {
            if (cell == null || cell.GetCellLayer(ECellLayer.Structure).EntityCount > 0 || !cell.IsWalkable() || cell == Agent.ParentAsEntity.PrimaryCell)
            {
                continue;
            }

            float testDistance = Vector3.Distance(cell.WorldPosition, targetCell.PrimaryCell.WorldPosition);
            if (testDistance < distance)
            {
                return cell;
            }
        }

        return WanderGeneric();
    }


    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        Cell wanderCell = Agent.Blackboard.Get(targetCellId) as Cell;
        if (wanderCell != null)
        {
            // The target position is written into the passed settings here, not in GetSettings, so
            // the move uses the cell chosen during planning.
            settings.TargetPosition = wanderCell.WorldPosition;
            settings.RequireInRange = true;

            // Wait for Movement to start
            yield return new YTWaitForSeconds(0.1f);

            // Get Nav Agent
            CNavAgent navAgent = Agent.Parent.FindComponent<CNavAgent>();
            if (navAgent == null)
            {
                AbortAction();
                yield break;
            }

            // Wait for movement to end, giving up on overly long paths
            while (Agent.GetState() == CGOAPAgent.EAgentState.Moving)
            {
                yield return new YTWaitForSeconds(0.1f);

                // If the nav agent's total path distance exceeds 15 while moving, the action
                // aborts instead of finishing the walk.
                if (navAgent.TotalDistance > 15f)
                {
                    AbortAction();
                    yield break;
                }
            }
        }

        // UnityEngine.Random.Range for floats includes both ends, so the idle pause lasts 0.5 to 3
        // seconds.
        float rndTime = UnityEngine.Random.Range(0.5f, 3f);
        yield return new YTWaitForSeconds(rndTime);

        ActionComplete();
    }
}
