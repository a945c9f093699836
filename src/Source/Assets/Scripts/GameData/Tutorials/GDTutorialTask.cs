/*
 * Base for tutorial tasks: subclasses call CompleteTask when their goal happens, which marks the
 * task done, informs the tutorial controller, then fires CBTaskCompleted; Destroy resets the flag
 * and drops listeners.
 */
using UnityEngine;
using System;

public class GDTutorialTask : GameData
{
    public GDTutorialTask()
    {

    }

    protected void CompleteTask()
    {
        // Repeat events return here, so the controller and listeners hear about a task once until
        // the flag is reset.
        if (_complete)
            return;

        _complete = true;

        GameManager.Instance.TutorialController.CompleteTutorialTask(this);

        if (CBTaskCompleted != null)
        {
            CBTaskCompleted(this);
        }
    }

    private bool _complete;

    public void SetComplete(bool complete)
    {
        _complete = complete;
    }

    public bool TaskCompleted()
    {
        return _complete;
    }

    public Action<GDTutorialTask> CBTaskCompleted;

    public override void Destroy()
    {
        base.Destroy();

        _complete = false;
        CBTaskCompleted = null;
    }
}
