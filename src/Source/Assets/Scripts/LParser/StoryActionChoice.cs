/*
 * Holds a risk-based action choice of a story node, read from XML with at most one requirement on
 * a job role or attribute. Risk starts as the requirement value divided by 14 and is lowered by
 * the best qualifying colonist among the story's action targets, 0.05 per level above the
 * requirement. SuccessResult rolls against that risk for one of four outcomes. ResultNodeId maps
 * the outcome to a node id built from the choice id, falling back from critical to plain results
 * when the story lacks the critical node.
 */
using UnityEngine;
using System.Xml;

public class StoryActionChoice
{
    public enum ESuccessResult
    {
        CriticalFailure = 0,
        Failure,
        Success,
        CriticalSuccess,
    }

    /// <summary>
    /// Text reads this node and its Parent to build the translation key, so it must be set before
    /// Text is read.
    /// </summary>
    public CStoryNode StoryNode;

    public StoryActionChoice()
    {
    }

    /// <summary>
    /// Gets the index of this choice, starting with 0
    /// </summary>
    public int Index
    {
        get;
        private set;
    }

    /// <summary>
    /// An action can only require 1 attribute/job role (for now)
    /// </summary>
    public StoryAction.ActionRequirement Requirement
    {
        get;
        private set;
    }

    /// <summary>
    /// The unformatted action text
    /// </summary>
    public string ActionText
    {
        get;
        private set;
    }

    /// <summary>
    /// The unique id of this action choice
    /// </summary>
    public string Id
    {
        get;
        private set;
    }

    /// <summary>
    /// MemberwiseClone is shallow: the clone shares StoryNode and Requirement and keeps any _langId
    /// already built, so its Text will not rebuild the key.
    /// </summary>
    public StoryActionChoice Clone()
    {
        StoryActionChoice clone = (StoryActionChoice)MemberwiseClone();

        return clone;
    }

    private string _langId;
    public string Text
    {
        get
        {
            // The key, such as storyName.nodeId.choiceId, is built on the first read only; when a
            // translation exists it replaces ActionText, otherwise the XML text stays.
            if (string.IsNullOrEmpty(_langId))
            {
                _langId = string.Format("{0}.{1}.{2}", StoryNode.Parent.Name, StoryNode.NodeId, Id);
                if (MF.Core.GM.LanguageMgr.GameStringExists(_langId))
                {
                    ActionText = _langId.Translate();
                }
            }
            // With a requirement the text gains a bold prefix such as [target name:7]; Value is
            // turned into a string first, so 7.5 shows as 7.5.
            if (Requirement == null)
                return ActionText;
            return string.Format("<b>[{0}:{1:0}]</b> {2}", Requirement.TargetString(), Requirement.Value.ToString(), ActionText);
        }
    }

    public string Tooltip(GDStory story)
    {
        // Lists base risk, final risk, and the crew bonus or a no-bonus line when the bonus is
        // zero; the numbers go to the translated formats as 0-to-1 fractions.
        string tooltip = string.Empty;
        float riskPercent = this.FinalRiskPercent(story);
        float bonus = CrewRiskBonus(story);

        tooltip += "uisecstory.action.baserisk.label".Translate(BaseRiskPercent());
        tooltip += "\n" + "uisecstory.action.finalrisk.label".Translate(riskPercent);
        if (bonus <= 0.0f)
        {
            tooltip += "\n" + "uisecstory.action.riskbonusnone.label".Translate();
        }
        else
        {
            tooltip += "\n" + "uisecstory.action.riskbonus.label".Translate(bonus);
        }

        return tooltip;
    }

