/*
 * Tracks progress toward one mission objective as a count of completed units against a target read
 * from XML. A subclass calls StartMission, raises NumCompleted as events arrive, and the setter
 * completes the objective once the count reaches the target. Completion sets the flag, runs the
 * OnMissionComplete hook, notifies CBObjectiveComplete, then drops both callbacks. Only the
 * completed count is saved, and it is read back on load.
 */
using System;
using System.Xml;
using UnityEngine;

public abstract class CMissionObjectiveBase : EntityComponent
{
    /// <summary>
    /// Reset by StartMission and set by CompleteObjective; read through Completed.
    /// </summary>
    private bool _complete;
    public Action<CMissionObjectiveBase> CBObjectiveComplete;
    public Action<CMissionObjectiveBase> CBObjectiveProgressChanged;
    private int _numToComplete;
    private int _numCompleted;

    public void StartMission()
    {
        _complete = false;
        OnMissionStart();
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);
        CBObjectiveComplete = null;
        CBObjectiveProgressChanged = null;
    }

    protected virtual void OnMissionStart()
    {
    }

    protected virtual void OnMissionComplete()
    {
    }

    /// <summary>
    /// Builds a key of the form "{mission type}.{mission name}.{this UniqueName}.name" and
    /// translates it, so each objective can have its own text per mission.
    /// </summary>
    public string DisplayName(GDMission mission)
    {
        return string.Format("{0}.{1}.{2}.name", mission.GetType().Name, mission.Name, UniqueName).Translate();
    }

    public int NumToComplete
    {
        get { return _numToComplete; }
    }

    public int NumCompleted
    {
        get { return _numCompleted; }
        // Only a real change does anything, and progress is reported before the completion check.
        // Example: with a target of 3, going from 2 to 3 fires CBObjectiveProgressChanged and then
        // CompleteObjective.
        set
        {
            if (_numCompleted != value)
            {
                _numCompleted = value;
                if (CBObjectiveProgressChanged != null)
                {
                    CBObjectiveProgressChanged(this);
                }

                if (_numCompleted >= NumToComplete)
                {
                    CompleteObjective();
                }
            }
        }
    }

    public bool Completed
    {
        get { return _complete; }
    }

    /// <summary>
    /// Subscribers are cleared after the notification, so later progress changes reach no listener.
    /// </summary>
    protected void CompleteObjective()
    {
        _complete = true;
        OnMissionComplete();
        if (CBObjectiveComplete != null)
        {
            CBObjectiveComplete(this);
        }

        CBObjectiveComplete = null;
        CBObjectiveProgressChanged = null;
    }

    #region XML

    public override bool SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
        {
            return false;
        }

        // A missing "count" gives a target of 1.
        if (!XmlUtil.XmlNodeIntValue(element, "count", out _numToComplete))
        {
            _numToComplete = 1;
        }

        return true;
    }

    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
        WriteSaveStartElement(writer);
        // Written inside the element opened by WriteSaveStartElement and read back by OnLoadGame
        // under the same "nc" name.
        writer.WriteElementString("nc", _numCompleted.ToString());
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);
        XmlElement t = node as XmlElement;
        XmlUtil.XmlNodeIntValue(t, "nc", out _numCompleted);
    }

    #endregion
}
