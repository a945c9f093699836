/*
 * Shows guide topics from a topic list. The first Show hooks the list's topic-click callback, then
 * initializes and fills the list. Each clicked topic's name and description are copied into the
 * title and content texts.
 */
using UnityEngine;
using UnityEngine.UI;

class UIFacManagerSectionGuide : UIWindowPanel
{
    [SerializeField]
    public UIFacManagementGuideSecList GroupList;

    [SerializeField]
    public Text TopicTitle;

    [SerializeField]
    public Text TopicContent;

    [SerializeField]
    public GameObject ContentArea;

    private bool _initialized;

    //=================================================================================================================

    public override void Show()
    {
        base.Show();

        // Guarded so the click handler is added and the list is built only once per panel, however
        // often Show runs.
        if(!_initialized)
        {
            GroupList.CBTopicClicked += OnTopicClicked;
            GroupList.Init();
            GroupList.Refresh();
            _initialized = true;
        }
    }
    //=================================================================================================================
    public void SetSelectedTopic(string topicID)
    {
        GroupList.SetSelectedTopic(topicID);
    }
    //=================================================================================================================

    private void OnTopicClicked(GDGuideTopic topic)
    {
        TopicTitle.text = topic.DisplayName;
        TopicContent.text = topic.Description;
        // Moves the content area back to its anchored origin, so a newly shown topic doesn't keep
        // the previous topic's scroll offset.
        ContentArea.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }
}