    public float BaseRiskPercent()
    {
        float riskPercent = 0.0f;
        // No requirement means no risk. Job and Attribute share one formula: 7 gives 7/14 = 0.5,
        // 21 gives 1.5 clamped to 1, and 0 or below gives 0; any other type gives 0.
        if (Requirement == null)
            return riskPercent;
        if (Requirement.TargetType == Enums.EStoryActionReqType.Job)
        {
            riskPercent = Requirement.Value <= 0.0f ? 0.0f : Requirement.Value / 14.0f;
        }
        else if (Requirement.TargetType == Enums.EStoryActionReqType.Attribute)
        {
            riskPercent = Requirement.Value <= 0.0f ? 0.0f : Requirement.Value / 14.0f;
        }

        return Mathf.Clamp01(riskPercent);
    }

    public float FinalRiskPercent(GDStory story)
    {
        // Without action targets the final risk is 0, even when the base risk is higher.
        if (story.ActionTargets == null)
            return 0.0f;

        // Example: base 0.5 and a best crew level of 10 against a requirement of 7 give a bonus of
        // 0.15 and a final risk of 0.35; a bonus larger than the base clamps the risk to 0.
        float riskPercent = BaseRiskPercent();
        float riskMod = Mathf.Max(0.0f, CrewRiskBonus(story));

        return Mathf.Clamp01(riskPercent - riskMod);
    }

    private float CrewRiskBonus(GDStory story)
    {
        if (story.ActionTargets == null || Requirement == null)
            return 0.0f;

        float bonusReduction = 0.0f;
        int targetLevel = 0;

        // Finds the highest qualifying level among the targets; non-colonist targets are skipped,
        // and a colonist counts for a job only if that role is allowed for it.
        foreach (GameData data in story.ActionTargets)
        {
            GDColonist colonist = data as GDColonist;
            if (colonist == null)
                continue;

            if (Requirement.TargetType == Enums.EStoryActionReqType.Job)
            {
                if (colonist.JobRolesController.IsJobRoleAllowed(Requirement.TargetId))
                {
                    // Job levels are truncated to whole numbers before comparison.
                    int level = (int)colonist.JobRolesController.JobRoleLevel(Requirement.TargetId);

                    if (level > targetLevel)
                    {
                        targetLevel = level;
                    }
                }
            }

            if (Requirement.TargetType == Enums.EStoryActionReqType.Attribute)
            {
                GDAttribute attr = colonist.Attributes.Get(Requirement.TargetId);
                // The attribute is compared as a float before truncation, so 9.8 against a best of
                // 9 passes but stores 9 again.
                if (attr != null && attr.Current > targetLevel)
                {
                    targetLevel = (int)attr.Current;
                }
            }
        }

        // With no qualifying colonist the best level stays 0, so the bonus is 0 for any positive
        // requirement.
        bonusReduction = Mathf.Max(0.0f, (targetLevel - Requirement.Value) * 0.05f);

        return bonusReduction;
    }

    public string ResultNodeId(GDStory story)
    {
        string nodeId = string.Empty;
        ESuccessResult result = SuccessResult(story);

        // Only the critical ids are checked against the story; plain success and fail ids are
        // returned without a lookup.
        switch (result)
        {
            case ESuccessResult.CriticalSuccess:
                nodeId = string.Format("{0}.critsuccess", Id);
                if (story.FindNode(nodeId) == null)
                {
                    // if no critsuccess node, try reg success
                    nodeId = string.Format("{0}.success", Id);
                }
                break;
            case ESuccessResult.Success:
                nodeId = string.Format("{0}.success", Id);
                break;
            case ESuccessResult.Failure:
                nodeId = string.Format("{0}.fail", Id);
                break;
            case ESuccessResult.CriticalFailure:
                nodeId = string.Format("{0}.critfail", Id);
                if (story.FindNode(nodeId) == null)
                {
                    // no critfail, try regular fail
                    nodeId = string.Format("{0}.fail", Id);
                }
                break;
        }

        return nodeId;
    }

