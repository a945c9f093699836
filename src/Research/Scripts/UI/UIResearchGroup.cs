/*
 * Fills a research group's header and adds one node per research project by cloning a template
 * that stays hidden. Each Init call adds nodes without removing earlier ones, so it should run
 * once. Destroy removes the nodes and then the group's own object.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A research group in a research window section: the group's name and icon, and a research node
/// (UIResearchItemNode) for each research project of the group.
/// </summary>
public class UIResearchGroup : MonoBehaviour
{
    public TextMeshProUGUI GroupNameText;
    public Image GroupIcon;
    [Tooltip("Research node template (UIResearchItemNode), cloned for each project.")]
    public GameObject ResearchItemPrefab;
    [Tooltip("Parent of the research nodes.")]
    public GameObject ResearchItemsContainer;

    private GDUIResearchGroup _group;
    private List<UIResearchItemNode> _researchNodes = new List<UIResearchItemNode>();

    public void Init(GDUIResearchGroup group)
    {
        _group = group;

        GroupNameText.text = _group.DisplayName;
        GroupIcon.sprite = _group.SpriteIcon;
        // The template is deactivated so it is not shown as a node itself; each clone is activated
        // only after SetData.
        ResearchItemPrefab.SetActive(false);

        foreach (GDResearch research in _group.ResearchItems)
        {
            GameObject nodeGO = Instantiate(ResearchItemPrefab, ResearchItemsContainer.transform, false);
            // Naming each clone after its research tells the nodes apart in the hierarchy.
            nodeGO.name = "ResearchNode_" + research.Name;
            UIResearchItemNode node = nodeGO.GetComponent<UIResearchItemNode>();
            node.SetData(research);
            nodeGO.SetActive(true);
            _researchNodes.Add(node);
        }
    }

    public void Destroy()
    {
        foreach (UIResearchItemNode node in _researchNodes)
        {
            if (node != null)
            {
                // Each node is destroyed before the group's own object is destroyed.
                Destroy(node.gameObject);
            }
        }
        _researchNodes.Clear();
        _group = null;

        Destroy(gameObject);
    }
}
