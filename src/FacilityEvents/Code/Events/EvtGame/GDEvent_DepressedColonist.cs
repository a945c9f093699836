/*
 * Game event that gives one random colonist with stress above 25 percent the "ge_depressed"
 * attribute effect. RunValidation picks the target and stores it in _targetColonist, so it must
 * run before OnEventStarted. OnEventStarted applies the effect and posts a notification that
 * selects the colonist and moves the camera to them when clicked. It then finishes the event at
 * once.
 */
using System.Linq;
using UnityEngine;
using static MF.Core.GM;

public class GDEvent_DepressedColonist : GDGameEvent
{
    private GDColonist _targetColonist;

    float _triggerChance = 0.05f;

    public GDEvent_DepressedColonist() : base()
    {

    }

    public override bool RunValidation()
    {
        _targetColonist = GetTargetColonist();
        if (_targetColonist is null)
        {
            return false;
        }

        return true;
    }

    public override void OnEventStarted()
    {
        base.OnEventStarted();

        // The notification is posted only when the effect is actually added, but the event
        // finishes either way.
        if (_targetColonist.AddAttributeEffect("ge_depressed"))
        {
            UIMgr.PushNotification("notice_event_depressedcolonist", (data, button) =>
            {
                SelectionMgr.SetSelectedClickEntity(_targetColonist.ColonistEntity);
                CameraMgr.FacilityCamController.SetPosition(_targetColonist.ColonistEntity.Transform.Position);
            }, _targetColonist.ColonistName);
        }

        FinishEvent();
    }

    private GDColonist GetTargetColonist()
    {
        // Colonists without stress data are skipped, and the comparison is strict: a
        // CurrentPercent of 0.3 qualifies, but 0.25 does not.
        var validCol = ColonistMgr.Colonists.Where(c => c.Stress != null && c.Stress.CurrentPercent > 0.25);
        if (validCol.ToList().Count > 0)
        {
            var ordered = validCol.ToList();
            ordered.Shuffle();
            return ordered.First();
        }

        return null;
    }
}
