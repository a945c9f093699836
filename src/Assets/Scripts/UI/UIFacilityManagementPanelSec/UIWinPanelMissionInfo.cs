/*
 * Shows a mission's icon, name and details, using one UISectionMissionInfo section inside a
 * generic section panel. Start creates that section and hides the panel, so SetMissionData must
 * not run before Start. Passing null hides the panel again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIWinPanelMissionInfo : MonoBehaviour
{
    public CanvasGroup ContainerCanvasGroup;
    public Image HeaderIcon;
    public TextMeshProUGUI HeaderLabel;
    public UISectionPanelGeneric MissionInfoPanel;

    private UISectionMissionInfo _missionInfo;

    void Start()
    {
        MissionInfoPanel.Init();
        _missionInfo = MissionInfoPanel.AddSection<UISectionMissionInfo>(string.Empty, string.Empty, null, "UI/UISectionV2");
        MissionInfoPanel.Hide();
    }

    public void SetMissionData(GDMission mission)
    {
        if (mission == null)
        {
            MissionInfoPanel.Hide();
            return;
        }

        MissionInfoPanel.Show();
        HeaderIcon.sprite = mission.SpriteIcon;
        HeaderLabel.text = mission.DisplayName;
        _missionInfo.SetMissionData(mission);
    }
}
