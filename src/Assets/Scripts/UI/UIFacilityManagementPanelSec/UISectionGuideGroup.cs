/*
 * Lists the guide topics of one guide group as icon buttons, and maps each button back to its
 * topic through the topic Name stored in CustomData. Build fills the topic and button
 * dictionaries, both keyed by topic Name, only the first time it runs. A button press, or
 * SetActiveGuideTopic with a known ID, raises CBTopicClicked with the matching topic.
 */
using System;
using System.Collections.Generic;
using MF.Core;
using UnityEngine;

public class UISectionGuideGroup : UISectionContainer
{
    private Dictionary<string, GDGuideTopic> _topics;
    private Dictionary<string, UISectionItemListIconButton> _topicButtons;
    public Action<GDGuideTopic> CBTopicClicked;

    public Dictionary<string, GDGuideTopic> Topics { get { return _topics; } }

    public override void Build()
    {
        base.Build();
        if (_topics == null)
        {
            GDGuideGroup group = _dataObject as GDGuideGroup;
            SetHeader(group.DisplayName);
            _topics = new Dictionary<string, GDGuideTopic>();
            _topicButtons = new Dictionary<string, UISectionItemListIconButton>();
            List<GameData> allTopics = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDGuideTopic));
            foreach (GDGuideTopic topic in allTopics)
            {
                // Keeps only topics whose GroupID equals this group's Name; Dictionary.Add throws
                // if two such topics share a Name.
                if (topic.GroupID == group.Name)
                {
                    _topics.Add(topic.Name, topic);
                    UISectionItemListIconButton topicBtn = _parentWin.AddItem(UISectionItemType.ListIconButton, this) as UISectionItemListIconButton;
                    topicBtn.SetDescriptor(topic.DisplayName);
                    topicBtn.CustomData = topic.Name;
                    // A topic without a valid sprite falls back to the IconInfo sprite from GenUI.
                    topicBtn.SetIcon(topic.HasValidSpriteIcon ? topic.SpriteIcon : GM.UIMgr.GetSprite("GenUI", "IconInfo"));
                    topicBtn.CBClicked += OnTopicButtonPressed;
                    _topicButtons.Add(topic.Name, topicBtn);
                }
            }
        }
    }

    public void SetActiveGuideTopic(string topicID)
    {
        if (_topicButtons.ContainsKey(topicID))
        {
            OnTopicButtonPressed(_topicButtons[topicID]);
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        CBTopicClicked = null;
    }

    private void OnTopicButtonPressed(UISectionItemListIconButton topicBtn)
    {
        // Ignores buttons whose CustomData names no topic in this group.
        if (!_topics.ContainsKey(topicBtn.CustomData))
        {
            return;
        }
        if (CBTopicClicked != null) CBTopicClicked(_topics[topicBtn.CustomData]);
    }

}
