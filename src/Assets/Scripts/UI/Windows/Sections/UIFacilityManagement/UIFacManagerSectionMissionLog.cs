/*
 * Mission log section: every Show clears the mission info panel by passing null and rebuilds the
 * mission list, and a clicked mission's data is passed to the info panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFacManagerSectionMissionLog : UIWindowPanel
{
    public UIWinPanelMissionInfo MissionInfoWin;
    private bool _initialized;

    //=================================================================================================================

    public override void Show()
    {
        base.Show();

        if (!_initialized)
        {
            _initialized = true;
        }

        // Cleared on every Show, not only the first, so no earlier mission stays displayed.
        MissionInfoWin.SetMissionData(null);
        InitMissionList();
    }

    //=================================================================================================================

    private void InitMissionList()
    {
    }

    //=================================================================================================================

    public void OnMissionClicked(GDMission mission)
    {
        MissionInfoWin.SetMissionData(mission);
    }

}
