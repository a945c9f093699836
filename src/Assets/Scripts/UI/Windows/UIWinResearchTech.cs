/*
 * Runs the research window: a list of research entries in one of two modes and an info area for
 * the selected entry. Show builds the Available list and shows the info area only when research is
 * active. It also subscribes to research-progress events and selects the entry for the active
 * research. Selecting an entry rebuilds the info area: title, progress, time left, colour-coded
 * prerequisites, research button state and the items this research unlocks. The research button
 * makes the selection the active research and rebuilds both the list and the info area. Progress
 * events update the bar while their research is selected, and Hide unsubscribes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIWinResearchTech : UIWindowPanel {
    /// <summary>
    /// Chooses which research BuildResearchList shows: unfinished entries or completed ones.
    /// </summary>
    private enum ResearchListMode {
        Available = 0,
        Complete,
    }

    [Header("Research List")]
    public GameObject ListContentArea;
    public GameObject ListItemPrefab;

    [Header("Info Area")]
    public CanvasGroup InfoSectionGroup;
    public UISectionItemProgress researchProgress;
    public Text researchTitle;
    public Text researchTime;
    public Text researchDescription;
    public Text prequisiteText;
    public GameObject UnlockItemsArea;
    public GameObject UnlockItemPrefab;

    public Button researchBtn;

    public Text IsactiveResearchText;
    public Text NoResearchText;

    /// <summary>
    /// The entries from the latest list build. ClearResearchList detaches their click handlers and
    /// empties this list.
    /// </summary>
    private List<UIListItemResearch> _listItems;
    /// <summary>
    /// The list entry whose research the info area shows. OnResearchListItemClicked compares it by
    /// reference.
    /// </summary>
    private UIListItemResearch _selectedResearch;
    private ResearchListMode _listMode;

    public UIWinResearchTech() {
    }

    void Start() {
        Show();
    }

    public override void Show() {

        base.Show();

        _listMode = ResearchListMode.Available;
        // The list must exist before BuildResearchList, because ClearResearchList iterates it
        // first.
        _listItems = new List<UIListItemResearch>();
        BuildResearchList();

        NoResearchText.text = ExtString.Translate("reswin.noresearchtext");        
        
        // With no active research the info area is invisible and ignores clicks until something is
        // selected.
        if(Singleton<GameManager>.Instance.ResearchMgr.ActiveResearch == null) {
            NoResearchText.gameObject.SetActive(true);
            InfoSectionGroup.alpha = 0;
            InfoSectionGroup.blocksRaycasts = false;
        }
        else {
            NoResearchText.gameObject.SetActive(false);
            InfoSectionGroup.alpha = 1;
            InfoSectionGroup.blocksRaycasts = true;
        }
        researchProgress.HideTitle();
        // Subscribed on each Show and unsubscribed in Hide.
        GameManager.Instance.ResearchMgr.OnResearchPerformed += OnResearchPerformed;

        SetSelectedFromActive();
    }

    public override void Hide() {
        base.Hide();
        Singleton<GameManager>.Instance.ResearchMgr.OnResearchPerformed -= OnResearchPerformed;
    }

    /// <summary>
    /// Updates only when the event's research is the one shown. The time left is the research
    /// points times the unfinished fraction of the bar. Example: 200 points at 0.25 gives 150 real
    /// seconds, which are converted to game time.
    /// </summary>
    private void OnResearchPerformed(GDResearch r) {
        if(_selectedResearch.Research == r) {
            float researchPct = Singleton<GameManager>.Instance.ResearchMgr.ResearchProgressPercent(r);
            researchProgress.SetProgress(researchPct);
            researchProgress.SetInnerText(string.Format("{0}/{1}",
                                                      Singleton<GameManager>.Instance.ResearchMgr.ResearchProgress(r),
                                                      r.ResearchPoints));
            if (researchPct < 1) {
                researchTime.text = "Time Remaining: " +
            Singleton<GameManager>.Instance.TimeMgr.RealSecondsToGameSecondsString(r.ResearchPoints * (1 - researchProgress.Progress.value));
            }
            else {
                // The hidden time label is shown again only by UpdateResearchInfoSection.
                researchTime.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Selects the first entry whose research is the active one. Does nothing when there is no
    /// active research or no entry matches.
    /// </summary>
    private void SetSelectedFromActive() {
        GDResearch activeResearch = Singleton<GameManager>.Instance.ResearchMgr.ActiveResearch;
        if(activeResearch == null) {
            return;
        }

        foreach(UIListItemResearch item in _listItems) {
            if(item.Research == activeResearch) {
                _selectedResearch = item;
                UpdateResearchInfoSection();
                break;
            }
        }
    }    

    /// <summary>
    /// In Available mode, unfinished research is split into two groups. The first has no
    /// NeedsResearchComplete flag and its discoveries are found; all others go in the second. The
    /// first group is added before the second, so blocked entries sort last. In Complete mode,
    /// finished entries are added directly in database order and both groups stay empty.
    /// </summary>
    private void BuildResearchList() {
        ClearResearchList();

        ResearchManager rm = Singleton<GameManager>.Instance.ResearchMgr;

        List<GameData> data = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDResearch));

        List<GDResearch> goodResearch = new List<GDResearch>();        // Available to research, requirements met
        List<GDResearch> badResearch = new List<GDResearch>();         // Requirements not met

        foreach(GameData dataItem in data) {
            GDResearch r = dataItem as GDResearch;

            if(_listMode == ResearchListMode.Available) {
                if(!rm.IsResearchComplete(r)) {
                    if(r.NeedsResearchComplete || !r.FoundRequiredDiscoveries(true)) {
                        badResearch.Add(r);
                    }
                    else {
                        goodResearch.Add(r);
                    }
                }
            }
            else if(_listMode == ResearchListMode.Complete && rm.IsResearchComplete(r)) {
                AddResearchListItem(r);
            }
        }

        foreach(GDResearch r in goodResearch) {
            AddResearchListItem(r);
        }

        foreach(GDResearch r in badResearch) {
            AddResearchListItem(r);
        }
    }

    private void AddResearchListItem(GDResearch r) {
        GameObject researchItem = GameObject.Instantiate(ListItemPrefab, ListContentArea.transform, false);
        UIListItemResearch initItem = researchItem.GetComponent<UIListItemResearch>();
        // Research must be set before the flags below, since those flags are derived from it.
        initItem.Research = r;

        if(Singleton<GameManager>.Instance.ResearchMgr.ActiveResearch == r) {
            initItem.SetActive(true);
        }
        else {
            initItem.SetActive(false);
        }

        // An entry is marked not researchable only when it needs other research that is
        // incomplete. An entry blocked only by undiscovered items stays researchable here.
        if(r.NeedsResearchComplete && !r.RequiredResearchComplete()) {
            initItem.Researchable = false;
        }
        else {
            initItem.Researchable = true;
        }

        initItem.OnClicked += OnResearchListItemClicked;

        _listItems.Add(initItem);
    }

    private void OnResearchListItemClicked(UIListItemResearch itemRes) {
        // Clicking the entry that is already selected does not rebuild the info area.
        if(itemRes == _selectedResearch) {
            return;
        }
        _selectedResearch = itemRes;
        UpdateResearchInfoSection();
    }

    /// <summary>
    /// Rebuilds the whole info area from the selected entry's research and the current manager
    /// state. Called on selection, from SetSelectedFromActive and after starting research.
    /// </summary>
    private void UpdateResearchInfoSection() {
        if(_selectedResearch == null) {
            InfoSectionGroup.alpha = 0;
            NoResearchText.gameObject.SetActive(true);
        }
        else {
            InfoSectionGroup.alpha = 1;
            InfoSectionGroup.blocksRaycasts = true;
            NoResearchText.gameObject.SetActive(false);
        }

        GameManager gm = Singleton<GameManager>.Instance;
        ResearchManager rm = gm.ResearchMgr;
        GDResearch r = _selectedResearch.Research;

        researchTitle.text = r.DisplayName;
        researchDescription.text = r.Description;
        researchDescription.fontStyle = FontStyle.Italic;

        float researchPct = rm.ResearchProgressPercent(r);
        researchProgress.SetProgress(researchPct);
        // Example inner text: "50/200" for 50 of 200 points.
        researchProgress.SetInnerText(string.Format("{0}/{1}",
                                                  rm.ResearchProgress(r),
                                                  r.ResearchPoints));

        if(researchPct < 1) {
            // The label is re-activated here because OnResearchPerformed hides it once research
            // reaches 100%.
            researchTime.gameObject.SetActive(true);
            researchTime.text = "Time Remaining: " +
                Singleton<GameManager>.Instance.TimeMgr.RealSecondsToGameSecondsString(r.ResearchPoints * (1 - researchProgress.Progress.value));
        }
        else {
            researchTime.gameObject.SetActive(false);
        }

        string prequisites = string.Empty;
        int prereqCount = 0;
        // With no prerequisites the label reads none and the button stays interactable. Otherwise
        // each prerequisite is green if met and red if not, and any red one disables the button.
        if(r.RequiredResearch.Count == 0 && r.RequiredDiscoveries.Length == 0) {
            prequisites = ExtString.Translate("uigen.none");
            prequisiteText.text = ExtString.Translate("reswin.label.prerequisites", prequisites);
            researchBtn.interactable = true;
        }
        else {
            bool prereqMet = true;
            foreach(GDResearch rsrch in r.RequiredResearch) {
                string rName = rsrch.DisplayName;
                string h = string.Empty;
                if(rm.IsResearchComplete(rsrch)) {
                    h = string.Format(" <color=green>{0}</color>", rName);
                }
                else {
                    h = string.Format(" <color=red>{0}</color>", rName);
                    prereqMet = false;
                }
                if(prereqCount > 0) {
                    // Every entry starts with a space, and every entry except the first is
                    // preceded by a separator. Example: A complete, B not, gives "
                    // <color=green>A</color> , <color=red>B</color>". Discovery entries use ","
                    // without the space.
                    prequisites += " ,";
                }
                prequisites += h;
                prereqCount++;
            }
            DiscoveryManager dm = gm.DiscoveryMgr;
            foreach(string id in r.RequiredDiscoveries) {
                GDDiscoveryItem discovery = gm.GameDataDB.FindDataByType<GDDiscoveryItem>(id, false);
                string discoveryStr = string.Empty;
                // A discovery id missing from the database is skipped: it is not listed, not
                // counted and does not block the button.
                if (discovery != null) {
                    if (dm.IsFound(discovery)) {
                        discoveryStr = string.Format(" <color=green>{0}</color>", discovery.DisplayName);
                    } else {
                        discoveryStr = string.Format(" <color=red>{0}</color>", discovery.DisplayName);
                        prereqMet = false;
                    }
                    if (prereqCount > 0) {
                        prequisites += ",";
                    }

                    prequisites += discoveryStr;
                    prereqCount++;
                }
            }

            prequisiteText.text = ExtString.Translate("reswin.label.prerequisites", prequisites);
            researchBtn.interactable = prereqMet;
        }

        // Set state of research button and text
        IsactiveResearchText.gameObject.SetActive(false);
        // The button's interactable state above is kept, but the button is hidden when the
        // research is complete or already active. Only active research shows the active label.
        if(Singleton<GameManager>.Instance.ResearchMgr.IsResearchComplete(r) ||
            Singleton<GameManager>.Instance.ResearchMgr.ActiveResearch == r) {
            researchBtn.gameObject.SetActive(false);
        }
        else {
            researchBtn.gameObject.SetActive(true);
        }

        if(Singleton<GameManager>.Instance.ResearchMgr.ActiveResearch == r) {
            IsactiveResearchText.gameObject.SetActive(true);
        }

        // List items unlocked by this research
        GenUtil.DestroyChildren(UnlockItemsArea.transform);
        List<GameData> dataItems = gm.GameDataDB.GetAllOfType(typeof(GameData));
        foreach(GameData item in dataItems) {
            if(item.RequiredResearch == null) {
                continue;
            }
            if(item.RequiredResearch.Contains(r)) {
                // Add unlock item
                GameObject unlockObj = GameObject.Instantiate(UnlockItemPrefab, UnlockItemsArea.transform, false);
                UIResearchUnlockItem unlock = unlockObj.GetComponent<UIResearchUnlockItem>();
                unlock.SetItem(item);
            }
        }
    }

    private void ClearResearchList() {
        foreach(UIListItemResearch item in _listItems) {
            // This window's click handler is detached from each old entry before the objects are
            // destroyed and the list is emptied.
            item.OnClicked = null;
        }

        GenUtil.DestroyChildren(ListContentArea.transform);
        _listItems.Clear();
    }

    public void OnAvailableBtnClicked() {
        // Only the list is rebuilt. The selection and the info area are left as they are.
        _listMode = ResearchListMode.Available;
        BuildResearchList();
    }

    public void OnCompletedBtnClicked() {
        _listMode = ResearchListMode.Complete;
        BuildResearchList();
    }

    public void OnResearchBtnClicked() {
        if(_selectedResearch == null) {
            return;
        }
        // The list is rebuilt so the active flags move to the new research. The info area is then
        // refreshed, which hides the button and shows the active label.
        Singleton<GameManager>.Instance.ResearchMgr.SetActiveResearch(_selectedResearch.Research);
        BuildResearchList();
        UpdateResearchInfoSection();
    }
}
