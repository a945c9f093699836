/*
 * Trigger that may give a colonist an attribute effect when they perform a given action. The
 * chance depends on the level of the job role tied to that action. OnLoaded reads the chance
 * range, level range, action name and effect ID. TriggerAttempt rolls against the interpolated
 * chance; when the added effect is an ailment, it posts a notice naming the ailment and the
 * action.
 */
using UnityEngine;

public class GDActionAETrigger : GDAttributeEffectTrigger
{
    private float _minChancePercent;
    private int _minJobRoleLevel;
    private float _maxChancePercent;
    private int _maxJobRoleLevel;
    private string _actionID;
    private string _attributeEffectID;

    public GDActionAETrigger() : base()
    {

    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        _minChancePercent = GetPropertyValue<float>("min_chance_percent");
        _minJobRoleLevel = GetPropertyValue<int>("min_job_lvl");
        _maxChancePercent = GetPropertyValue<float>("max_chance_percent");
        _maxJobRoleLevel = GetPropertyValue<int>("max_job_lvl");
        _actionID = GetPropertyValue<string>("action_name");
        _attributeEffectID = GetPropertyValue<string>("effect_id");
    }

    public string ActionID { get { return _actionID; } }

    public override bool TriggerAttempt(GameData target)
    {
        if (!(target is GDColonist)) { return false; }

        GDColonist col = target as GDColonist;

        CJobRolesController jController = col.JobRolesController;

        // make check for job level
        GDJobRole jRole = jController.GetJobRoleWithAction(_actionID);
        // Without a job role for the action, the level counts as 1; otherwise the level is
        // floored, so 2.7 becomes 2.
        float jLvl = jRole == null ? 1f : Mathf.Floor(jController.JobRoleLevel(jRole.Name));
        if (jLvl < _minJobRoleLevel || jLvl > _maxJobRoleLevel)
        {
            return false;
        }

        // The chance falls linearly from max at the lowest level to min at the highest. With
        // levels 1 to 5 and chances of 2 to 10 percent, level 3 gives f = 1 - 2/4 = 0.5 and a
        // chance of 2 + 0.5 * 8 = 6 percent.
        float f = (1f - ((jLvl - (float)_minJobRoleLevel) / ((float)_maxJobRoleLevel - (float)_minJobRoleLevel)));
        float chance = _minChancePercent + (f * (_maxChancePercent - _minChancePercent));
        float rnd = UnityEngine.Random.value * 100f;

        // Returns true only when the roll succeeds and the effect is actually added.
        if (rnd < chance && col.AddAttributeEffect(_attributeEffectID))
        {
            GDAttributeEffect ae = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDAttributeEffect>(_attributeEffectID, false);
            if (ae is GDAilment)
            {
                GDGOAPAction action = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDGOAPAction>(_actionID, false);
                if (col.ColonistEntity != null)
                {
                    col.ColonistEntity.PostAilmentNotice(ae.DisplayName, action.DisplayName);
                }
            }
            return true;
        }

        return false;

    }

}
