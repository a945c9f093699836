/*
 * Border panel shown only while the game speed is Paused, driven by the time manager's speed-mode
 * event. It starts hidden, and Destroy unsubscribes if the time manager still exists.
 */
using UnityEngine;

public class UIPauseBorder : UIWindowPanel
{
  public void Start()
  {
    Singleton<GameManager>.Instance.TimeMgr.OnGameSpeedModeChanged += OnGameSpeedChanged;
    Hide();
  }

  void OnGameSpeedChanged(EGameSpeedMode mode)
  {
    if(mode == EGameSpeedMode.Paused)
    {
      Show();
    }
    else
    {
      Hide();
    }
  }

  public override void Destroy()
  {
    base.Destroy();

    if(Singleton<GameManager>.Instance.TimeMgr != null)
    {
      Singleton<GameManager>.Instance.TimeMgr.OnGameSpeedModeChanged -= OnGameSpeedChanged;
    }
  }
}
