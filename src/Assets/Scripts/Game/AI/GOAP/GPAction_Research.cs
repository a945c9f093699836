/*
 * Lets a colonist operate a research station to produce research points, which counts as DoWork.
 * GeneratePreconditions picks a research component from the agent's remembered "ResGenComps" list
 * and puts it on the blackboard. The precondition check, GetSettings and the coroutine all read it
 * back from there. The coroutine starts research on the component and produces points on each
 * successful work tick while the research manager still accepts them. Both ActionComplete and
 * AbortAction end the component's research.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GPActionResearch : GDGOAPAction
{
    const string BB_RESGEN_ID = "ACTResearch_ResGenComp";
    #region Constructors
    public GPActionResearch() : base()
    {

    }
    #endregion
    #region Base Methods
    public override GOAPState GetEffects(GOAPState goalState)
    { 
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }
    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        // make sure there is a station, we can reserve it and its built and operational
        CGenResearch gr = GetValidResearchComp();
        if (gr != null)
        {
            Agent.Blackboard.Set(BB_RESGEN_ID, gr);
        }
        return base.GeneratePreconditions(goalState);
    }
    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (!MF.Core.GM.ResearchMgr.CanGenerateResearchPoints())
            return false;
        // bb variable is set in the generate preconds
        if (Agent.Blackboard.Get(BB_RESGEN_ID) == null)
            return false;
        return base.CheckProceduralPreconditions(goalState);
    }

    /// <summary>
    /// Returns the first remembered component whose entity exists, can be reserved, is operational
    /// and has an unoccupied work spot. The memory entry is cast to a list and enumerated as it is.
    /// </summary>
    CGenResearch GetValidResearchComp()
    {
        var comps = Agent.Memory.State.Get("ResGenComps") as List<CGenResearch>;
        foreach (var gr in comps)
        {
            if (gr.ParentAsEntity == null)
                continue;
            if (!CanReserve(gr.ParentAsEntity) || !GenUtil.IsEntityOperational(gr.ParentAsEntity))
                continue;
            if (gr.WorkSpot() == null || gr.WorkSpot().Occupied)
                continue;
            return gr;
        }
        return null;
    }
    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        CGenResearch gr = Agent.Blackboard.Get(BB_RESGEN_ID) as CGenResearch;
        if (gr != null)
        {
            _settings.UseYieldPerform = true;
            _settings.TargetEntity = gr.ParentAsEntity;
            _settings.ReservedEntity = gr.ParentAsEntity;
            _settings.AnimationID = "ResearchBench";
            _settings.InteractSpot = gr.WorkSpot();
            _settings.RequireInRange = true;
            _settings.TargetPosition = gr.WorkSpot().PointPosition;
        }
        return base.GetSettings(goalState);
    }
    /// <summary>
    /// Because both this and ActionComplete call EndResearch, the component's research is ended
    /// whether the action aborts or completes.
    /// </summary>
    public override void AbortAction()
    {
        EndResearch();
        base.AbortAction();
    }
    public override void ActionComplete()
    {
        EndResearch();
        base.ActionComplete();
    }
    void EndResearch()
    {
        CGenResearch gr = Agent.Blackboard.Get(BB_RESGEN_ID) as CGenResearch;
        if (gr != null)
        {
            gr.EndResearch();
        }
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        CGenResearch gr = Agent.Blackboard.Get(BB_RESGEN_ID) as CGenResearch;
        if (gr == null)
        {
            AbortAction();
            yield break;
        }
        gr.StartResearch();
        yield return new YTWaitForSeconds(0.2f); // slight wait for anim effects
        // Each tick waits the agent's work delay and stops if the station is no longer
        // operational, then applies the roll. Fail deals the station 0.1 damage and grants 0.25
        // experience. Success deals 0.05 damage, generates research and grants 1.0 experience.
        while (MF.Core.GM.ResearchMgr.CanGenerateResearchPoints())
        {
            yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this));
            if (!GenUtil.IsEntityOperational(settings.TargetEntity))
            {
                break;
            }
            var successResult = Agent.ActionSuccessResult(this);
            switch (successResult)
            {
                case Enums.EActionSuccessResult.Fail:
                    {
                        if (settings.TargetEntity != null)
                            settings.TargetEntity.TakeDamage(0.1f);
                        Agent.UpdateActionExperience(this, 0.25f);
                        continue;
                    }
                case Enums.EActionSuccessResult.CriticalFail:
                    {
                        // A critical failure tries to add brainfog and posts a notice only when
                        // the effect was newly added, then deals the station 2.0 damage.
                        if (Agent.ParentColonist.ColonistData.AddAttributeEffect("ail_brainfog"))
                        {
                            var ailment = MF.Core.GM.DB.FindDataByType<GDAilment>("ail_brainfog");
                            Agent.ParentColonist.PostAilmentNotice(ailment.DisplayName, this.DisplayName);
                        }
                        if (settings.TargetEntity != null)
                            settings.TargetEntity.TakeDamage(2.0f);
                    }
                    // This break exits only the switch, so research continues after a critical
                    // failure.
                    break;
                case Enums.EActionSuccessResult.Success:
                    {
                        if (settings.TargetEntity != null)
                            settings.TargetEntity.TakeDamage(0.05f);
                        gr.GenerateResearch();
                        Agent.UpdateActionExperience(this, 1.0f);
                        continue;
                    }
            }
        }
        // ActionComplete also runs EndResearch on the component.
        ActionComplete();
    }
    #endregion
}
