/*
 * Each Show lists the research groups tagged with ResearchTag and creates one UIResearchGroup per
 * group from the template. Groups with no items or flagged NeedsResearchComplete are skipped. The
 * tagged group list is fetched lazily and reset by ClearGroups and Destroy, so the next Show
 * queries the database again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class UIWinPanelResearchSection : UIWindowPanel
{
    public GameObject GroupPrefab;
    public GameObject GroupsContainer;
    public string ResearchTag;


    /// <summary>
    /// Filled on first access to ResearchGroups; null means the list must be fetched again.
    /// </summary>
    List<GDUIResearchGroup> _groups = null;

    private List<UIResearchGroup> _groupElements;
    public override void Show()
    {
        base.Show();

        GroupPrefab.SetActive(false);

        ClearGroups();

        if(_groupElements == null)
        {
            _groupElements = new List<UIResearchGroup>();
        }

        foreach(var group in ResearchGroups)
        {
            if(group.ResearchItems == null || group.ResearchItems.Count == 0 || group.NeedsResearchComplete)
            {
                continue;
            }

            GameObject newGroup = Instantiate(GroupPrefab, GroupsContainer.transform);
            UIResearchGroup g = newGroup.GetComponent<UIResearchGroup>();
            g.Init(group);
            newGroup.SetActive(true);
            _groupElements.Add(g);
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        if (_groupElements != null)
        {
            foreach (var group in _groupElements)
            {
                group.Destroy();
            }
            _groupElements.Clear();
            _groups = null;
        }
    }

    public List<GDUIResearchGroup> ResearchGroups
    {
        get
        {
            if(_groups == null)
            {
                _groups = MF.Core.GM.DB.FindAllOfType<GDUIResearchGroup>().Where(r => r.HasTag(ResearchTag)).ToList();
            }
            return _groups;
        }
    }

    

    /// <summary>
    /// The template is detached during DestroyChildren so it survives, and is then put back under
    /// the container.
    /// </summary>
    void ClearGroups()
    {
        GroupPrefab.transform.SetParent(null);
        GenUtil.DestroyChildren(GroupsContainer.transform);
        GroupPrefab.transform.SetParent(GroupsContainer.transform);

        if (_groupElements != null)
        {
            foreach (var group in _groupElements)
            {
                group.Destroy();
            }
            _groupElements.Clear();
            _groups = null;
        }
    }
}
