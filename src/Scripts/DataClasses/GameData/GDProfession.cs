/*
 * Holds profession data read in OnLoaded: '/'-separated action and goal lists, XP gained per
 * action (0.1 when absent) and minimum attribute values. HasAction and ValidGoal match names
 * exactly against the parsed lists, and AllowedBy rejects an entity only when it has an attribute
 * below the required minimum.
 */
using System.Collections.Generic;
using System;

public class GDProfession : GameData
{
    string[] _actions;

    string[] _goals;

    float _baseXPGain;

    Dictionary<string, float> _minSkills;

    public GDProfession()
    {

    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        string actionList = GetPropertyValue<string>("actions");
        if (!string.IsNullOrEmpty(actionList))
        {
            _actions = actionList.Split(new char[] { '/' });
        } else
        {
            _actions = new string[0];
        }

        // Missing goals give an empty array, so ValidGoal returns false instead of looping over
        // null.
        string goalList = GetPropertyValue<string>("goals");
        if (!string.IsNullOrEmpty(goalList))
        {
            _goals = goalList.Split(new char[] { '/' });
        }
        else
        {
            _goals = new string[0];
        }

        if (HasPropertyValue("xp_action_gain"))
        {
            _baseXPGain = GetPropertyValue<float>("xp_action_gain");
        } else
        {
            _baseXPGain = 0.1f;
        }


        //parse out attribute skill reqs
        _minSkills = new Dictionary<string, float>();
        // Same "attr/value|attr/value" format as GDJobRole, parsed with the invariant culture;
        // malformed pairs are skipped and a repeated key makes Dictionary.Add throw.
        string sSkillReqs = GetPropertyValue<string>("min_skills");
        if (!string.IsNullOrEmpty(sSkillReqs))
        {
            string[] attrs = sSkillReqs.Split(new char[] { '|' });
            foreach (string sAttr in attrs)
            {
                string[] attrVals = sAttr.Split(new char[] { '/' });
                if (attrVals.Length == 2)
                {
                    string sAttrKey = attrVals[0];
                    float fAttrVal;
                    if (float.TryParse(attrVals[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fAttrVal)) 
                    {
                        _minSkills.Add(sAttrKey, fAttrVal);
                    }
                }
            }
        }
    }

    public override string TooltipText
    {
        get
        {
            return string.Format("{0}\n{1}",
                DisplayName, Description);
        }
    }

    public string[] Actions
    {
        get { return _actions; }
    }

    public bool HasAction(string actionName)
    {
        foreach (string action in _actions)
        {
            if (action == actionName)
            {
                return true;
            }
        }
        return false;
    }

    public string[] Goals
    {
        get { return _goals; }
    }

    public float BaseXPGain
    {
        get { return _baseXPGain; }
    }


    public bool ValidGoal(string goalName)
    {
        foreach (string goal in _goals)
        {
            if (goal == goalName)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Unlike GDJobRole.CanBeAssignedTo, this applies the minimums regardless of world settings;
    /// attributes the entity lacks do not block.
    /// </summary>
    public bool AllowedBy(GameEntity e)
    {
        foreach(KeyValuePair<string, float> minSkill in _minSkills)
        {
            GDAttribute attr = e.FindAttribute(minSkill.Key);
            if (attr != null && attr.Current < minSkill.Value)
                return false;
        }
        return true;
    }
}
