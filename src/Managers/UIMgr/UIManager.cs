using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// wrapper data class for tooltips
[Serializable]
public class TooltipData {
  public ToolTipType Type;
  public GameData gameData;
  [SerializeField]
  private string _text;
  private ITooltip _toolTipUI;

  public TooltipData() {
  }

  public string Text {
    get {
      return _text;
    }

    set {
      // Pushes the new text to the bound tooltip UI, if SetTooltipData has attached one.
      _text = value;
      if(_toolTipUI != null) {
        _toolTipUI.SetToolTipData(this);
      }
    }
  }

  public ITooltip ToolTipUI {
    set {
      _toolTipUI = value;
    }
  }
}

public class UIManager : IManager, IManagerUpdate, IManagerSaveLoad {

  private GameObject _winContainer = null;
  private GameObject _tooltipContainer = null;
  private GameObject _hoverIconContainer = null;
  private Sprite _missingSpriteIcon = null;

  private UIWinData _activeEntityWin;

  private GameData _selectedGameData = null;
  private bool _initialized = false;
  private GameEntity _hoverEntity = null;
  private UIToolTipBase _entityTooltip = null;

  private GameObject _uiTooltipGO = null;

  private Canvas _mainCanvas = null;
  private UIGameHUD _gameHUD = null;
  private GameObject[] _winPrefabs;
  private GameObject[] _tooltipPrefabs;
  private UIWinOKCancel _modalConfirmWin;
  private GameObject _modalPrefab;
  private List<string> _outfitColors;
  private ListStack<UIWindowPanel> _escapePanelList;
  private List<UIEntityHoverIconGroup> _entityHoverIcons;
  private List<SpriteCollection> _spriteCollections;
  private Dictionary<string, float> _noticeLastShownTimes;
  private UIHUDNoticePanel _noticePanel;

  public Action<string, GameObject> CBActiveEntityWinSpawned;
  public Action<string, GameObject> CBActiveEntityWinDestroyed;

  public UIManager() {
    // setup containers
    InitContainers();

    // sprite globals
    _spriteCollections = Resources.LoadAll<SpriteCollection>("SpriteCollections").ToList();
    // GetSprite falls back to _missingSpriteIcon, which is still null here, so null means the
    // collection or the sprite is missing.
    _missingSpriteIcon = GetSprite("GenUI", "IconMissing");
    if(_missingSpriteIcon == null) {
      Debug.Log("Failed To Load Default Missing Sprite Icon");
    }

    // create nulled objects
    _activeEntityWin = new UIWinData();
    _modalConfirmWin = null;
    _escapePanelList = new ListStack<UIWindowPanel>();
    _entityHoverIcons = new List<UIEntityHoverIconGroup>();
    _noticeLastShownTimes = new Dictionary<string, float>();

    LoadPrefabs();
    SceneManager.activeSceneChanged += OnActiveSceneChanged;
  }

  public Sprite MissingSpriteIcon {
    get {
      return _missingSpriteIcon;
    }
  }

  private void OnActiveSceneChanged(Scene arg0, Scene arg1) {
    // a new scene loads, so setup these containers again
    InitContainers();
  }

  private void InitContainers() {
    GameObject prefab = Resources.Load<GameObject>("UI/UIMgrContainer");
    // Unity objects destroyed by a scene change compare equal to null, so these checks rebuild the
    // containers for the new scene. The MainCanvas getter also fills _mainCanvas, which the
    // UIWinContainer lookup below reads directly.
    if(_hoverIconContainer == null) {
      _hoverIconContainer = GameObject.Instantiate(prefab, MainCanvas.transform, false);
      _hoverIconContainer.name = "EntityHoverIconsContainer";
      // First sibling draws behind the rest of the canvas, so hover icons sit under windows and
      // tooltips.
      _hoverIconContainer.transform.SetAsFirstSibling();
    }
    if(_winContainer == null) {
      _winContainer = _mainCanvas.transform.Find("UIWinContainer").gameObject;
    }
    if(_tooltipContainer == null) {
      _tooltipContainer = GameObject.Instantiate(prefab, MainCanvas.transform, false);
      _tooltipContainer.name = "TooltipContainer";
    }
    _modalPrefab = Resources.Load<GameObject>("UI/ModalBackground");
  }

