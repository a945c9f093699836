/*
 * Base for story result handlers: a subclass reads its setup in SetFromXml, receives its story and
 * node through SetData, and does its work in ProcessResult.
 */
using UnityEngine;
using System.Xml;

public abstract class BaseStoryResultHandler
{

    protected CStoryNode _storyNode;
    protected GDStory _story;

    public BaseStoryResultHandler()
    {


    }

    public void SetData(GDStory story, CStoryNode storyNode)
    {
        _story = story;
        _storyNode = storyNode;

    }
    public virtual BaseStoryResultHandler Clone()
    {
        // Shallow copy, so reference fields such as lists and dictionaries stay shared with the
        // original.
        return (BaseStoryResultHandler)this.MemberwiseClone();
    }

    public virtual string ResultUISectionClass
    {
        get { return null; }
    }

    public virtual void ProcessResult()
    {

    }

    public virtual bool SetFromXml(XmlNode node)
    {
        return true;
    }

}
