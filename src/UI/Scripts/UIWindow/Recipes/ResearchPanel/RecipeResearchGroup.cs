/*
 * Shows, for one craft station, the research projects that unlock its recipes. Init must run
 * first: it hides the node template and shows the station's name and icon, falling back to the raw
 * id. AddResearch then clones the template once per distinct project, and Destroy removes the
 * clones and then the group's own object.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The research projects that unlock recipes of one craft station, under the station's name and icon,
/// one research node (UIResearchItemNode) per project.
/// </summary>
public class RecipeResearchGroup : MonoBehaviour
{
    public TextMeshProUGUI GroupNameText;
    public Image GroupIcon;
    [Tooltip("Research node template (UIResearchItemNode), cloned for each project.")]
    public GameObject ResearchItemPrefab;
    [Tooltip("Parent of the research nodes.")]
    public GameObject ResearchItemsContainer;

    private string _craftStationId;
    private List<UIResearchItemNode> _researchNodes = new List<UIResearchItemNode>();

    public void Init(string craftStationId)
    {
        _craftStationId = craftStationId;
        // The template stays inactive; each clone is activated only after SetData has filled it.
        ResearchItemPrefab.SetActive(false);

        GameData craftStation = MF.Core.GM.DB.FindDataByType<GameData>(_craftStationId, false);
        if (craftStation != null)
        {
            GroupNameText.text = craftStation.DisplayName;
            GroupIcon.sprite = craftStation.SpriteIcon;
        }
        else
        {
            // With no station data, the raw id is shown and the icon is left as it is in the
            // prefab.
            GroupNameText.text = _craftStationId;
        }
    }

    public void AddResearch(GDResearch research)
    {
        // a project unlocking several recipes of this station is shown once
        foreach (UIResearchItemNode existing in _researchNodes)
        {
            // Projects are matched by reference, so the same GDResearch instance added twice gets
            // only one node.
            if (existing != null && existing.ResearchItem == research)
            {
                return;
            }
        }

        GameObject nodeGO = Instantiate(ResearchItemPrefab, ResearchItemsContainer.transform, false);
        nodeGO.name = "ResearchNode_" + research.Name;
        UIResearchItemNode node = nodeGO.GetComponent<UIResearchItemNode>();
        node.SetData(research);
        nodeGO.SetActive(true);
        _researchNodes.Add(node);
    }

    public void Destroy()
    {
        foreach (UIResearchItemNode node in _researchNodes)
        {
            if (node != null)
            {
                // Called with an argument, Destroy resolves to UnityEngine.Object.Destroy, not to
                // this method.
                Destroy(node.gameObject);
            }
        }
        _researchNodes.Clear();

        // The group's own object is removed last, after its nodes and its list are cleared.
        Destroy(gameObject);
    }
}