  private void LoadPrefabs() {
    // load UI Prefabs for usage
    _winPrefabs = Resources.LoadAll<GameObject>("UI/Win/");
    _tooltipPrefabs = Resources.LoadAll<GameObject>("UI/ToolTips/");
  }

  //-------------------- Public Properties -------------------------------
  public Canvas MainCanvas {
    get {
      // may need to find it the first time
      if(_mainCanvas == null) {
        // Finds whichever Canvas Unity returns first. It is looked up again once the cached one is
        // destroyed.
        _mainCanvas = UnityEngine.Object.FindObjectOfType<Canvas>();
      }
      return _mainCanvas;
    }
  }

  public UIGameHUD GameHUD {
    get {
      if(_gameHUD == null) {
        _gameHUD = UnityEngine.Object.FindObjectOfType<UIGameHUD>();
      }
      return _gameHUD;
    }
  }

  // any input field has focus (e.g when the user is typing in a text field)
  public bool InputFocus {
    get {
      GameObject selected = EventSystem.current.currentSelectedGameObject;
      if(selected == null) {
        return false;
      }
      // Only a UnityEngine.UI.InputField counts. A selected TMP_InputField, which does not derive
      // from it, returns false.
      return selected.GetComponent<InputField>() != null;
    }
  }

  /// <summary>
  /// Game mode changed so tell all ui's to update
  /// </summary>
  public void OnGameModeChange(GameMode mode) {
    if(mode == GameMode.LoadingWorld) {
      SpawnWindow("ui_loadscreen");
    }
  }

  public void Reset() { }

  public void Update(float deltaTime) {

  }

  public void UpdateRaw(float deltaTime) {
    // Registration waits until SelectionMgr exists. The flag keeps OnSelectionChange from being
    // registered twice.
    if(!_initialized && Singleton<GameManager>.Instance.SelectionMgr != null) {
      Singleton<GameManager>.Instance.SelectionMgr.RegisterSelectionChangedCB(OnSelectionChange);
      _initialized = true;
    }

    // right click off of an entity or building, then close the the panel
    if(Input.GetMouseButtonUp(1)) {
      MF.Core.GM.SelectionMgr.SetSelectedClickEntity(null);
    }

    // escape hide's the current selection / window
    if(Input.GetKeyUp(KeyCode.Escape)) {
      // check the escape win stack for a window. if no escape window is found in the stack
      // then spawn the game menu
      bool spawnGameMenu = false;
      // Pop entries until one is still alive and visible; destroyed or hidden panels left in the
      // stack are discarded along the way. Only when the stack runs dry does Escape fall through
      // to the game menu, and only in GameWorld mode.
      while(true) {
        if(_escapePanelList.Count == 0) {
          spawnGameMenu = true;
          break;
        }

        UIWindowPanel window = _escapePanelList.Pop();
        if(window != null && !window.Destroyed && window.Visible) {
          UIWindowPanel entityWin = _activeEntityWin == null || _activeEntityWin.WinGO == null ? null : _activeEntityWin.WinGO.GetComponent<UIWindowPanel>();
          if(entityWin != null && window == entityWin) {
            // if the window we're closing is the active entity window. this triggers the code to
            // set the selected entity to nothing, and close all the windows
            MF.Core.GM.SelectionMgr.SetSelectedClickEntity(null);
          }
          else if(window.DestroyOnEscape) {
            window.Destroy();
          } else {
            window.Hide();
          }
          break;
        }
      }

      if(spawnGameMenu && Singleton<GameManager>.Instance.Mode == GameMode.GameWorld) {
        SpawnWindow("ui_gamemenu");
      }
    }

    // Hiding the whole canvas is allowed only in GameWorld mode.
    if(Singleton<GameManager>.Instance.InputMgr.GetButtonUp("ink_toggleui") && Singleton<GameManager>.Instance.Mode == GameMode.GameWorld) {
      _mainCanvas.enabled = !_mainCanvas.enabled;
    }
  }

