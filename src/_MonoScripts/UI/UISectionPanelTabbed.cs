/*
 * Runs a tabbed window panel in two ways. Data-built tabs come from GDUITab entries:
 * GetOrAddTabGroup clones a content panel and a tab button per tab, keeps the groups ordered by
 * TabOrder and opens the first one added. Prefab-wired tabs in SectionPanels are switched by their
 * toggles, and those toggles are wired only once. Init clears any built tabs. Start builds the
 * TabIds tabs and their sections only when no owner has called Init first. GoToTab moves the
 * content size subscription to the open tab, so that auto size can make the window's height follow
 * that tab's sections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A window whose content is split in tabs. Each tab group is built from GDUITab data: a tab button
/// (UISectionItemTabButton) and a section panel (TabContent) that holds the tab's sections. One tab is shown at a time.
/// Tabs may also be wired in the prefab (SectionPanels): a toggle and a section panel each.
/// </summary>
public class UISectionPanelTabbed : UIWindowPanel
{
    /// <summary>
    /// A tab built from GDUITab data.
    /// </summary>
    public class SectionPanelTabGroup
    {
        public GDUITab TabData;
        public UISectionItemTabButton TabButton;
        public UISectionPanel TabContent;
    }

    /// <summary>
    /// A tab wired in the prefab.
    /// </summary>
    [Serializable]
    public class SectionPanelTab
    {
        public string SectionID;
        public Toggle ToggleBtn;
        public UISectionPanel SectionPanel;
    }

    [Header("Tabs")]
    [Tooltip("Parent of the tab buttons.")]
    public GameObject TabButtonContainer;
    [Tooltip("Tab button prefab (UISectionItemTabButton).")]
    public GameObject TabButtonPrefab;
    [Tooltip("Parent of the tab contents.")]
    public GameObject TabContentContainer;
    [Tooltip("Tab content prefab (a UISectionPanelGeneric with its SectionContent).")]
    public GameObject TabContentPrefab;
    [Tooltip("Tabs wired in the prefab.")]
    public List<SectionPanelTab> SectionPanels = new List<SectionPanelTab>();
    [Tooltip("GDUITab ids of the tabs the panel builds when it starts, each holding the sections of that tab (UITabID).")]
    public List<string> TabIds = new List<string>();

    /// <summary>
    /// Null until Init or the first GetOrAddTabGroup. Start reads null as "no one has built the
    /// tabs yet".
    /// </summary>
    private List<SectionPanelTabGroup> _tabGroups;
    /// <summary>
    /// The only tab whose content is subscribed to CBVerticalSizeChanged; GoToTab moves that
    /// subscription.
    /// </summary>
    private SectionPanelTabGroup _selectedTab;
    /// <summary>
    /// Keeps repeated Init calls from adding the toggle listeners a second time.
    /// </summary>
    private bool _sectionPanelTogglesWired = false;

    private bool _autoSize = false;
    private float _autoSizeMinHeight;
    private float _autoSizeMaxHeight;

    public override void Init()
    {
        base.Init();

        // Destroys any tabs built before, so a second Init starts from an empty set.
        ClearTabGroups();
        _tabGroups = new List<SectionPanelTabGroup>();
        _selectedTab = null;

        WireSectionPanelToggles();
    }

    private void Start()
    {
        // a panel that names its tabs in the prefab builds them itself
        if (TabIds == null || TabIds.Count == 0 || _tabGroups != null)
        {
            return;
        }

        Init();
        foreach (string tabId in TabIds)
        {
            // An id without tab data returns null, after GetOrAddTabGroup has logged an error, and
            // that tab is skipped.
            SectionPanelTabGroup group = GetOrAddTabGroup(tabId);
            if (group == null)
            {
                continue;
            }

            foreach (Type sectionType in MF.Core.GM.UIMgr.GetSectionClassTypesForTab(tabId))
            {
                // Adds each section type that UIMgr gives for this tab id, using the type's name.
                group.TabContent.AddSection(sectionType.Name, string.Empty, string.Empty, null);
            }
        }
    }

    public SectionPanelTabGroup SelectedTab
    {
        get { return _selectedTab; }
    }

    /// <summary>
    /// Returns the tab group of the GDUITab with this id, creating it if needed (null if the tab data doesn't exist).
    /// </summary>
    public SectionPanelTabGroup GetOrAddTabGroup(string tabId)
    {
        if (_tabGroups != null)
        {
            foreach (SectionPanelTabGroup group in _tabGroups)
            {
                // Looks for an existing group by name first, so the database lookup happens only
                // for a new tab.
                if (group.TabData.Name == tabId)
                {
                    return group;
                }
            }
        }

        GDUITab tabData = MF.Core.GM.DB.FindDataByType<GDUITab>(tabId, false);
        if (tabData == null)
        {
            Debug.LogError(this + " :: Error Adding Tab Group. No Tab Data Found With Id: " + tabId);
            return null;
        }

        return GetOrAddTabGroup(tabData);
    }

    /// <summary>
    /// Returns the tab group of this GDUITab, creating its tab button and tab content if needed.
    /// </summary>
    public SectionPanelTabGroup GetOrAddTabGroup(GDUITab tabData)
    {
        if (tabData == null)
        {
            return null;
        }

        if (_tabGroups == null)
        {
            _tabGroups = new List<SectionPanelTabGroup>();
        }

        foreach (SectionPanelTabGroup existing in _tabGroups)
        {
            // Matches by reference or by name, so another instance of the same tab data still
            // finds its group.
            if (existing.TabData == tabData || existing.TabData.Name == tabData.Name)
            {
                return existing;
            }
        }

        SectionPanelTabGroup group = new SectionPanelTabGroup();
        group.TabData = tabData;

        GameObject contentGO = Instantiate(TabContentPrefab, TabContentContainer.transform, false);
        contentGO.name = "TabContent_" + tabData.Name;
        group.TabContent = contentGO.GetComponent<UISectionPanel>();
        group.TabContent.Init();
        // The new content starts hidden; GoToTab activates it when the tab is chosen.
        contentGO.SetActive(false);

        GameObject buttonGO = Instantiate(TabButtonPrefab, TabButtonContainer.transform, false);
        buttonGO.name = "TabButton_" + tabData.Name;
        group.TabButton = buttonGO.GetComponent<UISectionItemTabButton>();
        group.TabButton.SetData(tabData);
        group.TabButton.SetSelected(false);
        group.TabButton.OnButtonClick += OnTabButtonClicked;

        _tabGroups.Add(group);
        // Sorts right after each add, so the list and the button order stay in TabOrder at all
        // times.
        SortTabGroups();

        // the first tab is open until another one is chosen
        if (_selectedTab == null)
        {
            // Only the first tab added to an empty selection opens by itself; tabs added later
            // stay closed.
            GoToTab(group);
        }

        return group;
    }

    public void GoToTab(int index)
    {
        // Out-of-range indexes do nothing. Indexes refer to the sorted order, not to the order the
        // tabs were added.
        if (_tabGroups == null || index < 0 || index >= _tabGroups.Count)
        {
            return;
        }

        GoToTab(_tabGroups[index]);
    }

    public void GoToTab(GDUITab tabData)
    {
        if (_tabGroups == null || tabData == null)
        {
            return;
        }

        foreach (SectionPanelTabGroup group in _tabGroups)
        {
            if (group.TabData == tabData || group.TabData.Name == tabData.Name)
            {
                GoToTab(group);
                return;
            }
        }
    }

    public void GoToTab(SectionPanelTabGroup tab)
    {
        // Groups that do not belong to this panel are ignored.
        if (_tabGroups == null || tab == null || !_tabGroups.Contains(tab))
        {
            return;
        }

        if (_selectedTab != null && _selectedTab.TabContent != null)
        {
            // Unsubscribes from the previous tab first, so a hidden tab's size changes no longer
            // resize the window.
            _selectedTab.TabContent.CBVerticalSizeChanged -= OnTabContentSizeChanged;
        }

        _selectedTab = tab;

        foreach (SectionPanelTabGroup group in _tabGroups)
        {
            bool selected = group == tab;
            group.TabButton.SetSelected(selected);
            if (selected)
            {
                group.TabContent.gameObject.SetActive(true);
                group.TabContent.Show();
            }
            else if (group.TabContent.gameObject.activeSelf)
            {
                group.TabContent.Hide();
                group.TabContent.gameObject.SetActive(false);
            }
        }

        _selectedTab.TabContent.CBVerticalSizeChanged += OnTabContentSizeChanged;
        // Resizes the window to the newly opened tab when auto size is on.
        UpdateAutoSize();
    }

    /// <summary>
    /// When on, the window's height follows the height of the open tab's sections, kept between min and max.
    /// </summary>
    public void SetAutoSize(bool autoSize, float minHeight, float maxHeight)
    {
        _autoSize = autoSize;
        _autoSizeMinHeight = minHeight;
        _autoSizeMaxHeight = maxHeight;
        UpdateAutoSize();
    }

    public override void Destroy()
    {
        ClearTabGroups();
        base.Destroy();
    }

    private void OnTabButtonClicked(UISectionItemButton button)
    {
        if (_tabGroups == null)
        {
            return;
        }

        foreach (SectionPanelTabGroup group in _tabGroups)
        {
            // Compares the clicked button by reference with each group's button.
            if (group.TabButton == button)
            {
                GoToTab(group);
                return;
            }
        }
    }

    private void OnTabContentSizeChanged(UISectionPanel panel, float size)
    {
        UpdateAutoSize();
    }

    private void UpdateAutoSize()
    {
        // Does nothing until auto size is on and a tab is open.
        if (!_autoSize || _selectedTab == null)
        {
            return;
        }

        RectTransform rectTransform = GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            return;
        }

        Vector2 size = rectTransform.sizeDelta;
        // Only the height changes, and it is clamped: with a minimum of 200 and a maximum of 600,
        // content of 800 gives 600 and content of 150 gives 200.
        size.y = Mathf.Clamp(_selectedTab.TabContent.VerticalSize, _autoSizeMinHeight, _autoSizeMaxHeight);
        rectTransform.sizeDelta = size;
    }

    private void SortTabGroups()
    {
        // stable sort on the tab order of the data
        List<SectionPanelTabGroup> sorted = new List<SectionPanelTabGroup>(_tabGroups);
        _tabGroups.Clear();
        foreach (SectionPanelTabGroup group in sorted)
        {
            int index = _tabGroups.Count;
            // The insertion stops at an equal TabOrder, which keeps equal tabs in the order they
            // were added: orders 2, 1, 1 added in turn end as 1, 1, 2.
            while (index > 0 && _tabGroups[index - 1].TabData.TabOrder > group.TabData.TabOrder)
            {
                index--;
            }
            _tabGroups.Insert(index, group);
        }

        for (int i = 0; i < _tabGroups.Count; i++)
        {
            // Moves each button to its list index under the button container.
            _tabGroups[i].TabButton.transform.SetSiblingIndex(i);
        }
    }

    private void ClearTabGroups()
    {
        if (_tabGroups == null)
        {
            return;
        }

        foreach (SectionPanelTabGroup group in _tabGroups)
        {
            if (group.TabContent != null)
            {
                // Removes the size handler before the content is destroyed, so a destroyed tab
                // cannot resize the window.
                group.TabContent.CBVerticalSizeChanged -= OnTabContentSizeChanged;
                group.TabContent.Destroy();
            }

            if (group.TabButton != null)
            {
                group.TabButton.Destroy();
            }
        }

        _tabGroups.Clear();
        // With no selection left, the next tab that is added opens by itself.
        _selectedTab = null;
    }

    private void WireSectionPanelToggles()
    {
        if (_sectionPanelTogglesWired || SectionPanels == null)
        {
            return;
        }
        _sectionPanelTogglesWired = true;

        foreach (SectionPanelTab tab in SectionPanels)
        {
            if (tab == null || tab.ToggleBtn == null)
            {
                continue;
            }

            // A per-tab copy for the closure, so each listener opens its own tab.
            SectionPanelTab toggledTab = tab;
            tab.ToggleBtn.onValueChanged.AddListener((isOn) =>
            {
                // Turning a toggle off does nothing; only the toggle that turns on chooses the
                // panel.
                if (isOn)
                {
                    ShowSectionPanel(toggledTab);
                }
            });
        }

        // open the tab whose toggle is on, or the first one
        SectionPanelTab openTab = null;
        foreach (SectionPanelTab tab in SectionPanels)
        {
            if (tab != null && tab.ToggleBtn != null && tab.ToggleBtn.isOn)
            {
                openTab = tab;
                break;
            }
        }

        if (openTab == null && SectionPanels.Count > 0)
        {
            // With no toggle on, the first entry is opened.
            openTab = SectionPanels[0];
        }

        if (openTab != null)
        {
            ShowSectionPanel(openTab);
        }
    }

    private void ShowSectionPanel(SectionPanelTab openTab)
    {
        foreach (SectionPanelTab tab in SectionPanels)
        {
            // Entries without a section panel are skipped.
            if (tab == null || tab.SectionPanel == null)
            {
                continue;
            }

            if (tab == openTab)
            {
                tab.SectionPanel.gameObject.SetActive(true);
                tab.SectionPanel.Show();
            }
            else
            {
                // Every panel except the chosen one is hidden and then deactivated.
                tab.SectionPanel.Hide();
                tab.SectionPanel.gameObject.SetActive(false);
            }
        }
    }
}
