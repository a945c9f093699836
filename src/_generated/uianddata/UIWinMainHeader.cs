/*
 * Top bar window that, on each panel update, sets the time-of-day progress circle and shows the
 * current day number as "Day N".
 */
using UnityEngine.UI;

public class UIWinMainHeader : UIWindowPanel
{
    public Text DayText;
    public Text TimeText;
    public UICircleProgress TimeProgress;
    public Text ColonistCountText;

    void Start()
    {
        Show();
    }

    protected override void OnUpdate(float deltatime)
    {
        TimeProgress.SetProgress(Singleton<GameManager>.Instance.TimeMgr.CurrentTimeOfDayPercent);
        DayText.text = "Day " + Singleton<GameManager>.Instance.TimeMgr.CurrentDay;
    }
}
