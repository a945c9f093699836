/*
 * Holds one choosable action of a story node, read from XML: the success and fail node ids, the
 * action text and a list of requirements on job role levels or attributes. ValidActionTarget
 * checks that a target meets every requirement. GetChanceValues builds an ActionSuccessChances
 * that scores the target against those requirements. Scoring starts from a base chance set by the
 * highest requirement on a 14-level scale and adds 0.05 for each level the target has above a
 * requirement.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class StoryAction
{
    /// <summary>
    /// Breakdown of one target's chance for one action, filled entirely by the constructor; values
    /// are fractions, so 0.5 means half.
    /// </summary>
    public struct ActionSuccessChances
    {
        public Dictionary<GDJobRole, float> JobRolePercents;
        public Dictionary<GDAttribute, float> AttributePercents;
        public float StressBonusPercent;
        public float HealthBonusPercent;
        public float TotalChancePercent;
        public float BaseSuccessChance;

        private float maxLevel;

        public ActionSuccessChances(GameData target, StoryAction action)
        {
            // Default values
            JobRolePercents = new Dictionary<GDJobRole, float>();
            AttributePercents = new Dictionary<GDAttribute, float>();
            StressBonusPercent = 1.0f;
            HealthBonusPercent = 1.0f;
            TotalChancePercent = 0.0f;
            BaseSuccessChance = 0.0f;
            maxLevel = 14.0f;

            // Calculate success chance
            float highestRequirement = 1.0f;
            // Requirements of 1 or less leave highestRequirement at 1, so with none the base is 1
            // - 1/14, about 0.93; with values 7 and 4 it is 1 - 7/14 = 0.5.
            foreach (StoryAction.ActionRequirement reqItem in action.Requirements)
            {
                if (reqItem.Value > highestRequirement)
                {
                    highestRequirement = reqItem.Value;
                }
            }
            BaseSuccessChance = 1.0f - (highestRequirement / maxLevel);

            // A null target keeps the base chance but leaves TotalChancePercent at 0 and both
            // dictionaries empty.
            if (target == null)
                return;

            CAttributes TargetAttributes = target.FindComponent<CAttributes>();
            CJobRolesController TargetJobRoles = target.FindComponent<CJobRolesController>();

            // If we're self-targeting a dead colonist, 0%
            GDColonist targetColonist = target as GDColonist;
            if (targetColonist != null)
            {
                if (targetColonist.IsDead)
                {
                    TotalChancePercent = 0.0f;
                    return;
                }
            }

            // Calculate job role / attribute %
            foreach (StoryAction.ActionRequirement req in action.Requirements)
            {
                float chancePercent = 0.0f;
                // Each requirement adds (level - required) * 0.05, floored at 0: a requirement of
                // 7 against level 10 gives 0.15, against level 5 gives 0. Dictionary.Add throws if
                // two requirements name the same job role or attribute. Other requirement types
                // add nothing.
                switch (req.TargetType)
                {
                    case (Enums.EStoryActionReqType.Job):
                        GDJobRole jobRole = MF.Core.GM.DB.FindDataByType<GDJobRole>(req.TargetId, false);
                        // A Job requirement needs the target to carry a CJobRolesController, which
                        // is used here without a null check.
                        float targetLevel = TargetJobRoles.JobRoleLevel(req.TargetId);
                        chancePercent = (targetLevel - req.Value) * 0.05f;
                        JobRolePercents.Add(jobRole, Mathf.Max(0.0f, chancePercent));
                        break;
                    case (Enums.EStoryActionReqType.Attribute):
                        // An Attribute requirement needs a CAttributes component holding TargetId;
                        // both are used here without null checks.
                        GDAttribute attr = TargetAttributes.Get(req.TargetId);
                        chancePercent = (attr.Current - req.Value) * 0.05f;
                        AttributePercents.Add(attr, Mathf.Max(0.0f, chancePercent));
                        break;
                }
            }

            // Calculate total chance w/ all bonuses
            // start off with our base chance
            TotalChancePercent = BaseSuccessChance;

            // modify by job role bonuses
            foreach (KeyValuePair<GDJobRole, float> percent in JobRolePercents)
            {
                // The sum is not clamped: base 0.5 plus bonuses 0.15 and 0.45 gives 1.1.
                TotalChancePercent += percent.Value;
            }

            // modify by attribute bonuses
            foreach (KeyValuePair<GDAttribute, float> item in AttributePercents)
            {
                TotalChancePercent += item.Value;
            }
        }
    }

    /// <summary>
    /// One condition of an action: TargetType says whether TargetId names a job role or an
    /// attribute, and Value is the level compared against the target's job level or attribute
    /// Current.
    /// </summary>
    public class ActionRequirement
    {
        public Enums.EStoryActionReqType TargetType;
        public string TargetId;
        public float Value;

        public ActionRequirement(Enums.EStoryActionReqType Type, string Id, float value)
        {
            TargetType = Type;
            TargetId = Id;
            Value = value;
        }

        /// <summary>
        /// Types other than Job and Attribute are never valid.
        /// </summary>
        public bool ValidTarget(GameData target)
        {
            bool valid = false;
            switch (TargetType)
            {
                case Enums.EStoryActionReqType.Job:
                    valid = ValidJobType(target);
                    break;
                case Enums.EStoryActionReqType.Attribute:
                    valid = ValidAttributeType(target);
                    break;
            }
            return valid;
        }

        /// <summary>
        /// Passes only if the target has a job roles controller, the id resolves to a GDJobRole,
        /// and that role is in the target's allowed list; the target's level is not checked here.
        /// </summary>
        private bool ValidJobType(GameData target)
        {
            CJobRolesController jobRoles = target.FindComponent<CJobRolesController>();
            if (jobRoles == null)
                return false;

            GDJobRole role = MF.Core.GM.DB.FindDataByType<GDJobRole>(TargetId, false);
            if (role == null)
                return false;

            bool valid = jobRoles.AllowedJobRoles.Contains(role);
            return valid;
        }

        /// <summary>
        /// Passes if the target's attributes contain the id; the current value is not compared.
        /// </summary>
        private bool ValidAttributeType(GameData target)
        {
            CAttributes attributes = target.FindComponent<CAttributes>();
            if (attributes == null)
                return false;

            bool valid = attributes.Contains(TargetId);
            return valid;
        }


        /// <summary>
        /// Gives the display name of the job role or attribute for UI text, or an empty string when
        /// the id does not resolve.
        /// </summary>
        public string TargetString()
        {
            if (TargetType == Enums.EStoryActionReqType.Job)
            {
                GDJobRole jobRole = MF.Core.GM.DB.FindDataByType<GDJobRole>(TargetId, false);
                if (jobRole != null)
                {
                    return jobRole.DisplayName;
                }
            }
            else if (TargetType == Enums.EStoryActionReqType.Attribute)
            {
                GDAttribute attr = MF.Core.GM.DB.FindDataByType<GDAttribute>(TargetId, false);
                if (attr != null)
                {
                    return attr.DisplayName;
                }
            }

            return string.Empty;
        }
    }



    public StoryAction()
    {
    }

    /// <summary>
    /// Copy constructor
    /// </summary>
    public StoryAction(StoryAction action)
    {
        SuccessNodeId = action.SuccessNodeId;
        FailNodeId = action.FailNodeId;
        // Requirements is an array reference, so the copy and the source share the same
        // requirement objects.
        Requirements = action.Requirements;
        ActionText = action.ActionText;
    }

    /// <summary>
    /// Gets the id of the success node. If blank, use the same node.
    /// </summary>
    public string SuccessNodeId
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the id of the failure node. If blank, use same node.
    /// </summary>
    public string FailNodeId
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the ActionTest, which briefly describes what the action will do
    /// </summary>
    public string ActionText
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the array of requirements needed to expect to use this action.
    /// Can be skill, job level, attribute values, etc
    /// </summary>
    public ActionRequirement[] Requirements
    {
        get;
        private set;
    }

    /// <summary>
    /// Checks that the target dude is allowed to do this action
    /// </summary>
    public bool ValidActionTarget(GameData target)
    {
        // Every requirement must pass; an empty requirement list accepts any target.
        foreach (var requirement in Requirements)
        {
            if (!requirement.ValidTarget(target))
                return false;
        }

        return true;
    }

    public ActionSuccessChances GetChanceValues(GameData target)
    {
        return new ActionSuccessChances(target, this);
    }

    public static StoryAction FromXmlNode(CStoryNode storyNode, XmlNode node)
    {
        StoryAction action = new StoryAction();
        // The success and fail attributes are required: GetNamedItem returns null for a missing
        // one, and reading Value then throws.
        action.SuccessNodeId = node.Attributes.GetNamedItem("success").Value;
        action.FailNodeId = node.Attributes.GetNamedItem("fail").Value;

        // descendant:: matches at any depth and the first match is used; InnerXml keeps any markup
        // inside the text.
        XmlNode text = node.SelectSingleNode("descendant::action_text");
        if (text != null)
        {
            action.ActionText = text.InnerXml;
        }


        XmlNodeList children = node.SelectNodes("descendant::require");
        action.Requirements = new ActionRequirement[children.Count];
        int i = 0;
        foreach (XmlNode reqNode in children)
        {
            // Each require element becomes one requirement in document order. Enum.Parse is
            // case-sensitive and throws on an unknown type name; the level is parsed with
            // invariant culture, so 7.5 reads the same on every locale.
            Enums.EStoryActionReqType requirementType = (Enums.EStoryActionReqType)System.Enum.Parse(typeof(Enums.EStoryActionReqType), reqNode.Attributes.GetNamedItem("type").Value);
            string id = reqNode.Attributes.GetNamedItem("id").Value;
            float value = float.Parse(reqNode.InnerXml, System.Globalization.CultureInfo.InvariantCulture);
            action.Requirements[i] = new ActionRequirement(requirementType, id, value);
            i++;
        }

        return action;
    }
}