  // TOOLTIP code ==========================================================
  // clear the tooltip
  public bool SetTooltipData(TooltipData data) {
    // Only one tooltip exists at a time; any previous one is destroyed before the new one is
    // built.
    if(_uiTooltipGO != null) {
      GameObject.Destroy(_uiTooltipGO);
      _uiTooltipGO = null;
    }

    if(data != null && data.Type != ToolTipType.NONE) {

      // determine window tooltip to get
      string tooltipName = string.Empty;
      switch(data.Type) {
        case ToolTipType.SimpleText:
          tooltipName = "UITooltipSimpleText";
          break;
        case ToolTipType.Attribute:
          tooltipName = "UITooltipAttribute";
          break;
        case ToolTipType.WordWrap:
          tooltipName = "UITooltipWordwrapText";
          break;
        case ToolTipType.WordWrapWide:
          tooltipName = "UITooltipWordwrapTextWide";
          break;
      }
      // lets find the window
      for(int i = 0; i < _tooltipPrefabs.Length; i++) {
        if(_tooltipPrefabs[i].name == tooltipName) {
          _uiTooltipGO = GameObject.Instantiate(_tooltipPrefabs[i]);
          _uiTooltipGO.transform.SetParent(_tooltipContainer.transform, false);

          // place tooltip at the mouse until SetTooltipPosition is called
          RectTransform rectTransform = _uiTooltipGO.GetComponent<RectTransform>();
          rectTransform.position = Input.mousePosition;
          
          ITooltip tt = _uiTooltipGO.GetComponent<ITooltip>();
          if(tt != null) {
            tt.SetToolTipData(data);
            // Binding the UI back onto the data lets later Text assignments update the visible
            // tooltip.
            data.ToolTipUI = tt;  // so we can dynamically update the UI...
            Singleton<GameManager>.Instance.StartCoroutine(SetTooltipPosition());
          } else {
            GameObject.Destroy(_uiTooltipGO);
            _uiTooltipGO = null;
          }
          // Returns true once a matching prefab is found, even when it lacks ITooltip and is
          // removed again. False means null data, NONE, or no prefab of the mapped name.
          return true;
        }
      }
    }
    return false;  // an error occured
  }

  // need to make a tooltip that floats above the mouse...
  IEnumerator SetTooltipPosition() {
    if(_uiTooltipGO == null) {
      yield break;
    }

    // disable UI component(s) for Tooltip(s)
    RectTransform rectTransform = _uiTooltipGO.GetComponent<RectTransform>();
    CanvasGroup cg = _uiTooltipGO.GetComponent<CanvasGroup>();
    if(cg != null) {
      cg.alpha = 0;
    }

    // Wait one frame and then for end of frame so layout has given the tooltip its real size
    // before sizeDelta is read. Alpha stays 0 meanwhile, so it never flashes at the raw mouse
    // position.
    yield return null;
    yield return new WaitForEndOfFrame();

    if(_uiTooltipGO == null || rectTransform == null) {
      yield break;
    }

    // It should not spawn too right or too left..
    // it should never overlap the mouse

    // lets assume it gets centered above the mouse right now
    Vector2 pos = rectTransform.anchoredPosition;
    Vector2 size = rectTransform.sizeDelta;

    Rect canvasDimensions = _mainCanvas.GetComponent<RectTransform>().rect;

    // Centre the tooltip horizontally on the anchor and lift it by its height plus 10. For
    // example, pos (400, -300) and size (200, 50) give (300, -240). X is then kept at least 5 from
    // either canvas edge.
    Vector2 mouseTTPos = new Vector3(pos.x - (size.x * 0.5f), pos.y + (size.y + 10), 0);
    // clamp x for overflow
    if(mouseTTPos.x < 5) {
      mouseTTPos.x = 5;
    } else if((mouseTTPos.x + size.x) > canvasDimensions.width - 5) {
      mouseTTPos.x = canvasDimensions.width - (size.x + 5);
    }
    // A positive y is treated as off the top, so the tooltip drops to 20 below the anchor instead.
    if(mouseTTPos.y > 0) {
      mouseTTPos.y = pos.y - 20;
    }
    rectTransform.anchoredPosition = mouseTTPos;
    // enable UI component(s) for Tooltip(s)
    if(cg != null) {
      // Fades in at 16 per unit of DeltaTimeRaw, so it is fully opaque once about 0.0625 has
      // elapsed. The loop also ends if the CanvasGroup is destroyed mid-fade.
      while(cg != null && cg.alpha < 1f) {
        cg.alpha += MF.Core.GM.TimeMgr.DeltaTimeRaw * 16;
        yield return null;
      }
    }
    yield break;
  }

