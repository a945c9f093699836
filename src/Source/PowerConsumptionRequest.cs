/*
 * Holds an amount of power asked for on behalf of a target, plus an on/off flag. The setters raise
 * CBAmountChanged or CBActiveChanged only when the value actually changes, and CElectricConsumer
 * listens to both to recompute its totals. Destroy clears both callbacks, so the request stops
 * notifying.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class PowerConsumptionRequest
{
    #region Private Members
    private int _requestAmount;
    private bool _active;
    #endregion
    #region Callbacks
    public Action<PowerConsumptionRequest> CBAmountChanged;
    public Action<PowerConsumptionRequest> CBActiveChanged;
    #endregion

    #region Public Properties/Functions
    public PowerConsumptionRequest(object target, int amount, bool active = true)
    {
        RequestTarget = target;
        _requestAmount = amount;
        _active = active;
    }
    public object RequestTarget { get; private set; }
    /// <summary>
    /// Its setter is private and no member of this class assigns it, so it stays null.
    /// </summary>
    public CElectricConsumer RequestConsumer { get; private set; }
    public void Destroy()
    {
        CBActiveChanged = null;
        CBAmountChanged = null;
    }
    public int RequestAmount
    {
        get { return _requestAmount; }
        set
        {
            if(_requestAmount != value)
            {
                _requestAmount = value;
                if(CBAmountChanged != null)
                {
                    CBAmountChanged(this);
                }
            }
        }
    }
    public bool Active
    {
        get { return _active; }
        set
        {
            if(_active != value)
            {
                _active = value;
                if(CBActiveChanged != null)
                {
                    CBActiveChanged(this);
                }
            }
        }
    }
    #endregion
    #region Protected Properties/Functions
    #endregion
    #region Private Properties/Functions
    #endregion
    #region Overrides
    #endregion
}
