/*
 * Generator whose output follows the day cycle. On each day-seconds change from the time manager,
 * it derives a solar value from the maximum output through NumUtil.SolarChargeRange and reports
 * that value as its current output.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Xml.Serialization;
using System.Diagnostics.Contracts;

public class CElectricCreatorSolar : CElectricCreator
{
    private int _solarPowerOutput;
    #region Callbacks
    #endregion
    #region Public Properties/Functions
    public CElectricCreatorSolar()
    {
    }
    public override string SectionUIClass
    {
        get { return "UISectionElectricCreatorSolar"; }
    }
    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();
        MF.Core.GM.TimeMgr.CBDaySecondsChanged += OnTimeChanged;
    }
    private void OnTimeChanged(float time)
    {
        // Only stores the new value; listeners hear of it on the next UpdateCurrentOutputAmount
        // call.
        int newVal = (int)NumUtil.SolarChargeRange(MaxOutputAmount); 
        if(newVal != _solarPowerOutput)
        {
            _solarPowerOutput = newVal;
        }
    }
    protected override int CurrentOutputAmount()
    {
        return _solarPowerOutput;
    }
    #endregion
    #region Protected Properties/Functions
    #endregion
    #region Private Properties/Functions
    #endregion
    #region Overrides
    #endregion
}