  public void ClampToWindow(RectTransform rectTransform) {
    Vector3 pos = rectTransform.position;

    Vector2 size = rectTransform.sizeDelta;

    // Left uses the pivot but right assumes a centred pivot. For a centred pivot, size 200 at x =
    // 50, left is -50 and x moves to 100. When both sides overflow, only the left is corrected.
    float left = pos.x - (size.x * rectTransform.pivot.x);
    float right = pos.x + (size.x * 0.5f);

    if(left < 0) {
      pos.x += Mathf.Abs(left);
    } else if(right > Screen.width) {
      pos.x -= (right - Screen.width);
    }
    rectTransform.position = pos;
  }

  // destroys the active entity window
  public void HideActiveEntityWindow(GameEntity entity) {
    if(_selectedGameData == entity) {
      DestroyActiveEntityWindow();
    }
  }
  
  public void DestroyActiveEntityWindow() {
    if(_activeEntityWin.WinGO != null) {
      UIWindowPanel uiPanel = _activeEntityWin.WinGO.GetComponent<UIWindowPanel>();
      // Listeners run before Hide, so they still see the window as it was. The window is hidden,
      // not destroyed.
      if(CBActiveEntityWinDestroyed != null) {
        CBActiveEntityWinDestroyed(_activeEntityWin.Name, _activeEntityWin.WinGO);
      }
      if(uiPanel != null) {
        uiPanel.Hide();
      }
      _activeEntityWin.WinGO = null;
    }
    if(MF.Core.GM.CameraMgr != null) {
      MF.Core.GM.CameraMgr.TrackObject = null;
    }
    if(_selectedGameData != null) {
      _selectedGameData = null;
    }
  }

  private void OnActiveEntityDestroyed(GameData entity) {
    if(entity == _selectedGameData) {
      DestroyActiveEntityWindow();
    }
  }

  /// <summary>
  /// Determines the appropiate windows to spawn for the specific GameData type.
  /// If entity is different than the one previously shown, clear the active player
  /// windows and display those associated with the newly selected game entity.
  /// </summary>
  public void ShowInfoPanelFor(GameData data) {
    

    if(data == null || data.Destroyed) {
      if(_activeEntityWin.WinGO != null) {
        DestroyActiveEntityWindow();
      }
      MF.Core.GM.CameraMgr.TrackObject = null;
      return; // be safe, we're returning..
    }

    // Get the new GameData window to use
    string actualWinUI = "ui_entitywindowV2";

    GDUITab openTabData = null;

    // before we switch objects, look inside for any open tabs and store that info
    if(_activeEntityWin != null) {
      if(_activeEntityWin.WinGO != null) {
        UISectionPanelTabbed sectionPanelTab = _activeEntityWin.WinGO.GetComponent<UISectionPanelTabbed>();
        if(sectionPanelTab != null) {
          openTabData = sectionPanelTab.SelectedTab.TabData;
        }
      }

      // if we're re-selecting the same object, just return
      if(_activeEntityWin.WinGO != null && _selectedGameData == data) {
        MF.Core.GM.CameraMgr.TrackObject = _selectedGameData as GameEntity;
        return;
      } else {
        DestroyActiveEntityWindow();
      }
    }

    _activeEntityWin.WinGO = SpawnWindow(actualWinUI); 
    
    // update window data
    if(_activeEntityWin.WinGO != null) {
      _activeEntityWin.Name = actualWinUI;
      _selectedGameData = data;
      UIWindowPanel win = _activeEntityWin.WinGO.GetComponent<UIWindowPanel>();
      if(win != null) {
        win.Init();
      }

      IGameDataInfoWindow entityWindow = _activeEntityWin.WinGO.GetComponent<IGameDataInfoWindow>();
      if(entityWindow != null) {
        entityWindow.SetEntity(data);
      }

      // re-open tab data that was stored, if any
      if(openTabData != null) {
        // The tab is restored only when the window's UIWindowPanel component is itself a
        // UISectionPanelTabbed.
        UISectionPanelTabbed sectionPanelTab = win as UISectionPanelTabbed;
        if(sectionPanelTab != null) {
          sectionPanelTab.GoToTab(openTabData);
        }
      }
    }

    // call listeners so UI-related stuff can be hooked up (3d binders, etc )
    if(CBActiveEntityWinSpawned != null) {
      // Listeners are called even when SpawnWindow returned null, in which case they receive a
      // null GameObject.
      CBActiveEntityWinSpawned(actualWinUI, _activeEntityWin.WinGO);
    }

    // Zones, rooms and other non-entity data give null here, so the camera stops tracking.
    MF.Core.GM.CameraMgr.TrackObject = _selectedGameData as GameEntity;
  }

