/*
 * Groups the research projects whose Type equals ResearchTag by the craft station of the recipes
 * and crops they unlock. Each Show clears the old groups and builds a new dictionary. It creates
 * one group per station id, and only when the station's data exists and its required research is
 * complete. AddResearch is called once for each qualifying unlocked item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class UIWinPanelRecipesResearch : UIWindowPanel
{
    public GameObject RecipeGroupPrefab;
    public GameObject RecipeGroupsContainer;
    public string ResearchTag;

    private Dictionary<string, RecipeResearchGroup> _groups;
    public override void Show()
    {
        base.Show();

        RecipeGroupPrefab.SetActive(false);
        ClearGroups();

        _groups = new Dictionary<string, RecipeResearchGroup>();

        List<GDResearch> researchList = MF.Core.GM.DB.FindAllOfType<GDResearch>().Where(r => r.Type == ResearchTag).ToList();

        foreach(var research in researchList)
        {
            foreach (var obj in research.UnlockData)
            {
                // The id stays null for unlocked items that are neither recipes nor crops, so
                // those are logged as errors and skipped.
                string groupId = null;

                if (obj is GDRecipe)
                {
                    GDRecipe craftedItem = obj as GDRecipe;
                    groupId = craftedItem.CraftStationID;
                }
                if (obj is GDCrop)
                {
                    GDCrop craftedItem = obj as GDCrop;
                    groupId = craftedItem.CraftStationID;
                }

                if (string.IsNullOrEmpty(groupId))
                {
                    Debug.LogError(this + $" :: Error Adding Research Project with tag '{ResearchTag}'. Project Craft Station is null!");
                    continue;
                }

                if (!_groups.ContainsKey(groupId))
                {
                    GameData craftStation = MF.Core.GM.DB.FindDataByType<GameData>(groupId, false);

                    // A skipped station adds no dictionary entry, so later items with the same id
                    // run this lookup again.
                    if (craftStation == null || !craftStation.RequiredResearchComplete())
                    {
                        continue;
                    }

                    GameObject groupObj = Instantiate(RecipeGroupPrefab, RecipeGroupsContainer.transform);
                    RecipeResearchGroup group = groupObj.GetComponent<RecipeResearchGroup>();
                    group.Init(groupId);
                    groupObj.SetActive(true);
                    _groups.Add(groupId, group);
                }

                _groups[groupId].AddResearch(research);
            }
        }
    }

    public override void Destroy()
    {
        base.Destroy();

        if (_groups != null)
        {
            foreach (var group in _groups.Values)
            {
                group.Destroy();
            }
            _groups.Clear();
            _groups = null;
        }
    }

    /// <summary>
    /// The template is detached during DestroyChildren so it survives, then reattached before the
    /// tracked groups are destroyed and the dictionary is dropped.
    /// </summary>
    void ClearGroups()
    {
        RecipeGroupPrefab.transform.SetParent(null);
        GenUtil.DestroyChildren(RecipeGroupsContainer.transform);
        RecipeGroupPrefab.transform.SetParent(RecipeGroupsContainer.transform);

        if (_groups != null)
        {
            foreach (var group in _groups.Values)
            {
                group.Destroy();
            }
            _groups.Clear();
            _groups = null;
        }
    }
}
