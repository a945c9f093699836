/*
 * Base for actions a surface vehicle can run, exposing started, paused-for-recharge, resumed,
 * progress and completed events. StartAction checks CanStartAction, sets Running, resets Progress
 * and creates a routine that runs UpdateAction once a second. Each tick optionally draws the
 * required power from the vehicle, switches the paused state when vehicle power falls below the
 * requirement, then calls OnActionRunning. Subclasses plug into the virtual On* hooks and end the
 * action either through StopAction from outside or ActionComplete from within. Both cancel the
 * routine and raise CBActionCompleted. The icon, power cost and research prerequisites are read
 * from XML.
 */
using MF.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class CVehicleAction : EntityComponent
{
    public Action<CVehicleAction>       CBActionStarted;
    public Action<CVehicleAction>       CBActionCompleted;
    public Action<CVehicleAction>       CBActionPaused;
    public Action<CVehicleAction>       CBActionResumed;
    public Action<CVehicleAction, float>        CBActionProgressChanged;
    /// <summary>
    /// Set by StartAction and cleared by StopAction, ActionComplete or subclasses directly.
    /// Clearing it ends the UpdateAction loop at its next check.
    /// </summary>
    public bool                 Running { get; protected set; }
    /// <summary>
    /// From 0 - 1.0
    /// </summary>
    float                       _progress;
    protected  string            _actionAnimName_In = string.Empty;
    protected string            _actionAnimName_Loop = string.Empty;
    protected string            _actionAnimName_Out = string.Empty;
    string                      _spriteCollectionID;
    string                      _spriteID;
    /// <summary>
    /// Read from power_consumption. It is both the minimum vehicle power needed to start and, when
    /// ConsumePower is set, the amount drawn on each one-second tick.
    /// </summary>
    float                       _powerRequired;
    /// <summary>
    /// True while vehicle power sits below _powerRequired during a run. Each change raises
    /// CBActionPaused or CBActionResumed exactly once.
    /// </summary>
    bool                        _pausedForRecharge;
    bool                        _consumePower;
    protected bool              _stopAnimSequenceOnPause;
    /// <summary>
    /// Research IDs split on '/' from research_needed. Null when that tag is absent, meaning there
    /// are no prerequisites.
    /// </summary>
    string []                   _requiredResearch;

    YieldRoutine               _updateRoutine;


    public override void        OnRemovedFromEntity(GameData OldParent)
    {
        // Listeners are cleared before StopAction, so the CBActionCompleted it raises reaches no
        // one.
        CBActionStarted = null;
        CBActionCompleted = null;
        CBActionProgressChanged = null;

        StopAction();

    }

    public float        Progress
    {
        get
        {
            return _progress;
        }
        protected set
        {
            // Listeners fire only on a real change, so setting 0 when already at 0 raises nothing.
            if (_progress != value)
            {
                _progress = value;

                if (CBActionProgressChanged != null)
                    CBActionProgressChanged(this, _progress);
            }
        }
    }

    public float        PowerRequired => _powerRequired;
    protected bool      ConsumePower { get => _consumePower; set => _consumePower = value; }
    public bool         PausedForRecharge => _pausedForRecharge;
    public string       ActionAnimNameIn => _actionAnimName_In;
    public string       ActionAnimNameLoop => _actionAnimName_Loop;
    public string       ActionAnimNameOut => _actionAnimName_Out;
    public bool         StopAnimSequenceOnPause => _stopAnimSequenceOnPause;
    public Sprite       IconSprite => GM.UIMgr.GetSprite(_spriteCollectionID, _spriteID);

    /// <summary>
    /// Checks, in order: not already running, research visible, parent is a surface vehicle, all
    /// passengers aboard when a passengers component exists, and vehicle power of at least
    /// _powerRequired.
    /// </summary>
    public virtual bool CanStartAction()
    {
        if (Running)
            return false;
        if (!Visible())
            return false;

        var vehicle = _parent as ESurfaceVehicle;

        if (vehicle == null)
            return false;

        var passengers = vehicle.FindComponent<CVehiclePassengers>();

        if (passengers != null)
        {
            if (!passengers.AllPassengersBoarded())
                return false;
        }

        if (vehicle.VehicleData.PowerCurrent < _powerRequired)
            return false;

        return true;

    }

    public bool Visible()
    {
        // The debug flag skips the research check entirely. Otherwise every listed research must
        // be complete.
        if (!GM.DebugMgr.IgnoreRequiredResearch && _requiredResearch != null)
        {
            foreach (var researchName in _requiredResearch)
            {
                if (!GM.ResearchMgr.IsResearchComplete(researchName))
                    return false;
            }
        }

        return true;
    }

    public void StartAction(bool forceStart = false)
    {
        // forceStart bypasses every CanStartAction check; the auto-collect load path relies on
        // this.
        if (!forceStart && !CanStartAction())
            return;

        Running = true;

        if (CBActionStarted != null)
            CBActionStarted(this);

        // On starting action set this to 0 
        Progress = 0f;

        // A routine is created only when none exists. StopAction and ActionComplete null it, so
        // the next start gets a fresh one.
        if (_updateRoutine == null)
            _updateRoutine = new YieldRoutine(UpdateAction(), false);

        // The subclass hook runs after CBActionStarted and the Progress reset.
        OnActionStarted();
    }

    IEnumerator         UpdateAction()
    {
        while (Running)
        {
            // Maybe Check For Power Consumption
            if (_powerRequired > 0f)
            {
                var vehicle = _parent as ESurfaceVehicle;

                // Power is drawn only when strictly above the requirement. Example: with 5
                // required and 5 left, nothing is taken, and the check below (5 < 5 is false) does
                // not pause.
                if (ConsumePower && vehicle.VehicleData.PowerCurrent > _powerRequired)
                {
                    vehicle.VehicleData.ConsumePower(_powerRequired);
                }

                if (vehicle != null)
                {
                    if (vehicle.VehicleData.PowerCurrent < _powerRequired)
                    {
                        if (!_pausedForRecharge)
                        {
                            _pausedForRecharge = true;

                            if (CBActionPaused != null)
                                CBActionPaused(this);

                            OnActionPaused();
                        }
                    }
                    else
                    {
                        if (_pausedForRecharge)
                        {
                            _pausedForRecharge = false;

                            if (CBActionResumed != null)
                                CBActionResumed(this);

                            OnActionResumed();
                        }
                    }
                }
            }

            // Update action once per second
            OnActionRunning();

            yield return new YTWaitForSeconds(1f);

        }
    }

    public virtual void OnActionPaused()
    {

    }

    public virtual void OnActionResumed()
    {

    }

    public void StopAction()
    {
        // Returns early when not running, so repeated calls raise CBActionCompleted only once.
        // This path ends in OnActionStopped, not OnActionComplete.
        if (!Running)
            return;

        Progress = 0f;
        Running = false;
        _pausedForRecharge = false;

        if (_updateRoutine != null)
        {
            _updateRoutine.Cancel();
            _updateRoutine = null;
        }

        if (CBActionCompleted != null)
            CBActionCompleted(this);


        OnActionStopped();
    }

    public bool         IsActiveAction()
    {
        ESurfaceVehicle vehicle = _parent as ESurfaceVehicle;

        // True only when the parent vehicle's CurrentAction is this very instance.
        if (vehicle == null || vehicle.CurrentAction == null || vehicle.CurrentAction != this)
            return false;

        return true;
    }

    public virtual void OnActionStarted()
    {

    }

    public virtual void OnActionStopped()
    {

    }

    public virtual void OnActionComplete()
    {

    }

    public virtual void OnActionRunning()
    {

    }

    /// <summary>
    /// The translation key is this object's string form followed by ".name"; TooltipText adds the
    /// matching ".desc" key.
    /// </summary>
    public virtual string               DisplayName => (this + ".name").Translate();
    public virtual string               TooltipText
    {
        get
        {
            string name = this + ".name";
            string desc = this + ".desc";

            return string.Format("<b>{0}</b>\n{1}", name.Translate(), desc.Translate());
        }
    }

    /// <summary>
    /// Ending path for subclasses whose own work has finished. Unlike StopAction it does not check
    /// Running first, and it calls OnActionComplete instead of OnActionStopped.
    /// </summary>
    protected void ActionComplete()
    {
        Progress = 0f;

        if (_updateRoutine != null)
        {
            _updateRoutine.Cancel();
            _updateRoutine = null;
        }

        Running = false;
        _pausedForRecharge = false;

        if (CBActionCompleted != null)
            CBActionCompleted(this);

        OnActionComplete();
    }

    public override bool        SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
            return false;

        string spritePath = string.Empty;
        XmlUtil.XmlNodeStringValue(element, "ui_icon", out spritePath);

        string[] tokens = spritePath.Split('/');

        // ui_icon must split into exactly two parts, collection and sprite. Any other shape leaves
        // both IDs unset.
        if (tokens.Length == 2)
        {
            _spriteCollectionID = tokens[0];
            _spriteID = tokens[1];
        }

        XmlUtil.XmlNodeFloatValue(element, "power_consumption", out _powerRequired);

        string researchIDsStr = string.Empty;
        if (XmlUtil.XmlNodeStringValue(element, "research_needed", out researchIDsStr))
        {
            _requiredResearch = researchIDsStr.CleanXmlStr().Split('/');
        }

        return true;
	}
}