  private void OnSelectionChange(GameEntity entity) {
    // a floor in a painted zone opens the zone's window, as a floor in a room opens the room's
    GDZone zone = entity is EFloor ? MF.Core.GM.ZonesMgr.ZoneAt(entity.PrimaryCell) : null;
    if(zone != null) {
      // The click selection is cleared before the zone window is shown. Any teardown caused by
      // clearing therefore happens before the new window spawns, not after it.
      MF.Core.GM.SelectionMgr.SetSelectedClickEntity(null);
      ShowInfoPanelFor(zone);
      return;
    }
    if(entity is EFloor) {
      GDRoom room = MF.Core.GM.RoomMgr.GetRoomAtCell(entity.PrimaryCell);
      if(room != null) {
        MF.Core.GM.SelectionMgr.SetSelectedClickEntity(null);
        ShowInfoPanelFor(room);
      } else {
        ShowInfoPanelFor(entity);
      }
    }else {
      ShowInfoPanelFor(entity);
    }
  }

  public UIWinOKCancel SpawnOKCancelWin(string infoText, UIWinOKCancel.EWinOkCancelMode mode = UIWinOKCancel.EWinOkCancelMode.OK) {
    // Only one confirm window may exist at a time. The reference is cleared in
    // OnModalConfirmWinHide, which unblocks both this method and SpawnWindow.
    if(_modalConfirmWin != null) {
      return null; // already one spawned
    }

    // Spawn the window and get it's data
    GameObject go = this.SpawnWindow("ui_winokcancel");
    _modalConfirmWin = go.GetComponent<UIWinOKCancel>();
    _modalConfirmWin.InfoText.text = infoText;
    _modalConfirmWin.SetMode(mode); // ok & cancel mode
    _modalConfirmWin.Show();
    _modalConfirmWin.CBWindowHide += OnModalConfirmWinHide;
    return _modalConfirmWin;
  }

  private void OnModalConfirmWinHide(UIWindowPanel win) {
    _modalConfirmWin.CBWindowHide -= OnModalConfirmWinHide;
    _modalConfirmWin = null;
  }

  public bool IsModalWindowOpen {
    get {
      // Looks only at the top of the escape stack, so a modal window lower down does not count.
      return _escapePanelList.Count > 0 ? _escapePanelList.Peek().ModalWindow : false;
    }
  }

  // spawn a pop icon that goes up into the air and shrinks away (+1 flowers icon, etc)
  public void SpawnPopIcon(Sprite icon, GameEntity entity) {
    if(icon == null || entity == null) {
      return; // invalid params
    }

    GameObject obj = UnityEngine.Object.Instantiate(Singleton<GameManager>.Instance.GameDataDB.GetResource<GameObject>("UI/UIColonistPopIcon"));
    obj.transform.SetParent(Singleton<GameManager>.Instance.UIMgr.MainCanvas.transform);
    obj.transform.SetAsFirstSibling();
    UIColonistPopIcon popIcon = obj.GetComponent<UIColonistPopIcon>();
    popIcon.SetData(icon, entity);
  }

  public void PushNotification(string notificationID, Action<GDNotifyEvent, UIHUDNoticeButton> clickCallback = null, params object[] args) {
    PushNotification(notificationID, null, clickCallback, args);
  }

