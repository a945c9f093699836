/*
 * Side HUD strip that pairs toggles with window panels. Each WindowGroup spawns its panel by id
 * into the content container, hides it and listens to its toggle. Building waits until the game
 * mode is GameWorld, either at once in Start or through the mode-changed callback. On a toggle
 * change, the first active toggle in the ToggleGroup picks the panel to show, and the previously
 * active one is hidden. When no toggle is on, the current panel is hidden.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

class UIHUDSideInfo : MonoBehaviour
{
  [System.Serializable]
  public class WindowGroup
  {
    public UISectionItemToggle Toggle;
    [HideInInspector]
    public UIWindowPanel WinPanel;

    /// <summary>
    /// Id passed to the UI manager's SpawnWindow. A missing prefab, or one without a top-level
    /// UIWindowPanel, logs a message and skips that group.
    /// </summary>
    public string WinPanelId = string.Empty;
  }


  public ToggleGroup ToggleGroup;

  public GameObject WindowContentContainer;

  public WindowGroup[] WindowGroups;

  UIWindowPanel _activePanel;

  void Start()
  {
    _activePanel = null;

    if(MF.Core.GM.GameMgr.Mode != GameMode.GameWorld)
    {
      // Game is not fully initialized yet. Build once the game mode transitions to game world
      MF.Core.GM.GameMgr.CBGameModeChanged += OnGameModeChanged;
      return;
    }

    BuildWindowGroups();
  }

  void OnDestroy()
  {
    // Removing the handler does nothing when it was never added or was already removed after
    // reaching GameWorld.
    MF.Core.GM.GameMgr.CBGameModeChanged -= OnGameModeChanged;

    foreach(var windowGroup in WindowGroups)
    {
      windowGroup.Toggle.OnValueChanged -= OnToggleValueChanged;

      windowGroup.Toggle.Destroy();
      if(windowGroup.WinPanel != null)
        windowGroup.WinPanel.Destroy();
    }
  }

  void BuildWindowGroups()
  {
    foreach(var windowGroup in WindowGroups)
    {
      var panelRoot = MF.Core.GM.UIMgr.SpawnWindow(windowGroup.WinPanelId);
      if(panelRoot == null)
      {
        Debug.Log(this + " :: Error Spawning Side Info Window. Window Not Prefab Found: " + windowGroup.WinPanelId);
        continue;
      }

      var winPanel = panelRoot.GetComponent<UIWindowPanel>();
      if(winPanel == null)
      {
        Debug.Log(this + " :: Error Spawning Side Info Window. Window Prefab Does Not Contain A Top Level WindowPanel Script: " + windowGroup.WinPanelId);
        Object.Destroy(panelRoot);
        continue;
      }

      panelRoot.transform.SetParent(WindowContentContainer.transform);
      panelRoot.GetComponent<RectTransform>().anchoredPosition = Vector2.zero; //So the window is always centered within the container

      windowGroup.WinPanel = winPanel;
      windowGroup.WinPanel.Hide();

      windowGroup.Toggle.Init();
      windowGroup.Toggle.OnValueChanged += OnToggleValueChanged;
    }
  }

  void OnGameModeChanged(GameMode mode)
  {
    if(mode == GameMode.GameWorld)
    {
      // Unsubscribed before building, so the groups are built only once even if the mode later
      // returns to GameWorld.
      MF.Core.GM.GameMgr.CBGameModeChanged -= OnGameModeChanged;
      BuildWindowGroups();
    }
  }

  void OnToggleValueChanged(UISectionItemToggle toggle)
  {
    if(!ToggleGroup.AnyTogglesOn())
    {
      if(_activePanel != null)
      {
        _activePanel.Hide();
        _activePanel = null;
      }
      return;
    }

    // Only the first active toggle is used to choose the panel.
    var activeToggle = ToggleGroup.ActiveToggles().First();

    foreach(var windowGroup in WindowGroups)
    {
      bool toggleMatches = windowGroup.Toggle.toggle == activeToggle;
      // A group whose panel is already active is left alone, so the same toggle firing again does
      // not hide and re-show it.
      bool panelMatchesToggle = _activePanel == windowGroup.WinPanel;

      if(toggleMatches && !panelMatchesToggle)
      {
        // Hide previous panel
        if(_activePanel != null)
        {
          _activePanel.Hide();
        }

        _activePanel = windowGroup.WinPanel;
        _activePanel.Show();
      }
    }
  }

}
