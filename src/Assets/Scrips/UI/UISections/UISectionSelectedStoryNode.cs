/*
 * Shows the selected story node as a column of text items. SetData stores the node and calls
 * Refresh, and Build writes one item per line through AddLine in this order: id, text lines,
 * choices, redirects, then action choices.
 */
using System.Collections.Generic;

/// <summary>
/// Story editor: the node selected in the graph, with its text lines, its choices and where they lead,
/// its redirects with their conditions and the results of its action choices.
/// </summary>
public class UISectionSelectedStoryNode : UISectionContainer
{
    private StoryTreeNode _node;

    public UISectionSelectedStoryNode() {
    }

    public void SetData(StoryTreeNode node) {
        _node = node;
        Refresh();
    }

    public override void Build() {
        base.Build();

        // A missing tree node or story node gives a single placeholder line.
        if (_node == null || _node.StoryNode == null) {
            AddLine("No node selected");
            return;
        }

        CStoryNode storyNode = _node.StoryNode;
        AddLine(string.Format("Node: {0}", storyNode.NodeId));

        // Text lines are read by index until the first null or empty one. With lines "Hi", "",
        // "Bye", only "Text 1: Hi" is shown.
        for (int i = 0; !string.IsNullOrEmpty(storyNode.TextLines(i)); i++) {
            AddLine(string.Format("Text {0}: {1}", i + 1, storyNode.TextLines(i)));
        }

        if (storyNode.Choices != null) {
            foreach (StoryChoice choice in storyNode.Choices) {
                // The choice index is shown one-based.
                AddLine(string.Format("Choice {0}: {1} -> {2}", choice.Index + 1, choice.Text, choice.ToNodeId));
            }
        }

        if (storyNode.Redirects != null) {
            foreach (StoryRedirect redirect in storyNode.Redirects) {
                // Conditions are joined with " & ". A redirect with none still ends its line with
                // "if ".
                string conditions = redirect.ConditionStrings == null ? string.Empty : string.Join(" & ", redirect.ConditionStrings);
                AddLine(string.Format("Redirect -> {0} if {1}", redirect.ToNodeId, conditions));
            }
        }

        if (storyNode.ActionChoices != null) {
            foreach (StoryActionChoice actionChoice in storyNode.ActionChoices) {
                AddLine(string.Format("Action {0}: {1}", actionChoice.Id, actionChoice.ActionText));
                // The four outcome targets go on a second, indented line. Null ids print as empty.
                AddLine(string.Format("  critical success -> {0}, success -> {1}, failure -> {2}, critical failure -> {3}",
                    actionChoice.CriticalSuccessNodeId, actionChoice.SuccessNodeId, actionChoice.FailNodeId, actionChoice.CriticalFailNodeId));
            }
        }
    }

    private void AddLine(string text) {
        // Each line is a Text item added to the parent window under this section.
        UISectionItem line = _parentWin.AddItem(UISectionItemType.Text, this);
        line.SetDescriptor(text);
    }
}