  public void PushNotification(string notificationID, Sprite noticeIcon, Action<GDNotifyEvent, UIHUDNoticeButton> clickCallback, params object[] args) {
    GDNotifyEvent noticeEventData = MF.Core.GM.DB.FindDataByType<GDNotifyEvent>(notificationID, true);
    if(noticeEventData == null) {
      Debug.Log(this + " :: Error Pushing Notice '" + notificationID + "'. Notice Data Not Found!");
      return;
    }
    // Cooldown is checked before the Unique check. The last-shown time is recorded only after a
    // successful push and only when RepeatTime > 0.
    if(!ShouldShowNotification(noticeEventData)) {
      // the notification can't be shown right now because of repeat / timer flags
      return;
    }
    // we have this panel already...
    if(_noticePanel == null || _noticePanel.gameObject == null) {
      _noticePanel = GameObject.FindObjectOfType<UIHUDNoticePanel>();
    }
    if(_noticePanel == null) {
      Debug.LogError("Missing UIHUDNotifications");
      return;
    }
    // check to see if we already have a notice of this type on screen at the moment...
    if(noticeEventData.Unique && _noticePanel.IsNotifyEventVisible(noticeEventData.Name)) {
      Debug.Log("Notice Data is marked as unique. Trying to push another notice while one is still active.");
      return;
    }
    UIEventNotification eventNotice = new UIEventNotification(noticeEventData, noticeIcon, clickCallback, args);
    _noticePanel.PushNotification(eventNotice);
    // track the time that this event was last shown
    if(noticeEventData.RepeatTime > 0) {
      _noticeLastShownTimes[noticeEventData.Name] = MF.Core.GM.TimeMgr.TotalTimeSecondsRaw;
    }
  }

  public void KillNotice(string notificationID) {
    if(_noticePanel == null || _noticePanel.gameObject == null) {
      _noticePanel = GameObject.FindObjectOfType<UIHUDNoticePanel>();
    }
    if(_noticePanel != null) {
      _noticePanel.RemoveNotice(notificationID);
    }
  }

  private bool ShouldShowNotification(GDNotifyEvent noticeEventData) {
    if(_noticeLastShownTimes.ContainsKey(noticeEventData.Name) && noticeEventData.RepeatTime > 0) {
      // With RepeatTime 30 and a last show at 100, the notice is suppressed until 130. At exactly
      // 130 it shows again.
      float endTime = _noticeLastShownTimes[noticeEventData.Name] + noticeEventData.RepeatTime;
      if(endTime > MF.Core.GM.TimeMgr.TotalTimeSecondsRaw) {
        // this notice is still on repeat cooldown...
        return false;
      }
    }
    return true;
  }

  public void SpawnTipPopup(string tipId) {
    if(MF.Core.GM.GameFacts.HasFact(GLookup.FACTID_HIDEALLTIPS) && MF.Core.GM.GameFacts.GetValue<bool>(GLookup.FACTID_HIDEALLTIPS)) {
      return;
    }

    // if the tip has already been shown, don't do it again.
    string factKey = GLookup.FACTID_PREFIX_SHOWNTIP + "." + tipId;
    if(MF.Core.GM.GameFacts.HasFact(factKey) && MF.Core.GM.GameFacts.GetValue<bool>(factKey)) {
      return;
    }

    // Find the tip data
    GDPopupTip tipData = MF.Core.GM.DB.FindDataByType<GDPopupTip>(tipId, false);
    if(tipData == null) {
      Debug.LogError(this + " :: Error spawning popup tip. Missing Tip Data For: " + tipId);
      return;
    }

    GameObject win = SpawnWindow("ui_tipwindow");
    if(win == null) {
      return;
    }

    // The tip is marked as shown only after its window spawned. A spawn blocked by an open confirm
    // leaves the tip eligible for later.
    MF.Core.GM.GameFacts.AddOrUpdateValue(factKey, true);

    UIWinTipPopup tipWindow = win.GetComponent<UIWinTipPopup>();
    tipWindow.SetTipData(tipData);
  }

  public void SetSkipAllTipPopups(bool value) {
    MF.Core.GM.GameFacts.AddOrUpdateValue(GLookup.FACTID_HIDEALLTIPS, value);
  }

