/*
 * Holds one story node loaded from XML: its text lines, redirects, choices, action choices, an
 * optional action and script, and result handlers. SetFromXml fills these lists, and
 * OnAddedToEntity then links each choice and handler back to this node and its story. OnEnterNode
 * must run before CurrentTextLine is read, because only OnEnterNode builds the parsed copy of the
 * lines with [action_target_name] replaced. The line index walks those lines forward and stops at
 * the last one. RedirectToNodeId picks the next node from the first redirect whose conditions
 * hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using RestSharp.Contrib;

public class CStoryNode : EntityComponent
{
    #region Members
    /// <summary>
    /// Raw lines as decoded from XML, kept unchanged so each entry into the node can parse them
    /// again against the story's current action target.
    /// </summary>
    string[] _textLines = null;
    string[] _parsedLines = null;

    StoryAction _action = null;

    ScriptTag _script = null;

    List<StoryRedirect> _redirects = null;
    List<StoryChoice> _choices = null;
    List<StoryActionChoice> _actionChoices = null;
    List<BaseStoryResultHandler> _results = null;

    CStoryNode _previousNode = null;

    int _lineIndex = 0;
    #endregion

    #region Constructor
    public CStoryNode()
    {
    }
    #endregion

    #region Getters
    public string NodeId { get; private set; }

    public string TextLines(int idx) { if (idx < 0 || idx >= _textLines.Length) return string.Empty; return _textLines[idx]; }
    public string CurrentTextLine { get { return _parsedLines[_lineIndex]; } }
    public int CurrentTextLineIndex { get { return _lineIndex; } }
    /// <summary>
    /// True while the index is before the last line; with three lines it is true at 0 and 1 and
    /// false at 2.
    /// </summary>
    public bool HasMoreTextLines { get { return _lineIndex < _textLines.Length - 1; } }
    /// <summary>
    /// Advances one line but clamps to the last index, so calling it past the end keeps showing the
    /// final line.
    /// </summary>
    public void GoToNextTextLine()
    {
        _lineIndex++;
        if (_lineIndex >= _textLines.Length)
        {
            _lineIndex = _textLines.Length - 1;
        }
    }

    public StoryAction Action { get { return _action; } }

    public List<StoryChoice> Choices { get { return _choices; } }
    public List<StoryActionChoice> ActionChoices { get { return _actionChoices; } }
    public List<BaseStoryResultHandler> Results { get { return _results; } }

    public CStoryNode PreviousNode { get { return _previousNode; } set { _previousNode = value; } }
    public List<StoryRedirect> Redirects { get { return _redirects; } }
    #endregion

    #region API
    /// <summary>
    /// Redirects are tested in XML order and the first whose conditions hold wins; null means no
    /// redirect applies.
    /// </summary>
    public string RedirectToNodeId()
    {
        foreach (StoryRedirect redirect in _redirects)
        {
            if (redirect.ConditionsMet)
            {
                return redirect.ToNodeId;
            }
        }
        return null;
    }

    //For when the player goes from one node to another.
    //This is fired before the next node loads
    public void OnEnterNode(GDStory story)
    {
        // Parses on every entry, so the replaced name follows the story's PreviousActionTarget at
        // that moment.
        ParseLineTags(story);

        if(_script != null)
        {
            _script.RunScript();
        }
    }
    #endregion

    #region Helpers
    void ParseLineTags(GDStory story)
    {
        _parsedLines = new string[_textLines.Length];
        for (int i = 0; i < _textLines.Length; i++)
        {
            _parsedLines[i] = ParseStringTags(_textLines[i], story);
        }
    }

    string ParseStringTags(string str, GDStory story)
    {
        str = ParseActionTarget(str, story);

        return str;
    }

    //Replaces the [action_target_name] tag
    string ParseActionTarget(string line, GDStory story)
    {
        // With no story or no previous target, the tag is left in the text as it is.
        if (story == null || story.PreviousActionTarget == null)
            return line;

        // Colonists show their ColonistName and any other target uses DisplayName, so "Talk to
        // [action_target_name]" becomes "Talk to " plus that name.
        if (story.PreviousActionTarget is GDColonist)
        {
            return line.Replace("[action_target_name]", ((GDColonist)story.PreviousActionTarget).ColonistName);
        }
        return line.Replace("[action_target_name]", story.PreviousActionTarget.DisplayName);
    }
    #endregion

    #region EntityComponent
    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();
        // Needs SetFromXml to have run first, since these lists stay null until then.
        foreach (StoryChoice choice in _choices)
        {
            choice.StoryNode = this;
        }

        foreach (StoryActionChoice actionChoice in _actionChoices)
        {
            actionChoice.StoryNode = this;
        }

        foreach(BaseStoryResultHandler resultHandler in _results)
        {
            // The parent is passed as GDStory; if it is not one, the handler receives null.
            resultHandler.SetData(_parent as GDStory, this);
        }
    }

    public override EntityComponent Clone()
    {
        // MemberwiseClone leaves the line arrays, script and previous node shared with this node;
        // only redirects, action, choices, action choices and results are rebuilt item by item.
        CStoryNode ret = (CStoryNode)this.MemberwiseClone();
        ret._redirects = _redirects.Select(item => item.Clone()).ToList();
        ret._action = (_action == null) ? null : new StoryAction(_action);
        ret._choices = _choices.Select(item => item.Clone()).ToList();
        ret._actionChoices = _actionChoices.Select(item => item.Clone()).ToList();
        ret._results = _results.Select(item => item.Clone()).ToList();
        return ret;
    }

    public override bool SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
            return false;

        // The id attribute is required: GetNamedItem returns null without it, and reading Value
        // would then throw.
        NodeId = element.Attributes.GetNamedItem("id").Value;

        _redirects = new List<StoryRedirect>();
        // descendant:: matches elements nested at any depth under this node, not just direct
        // children.
        XmlNodeList redirectNodes = element.SelectNodes("descendant::redirect");
        foreach (XmlNode node in redirectNodes)
        {
            StoryRedirect redirect = StoryRedirect.FromXmlNode(node);
            if(redirect != null)
                _redirects.Add(redirect);
        }

        XmlNodeList scriptNodes = element.SelectNodes("descendant::script");
        // Only the first script element is used, and the same holds for the action element below.
        if(scriptNodes.Count > 0)
        {
            _script = ScriptTag.FromXmlNode(scriptNodes.Item(0));
        }

        XmlNodeList lineNodes = element.SelectNodes("descendant::line");
        _textLines = new string[lineNodes.Count];
        for (int i = 0; i < lineNodes.Count; i++)
        {
            // InnerXml keeps any markup inside the line, and HtmlDecode then turns entity escapes
            // back into characters.
            _textLines[i] = HttpUtility.HtmlDecode(lineNodes[i].InnerXml);
        }

        XmlNodeList actionNodes = element.SelectNodes("descendant::action");
        if (actionNodes.Count > 0)
        {
            _action = StoryAction.FromXmlNode(this, actionNodes.Item(0));
        }

        _actionChoices = new List<StoryActionChoice>();
        XmlNodeList actionChoiceNodeList = element.SelectNodes("descendant::action_choice");
        foreach (XmlNode node in actionChoiceNodeList)
        {
            StoryActionChoice ac = StoryActionChoice.FromXmlNode(node);
            // An action choice that fails to load is logged and skipped, and loading goes on.
            if (ac != null)
                _actionChoices.Add(ac);
            else
                Debug.LogError(this + " :: Error Loading Action Choice! Node: '" + this.NodeId+ "'");
        }

        _choices = new List<StoryChoice>();
        XmlNodeList choiceNodes = element.SelectNodes("descendant::choice");
        int idx = 0;
        foreach (XmlNode node in choiceNodes)
        {
            // idx counts choices in document order from 0; because a failed choice aborts loading,
            // the indices stay consecutive.
            StoryChoice choice = StoryChoice.FromXmlNode(node, idx);

            if (choice == null)
            {
                Debug.LogError(this + " :: Error Parsing Choice for GDStory: " + _parent.Name + "!");
                // Returns false at once, so later choices and all result handlers are not read.
                return false;
            }

            _choices.Add(choice);
            idx++;
        }

        _results = new List<BaseStoryResultHandler>();
        XmlNodeList resultNodeList = element.SelectNodes("descendant::result");
        foreach (XmlNode node in resultNodeList)
        {
            try
            {
                string handlerClassFullName = node.Attributes.GetNamedItem("handler").Value;
                // The handler attribute holds a type name resolved with Type.GetType; a missing
                // attribute or an unknown type throws inside the try, and that result is logged
                // and dropped.
                BaseStoryResultHandler handler = (BaseStoryResultHandler)Activator.CreateInstance(Type.GetType(handlerClassFullName));
                if (handler.SetFromXml(node))
                {
                    _results.Add(handler);
                }
            }
            catch(Exception e)
            {
                Debug.LogError(this + " :: Error Loading Result For Story Node(" + NodeId + "). Details: " + e);
            }
        }
        return true;
    }
    #endregion
}
