/*
 * Goal that asks the planner to reach a state where StayAlive is true.
 */
using UnityEngine;


public class GPGoalStayAlive : GDGOAPGoal
{
    public GPGoalStayAlive() : base() { }

    public override void Precalculate()
    {
        base.Precalculate();
        State.Set("StayAlive", true);
    }
}