  /// <summary>
  /// from the UIManager we can spawn:
  /// 1. A Window - this is the window that the user interacts with to modify the selected object
  /// </summary>
  public GameObject SpawnWindow(string uiName) {
    // No window of any kind spawns while an OK/Cancel confirm is open. Callers such as
    // ShowInfoPanelFor, SpawnStory, SpawnTipPopup and the Escape game menu must cope with a null
    // return.
    if(_modalConfirmWin != null) {
      return null;
    }

    if(!string.IsNullOrEmpty(uiName)) {
      for(int i = 0; i < _winPrefabs.Length; i ++) {
        if(_winPrefabs[i].name == uiName) {
          // create the window
          GameObject obj = GameObject.Instantiate(_winPrefabs[i]);

          UIWindowPanel panel = obj.GetComponent<UIWindowPanel>();

          // SET MODAL GO - the parent should be a modal object that's spawned
          // any root canvas element can be modal if we use widescreen overlays, overlays that don't
          // take up 16x9 like everything else we do.
          if(panel != null) {
            // Modal windows get their own background instance under the window container, and the
            // window is parented inside it. Non-modal windows go straight into the container.
            panel.ModalGO = panel.ModalWindow ? GameObject.Instantiate(_modalPrefab, _winContainer.transform) : null;
          }

          // begin application of modal if any
          if(panel != null && panel.ModalGO != null) {
            // set parent and assign to window
            obj.transform.SetParent(panel.ModalGO.transform, false);
            panel.ModalGO = panel.ModalGO;
          } else {
            obj.transform.SetParent(_winContainer.transform, false);
          }
          // Only Escapable panels enter the escape stack, so other windows ignore Escape.
          RegisterEscapeWindow(panel);
          return obj;
        }
      }
    }
    return null;
  }

  /// <summary> Spin up the story player </summary>
  public GDStory SpawnStory(string storyID, Enums.EStoryType storyType, object storySource = null, List<GameData> actionTargets = null) {
    GDStory story = MF.Core.GM.DB.GetInstanceOf<GDStory>(storyID, -1, false);
    if(story == null) {
      Debug.LogError(String.Format("{0} :: Error Spawning Story '{1}'. Story not found.", this, storyID));
      return null;
    }
    // EStoryType.None accepts a story of any scope.
    if(storyType != Enums.EStoryType.None && story.Scope != storyType) {
      Debug.LogError(String.Format("{0} :: Error Spawning Story '{1}'. Story scope doesn't match expected type.", this, storyID));
      return null;
    }
    if(storySource != null) {
      story.SetSource(storySource);
    }
    if(actionTargets != null) {
      story.SetActionTargets(actionTargets);
    }
    GameObject go = SpawnWindow("ui_storyplayer2");
    if(go == null) {
      Debug.LogError(String.Format("{0} :: Error Spawning Story '{1}'. Story player window could not be spawned.", this, storyID));
      return null;
    }
    UIWinStoryPlayer storyPlayer = go.GetComponent<UIWinStoryPlayer>();
    storyPlayer.Init(story);
    // pause the game when we spawn the story
    MF.Core.GM.TimeMgr.GameSpeedMode = EGameSpeedMode.Paused;
    return story;
  }

  // get the type of a section in the win panel code
  public Type[] GetSectionClassTypesForTab(string tabId) {
    // Scans every type in UISectionContainer's assembly on each call. Subclasses declared in other
    // assemblies are not found, and the result is empty when none match.
    Type[] items = typeof(UISectionContainer).Assembly.GetTypes().
                        Where(t => t.IsClass && t.IsSubclassOf(typeof(UISectionContainer)) &&
                              t.GetCustomAttributes(true).Any(a => a is UITabID && ((UITabID)a).TabId == tabId)).ToArray();
    return items;
  }

  public List<string> GetTabIDFromClassAttributes(Type t) {
    if(!t.IsSubclassOf(typeof(UISectionContainer))) {
      return new List<string>();
    }

    // A class may carry several UITabID attributes, so several ids can come back.
    return t.GetCustomAttributes(true).Where(a => a is UITabID).Select(a => ((UITabID)a).TabId).ToList();
  }
  
  // get the type of a section in the win panel code
  public Type[] GetSectionClassTypesForPanel(string panelId) {
    Type[] items = typeof(UISectionContainer).Assembly.GetTypes().
                        Where(t => t.IsClass && t.IsSubclassOf(typeof(UISectionContainer)) &&
                              t.GetCustomAttributes(true).Any(a => a is UIWinPanelID && ((UIWinPanelID)a).PanelId == panelId)).ToArray();
    return items;
  }

