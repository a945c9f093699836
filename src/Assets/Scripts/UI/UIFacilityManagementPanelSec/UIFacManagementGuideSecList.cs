/*
 * Builds the guide's topic list as one section per guide group and remembers the selected topic,
 * passing every selection on through CBTopicClicked. The first group built selects its first topic
 * automatically. SetSelectedTopic sends a topic ID to the group that owns it, and that group's
 * button handler calls back into OnTopicClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIFacManagementGuideSecList : UISectionPanel
{
    public Action<GDGuideTopic> CBTopicClicked;
    private GDGuideTopic _selectedTopic;
    private List<UISectionGuideGroup> _groups;
    
    protected override void BuildSections()
    {
        base.BuildSections();

        _groups = new List<UISectionGuideGroup>();
        ClearSections();

        List<GameData> groups = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDGuideGroup));
        foreach (GameData d in groups)
        {
            UISectionGuideGroup group = AddSection<UISectionGuideGroup>(d.Name, string.Empty, (GDGuideGroup)d, "UI/UISectionListGroup");
            if (_selectedTopic == null)
            {
                // Runs only for the first group, while nothing is selected yet. First() needs the
                // group to hold at least one topic. The call is made directly because the group's
                // callback is not hooked up until the next line.
                OnTopicClicked(group.Topics.Values.First());
            }
            group.CBTopicClicked += OnTopicClicked;
            _groups.Add(group);
        }
    }

    public override void Destroy()
    {
        base.Destroy();

        if (_groups != null)
        {
            _groups.Clear();
            _groups = null;
        }

        CBTopicClicked = null;
    }

    /// <summary>
    /// Needs BuildSections to have run so that _groups exists; an ID that belongs to no group is
    /// ignored.
    /// </summary>
    public void SetSelectedTopic(string topicID)
    {
        foreach (var group in _groups)
        {
            if (group.Topics.ContainsKey(topicID))
            {
                group.SetActiveGuideTopic(topicID);
                return;
            }
        }
    }

    private void OnTopicClicked(GDGuideTopic topic)
    {
        _selectedTopic = topic;
        if (CBTopicClicked != null) CBTopicClicked(topic);
    }
}