    public ESuccessResult SuccessResult(GDStory story)
    {
        float riskPercent = FinalRiskPercent(story);
        // Risk 0.35 gives a 65 percent chance to succeed.
        float chancePercent = (1.0f - riskPercent) * 100.0f;

        // A passed roll then rolls chancePercent * 0.05 percent for a critical, 3.25 at 65
        // percent, so crits grow rarer as success odds fall; a failed roll uses the failure
        // percent the same way, 1.75 at 35 percent.
        if (NumUtil.RandomChanceTriggerPercent(chancePercent))
        {
            // 1:20 chance for success to be crit
            if (NumUtil.RandomChanceTriggerPercent(chancePercent * 0.05f))
            {
                return ESuccessResult.CriticalSuccess;
            }

            return ESuccessResult.Success;
        }
        else
        {
            if (NumUtil.RandomChanceTriggerPercent((100.0f - chancePercent) * 0.05f))
            {
                return ESuccessResult.CriticalFailure;
            }

            return ESuccessResult.Failure;
        }
    }

    public static string RiskPercentToNameString(float riskPercent)
    {
        string riskStr = string.Empty;
        // Only exactly 0 reads as none; bands are 0.2 wide, so 0.35 is minor and 0.8 is extreme;
        // values of 1 or more read as impossible, and negatives fall in very minor.
        if (riskPercent == 0.0f)
        {
            riskStr = "uigen.none".Translate();
        }
        else if (riskPercent < 0.2f)
        {
            riskStr = "mappoi.risk.veryminor".Translate();
        }
        else if (riskPercent < 0.4f)
        {
            riskStr = "mappoi.risk.minor".Translate();
        }
        else if (riskPercent < 0.6f)
        {
            riskStr = "mappoi.risk.moderate".Translate();
        }
        else if (riskPercent < 0.8f)
        {
            riskStr = "mappoi.risk.severe".Translate();
        }
        else if (riskPercent < 1.0f)
        {
            riskStr = "mappoi.risk.extreme".Translate();
        }
        else
        {
            riskStr = "mappoi.risk.impossible".Translate();
        }

        return riskStr;
    }

    /// <summary>
    /// These ids use the same formats as ResultNodeId but skip its fallback lookups.
    /// </summary>
    public string CriticalSuccessNodeId
    {
        get
        {
            return string.Format("{0}.critsuccess", this.Id);
        }
    }

    public string SuccessNodeId
    {
        get
        {
            return string.Format("{0}.success", this.Id);
        }
    }

    public string CriticalFailNodeId
    {
        get
        {
            return string.Format("{0}.critfail", this.Id);
        }
    }

    public string FailNodeId
    {
        get
        {
            return string.Format("{0}.fail", this.Id);
        }
    }

    public static StoryActionChoice FromXmlNode(XmlNode node)
    {
        StoryActionChoice choice = new StoryActionChoice();
        // The id attribute is required; it prefixes every result node id.
        choice.Id = node.Attributes.GetNamedItem("id").Value;

        XmlNode action_text = node.SelectSingleNode("descendant::action_text");
        if (action_text != null)
        {
            choice.ActionText = action_text.InnerXml;
        }

        XmlNodeList require_nodes = node.SelectNodes("descendant::require");
        // Only the first require element counts; without one, Requirement stays null and every
        // risk value is 0.
        choice.Requirement = null;
        if (require_nodes.Count > 0)
        {
            // Get the first requirement as the sole requirement
            XmlNode reqNode = require_nodes[0];
            // Parsed like StoryAction requirements: case-sensitive type name, invariant-culture
            // level.
            Enums.EStoryActionReqType requirementType = (Enums.EStoryActionReqType)System.Enum.Parse(typeof(Enums.EStoryActionReqType), reqNode.Attributes.GetNamedItem("type").Value);
            string id = reqNode.Attributes.GetNamedItem("id").Value;
            float value = float.Parse(reqNode.InnerXml, System.Globalization.CultureInfo.InvariantCulture);
            choice.Requirement = new StoryAction.ActionRequirement(requirementType, id, value);
        }

        return choice;
    }
}