  // Get the prefab path of a specific object
  public string GetSectionPrefabPath(Type t) {
    if(!t.IsSubclassOf(typeof(UISectionContainer))) {
      return null;
    }

    // Only the first UISectionPrefab attribute is used; null when there is none.
    UISectionPrefab attr = t.GetCustomAttributes(true).Where(a => a is UISectionPrefab).FirstOrDefault() as UISectionPrefab;
    return attr == null ? null : attr.PrefabPath;
  }

  public void RegisterEscapeWindow(UIWindowPanel panel) {
    if(panel != null && panel.Escapable) {
      _escapePanelList.Push(panel);
      panel.CBWindowDestroyed += OnEscapePanelDestroyed;
    }
  }

  public void UnregisterEscapeWindow(UIWindowPanel panel) {
    panel.CBWindowDestroyed -= OnEscapePanelDestroyed;
    // we never knew you, forget you ever existed...
    _escapePanelList.Remove(panel);
  }

  private void OnEscapePanelDestroyed(UIWindowPanel winPanel) {
    // Only the top entry is popped. A destroyed panel deeper in the stack stays there until the
    // Escape loop skips it by its Destroyed flag.
    if(_escapePanelList.Count > 0 && _escapePanelList.Peek() == winPanel) {
      _escapePanelList.Pop();
    }
  }

  public Sprite GetSprite(string collectionID, string spriteID) {
    // The first collection whose name matches is used, even if a later one with the same name has
    // the sprite.
    foreach(SpriteCollection collection in _spriteCollections) {
      if(collection.name == collectionID) {
        Sprite sprite = collection.GetSprite(spriteID);
        return sprite == null ? _missingSpriteIcon : collection.GetSprite(spriteID);
      }
    }
    return _missingSpriteIcon;
  }

  public void AddEntityHoverIcon(GameEntity entity, string hoverIconID) {
    if(entity == null) {
      return;
    }
    
    // Each entity has at most one icon group, found by reference; further icons are added to it.
    UIEntityHoverIconGroup hoverIcon = FindEntityHoverIconGroup(entity);
    if(hoverIcon == null) {
      GameObject prefab = Singleton<GameManager>.Instance.GameDataDB.GetResource<GameObject>("UI/UIEntityHoverIconGroup");
      GameObject go = GameObject.Instantiate<GameObject>(prefab, _hoverIconContainer.transform);
      hoverIcon = go.GetComponent<UIEntityHoverIconGroup>();
      _entityHoverIcons.Add(hoverIcon);
    }
    hoverIcon.AddHoverIcon(entity, hoverIconID);
  }

  public void RemoveEntityHoverIcon(GameEntity entity, string hoverIconID) {
    UIEntityHoverIconGroup hoverIcon = FindEntityHoverIconGroup(entity);
    if(hoverIcon == null) {
      return;
    }
    hoverIcon.RemoveHoverIcon(hoverIconID);
  }

  public void RemoveEntityHoverIconGroup(GameEntity entity) {
    UIEntityHoverIconGroup hoverIcon = FindEntityHoverIconGroup(entity);
    if(hoverIcon != null) {
      _entityHoverIcons.Remove(hoverIcon);
    }
  }

  private UIEntityHoverIconGroup FindEntityHoverIconGroup(GameEntity entity) {
    foreach(UIEntityHoverIconGroup group in _entityHoverIcons) {
      if(group.EntityToTrack == entity) {
        return group;
      }
    }
    return null;
  }

  // ------------ Save Data --------------
  public string XmlId() {
    return "mgr_ui";
  }


  public void OnSaveGame(XmlWriter writer) {
    // need to save -- UIHUDInventory
    UIHUDInventory invHUD = GameObject.FindObjectOfType<UIHUDInventory>();
    if(invHUD != null) {
      invHUD.OnSaveGame(writer);
    }
  }

  public void OnLoadGame(XmlNode node) {
    UIHUDInventory invHUD = GameObject.FindObjectOfType<UIHUDInventory>();
    if(invHUD != null) {
      // The HUD's root node may sit at any depth under this manager's node.
      XmlNode invHUDNode = node.SelectSingleNode("descendant::" + invHUD.RootNodeID());
      if(invHUDNode != null) {
        invHUD.OnLoadGame(invHUDNode);
      }
    }
  }
}
