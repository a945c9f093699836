/*
 * Draws one story node in the editor graph. SetNodeData fills in the id and the first text line,
 * clears the outline and hooks up the button. A click outlines this node and raises CBClicked, but
 * other nodes' outlines are not cleared here.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A story node drawn in the story editor's graph: its id and first text line; clicking it selects it.
/// </summary>
public class UIStoryNode : MonoBehaviour
{
    public TextMeshProUGUI NodeIdText;
    public TextMeshProUGUI NodeText;
    public GameObject SelectedOutline;
    public Button NodeButton;

    public Action<UIStoryNode> CBClicked;

    private StoryTreeNode _storyNode;

    public StoryTreeNode StoryNode
    {
        get { return _storyNode; }
    }

    public void SetNodeData(StoryTreeNode storyNode)
    {
        _storyNode = storyNode;

        // A null node, or one without a story node, shows blank texts.
        if (_storyNode != null && _storyNode.StoryNode != null)
        {
            NodeIdText.text = _storyNode.StoryNode.NodeId;
            NodeText.text = _storyNode.StoryNode.TextLines(0);
        }
        else
        {
            NodeIdText.text = string.Empty;
            NodeText.text = string.Empty;
        }

        SetSelected(false);
        // The click listener is added here, so the button does nothing until SetNodeData has run.
        NodeButton.onClick.AddListener(OnNodeClicked);
    }

    public void SetSelected(bool selected)
    {
        // The outline object is optional, unlike the text fields and button.
        if (SelectedOutline != null)
        {
            SelectedOutline.SetActive(selected);
        }
    }

    private void OnNodeClicked()
    {
        SetSelected(true);

        if (CBClicked != null)
        {
            CBClicked(this);
        }
    }

    private void OnDestroy()
    {
        // The callback is dropped so no listener is called through a destroyed node.
        CBClicked = null;
    }
}
