/*
 * Drives the main in-game HUD: build category buttons, power, water and research meters, discovery
 * counter, game-speed toggles, overlay toggles, FPS readout and entity hover info. Start builds
 * the buttons, subscribes to manager events and fills each meter once, and OnDestroy removes those
 * subscriptions. Event handlers redraw a meter or counter when its source changes, while OnUpdate
 * polls keys each frame in GameWorld mode to open the management screen and to cycle the
 * deconstruct, mining and build menus. The mining, deconstruct and build-queue handlers hide the
 * build menu and the other filters before showing their own window, and the management and
 * build-queue windows are spawned only on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using GM = MF.Core.GM;

public class UIGameHUD : UIWindowPanel
{
    public GameObject BuildBtnsContentArea;
    public GameObject BuildBtnPrefab;
    /// <summary>
    /// Filled by CreateBuildButtons in GameDataDB order, minus skipped categories; the
    /// build-category key cycles through the buttons in this order.
    /// </summary>
    List<UIHUDButton> _buildCategoryButtons;
    public UIHUDBuildMenu BuildMenuPanel;
    public UnityEngine.UI.Image FacilityButtonsBackground;

    [Header("Time Display")]
    public UICircleProgress TimeProgress;
    public UnityEngine.UI.Text DayText;
    public UnityEngine.UI.Text TimeText;

    [Header("Utilities")]
    public UISectionItemProgress PowerMeter;
    public UISectionItemProgress WaterMeter;
    public UISectionItemProgress ResearchMeter;
    public UIHUDButton ResearchBtn;
    public UIHUDButton DiscoveriesBtn;

    [Header("Game Speed")]
    public UnityEngine.UI.ToggleGroup GameSpeedToggleGroup;
    public UnityEngine.UI.Toggle SpeedPause;
    public UnityEngine.UI.Toggle SpeedNormal;
    public UnityEngine.UI.Toggle SpeedFast;
    public UnityEngine.UI.Toggle SpeedHyper;
    
    [Header("Entity Info")]
    public UIHUDEntityHoverInfo EntityHoverInfo;

    [Header("SelectionFilters")]
    public UIHUDMiningFilter MiningFilterWin;
    public UIHUDDeconstructFilter DeconstructFilterWin;

    [Header("Overlay Toggle Data")]
    public UnityEngine.UI.ToggleGroup OverlayToggleGroup;
    public UISectionItemToggle OverlayTogglePower;
    public UISectionItemToggle OverlayToggleWater;
    public UISectionItemToggle OverlayToggleDecor;
    public UISectionItemToggle OverlayToggleRoomAreas;

    [Header("Minimap")]
    public UIFacilityMinimap MinimapController;

    public UnityEngine.UI.Text FPSText;
    /// <summary>
    /// Number of frames averaged before the FPS text is rewritten.
    /// </summary>
    int fpsCounterMax = 10;
    /// <summary>
    /// Frames sampled since the last FPS display.
    /// </summary>
    int fpsCounter;
    /// <summary>
    /// Running sum of per-frame 1/deltaTime values, divided by fpsCounterMax when shown.
    /// </summary>
    float fps;

    /// <summary>
    /// Null until UIFacilityManagement is first read; while null, OnUpdate ignores the
    /// management-screen key.
    /// </summary>
    UIWinManagementInterface _managementWin;
    /// <summary>
    /// Spawned on the first build-queue click; other handlers hide it only once it exists.
    /// </summary>
    UIWindowPanel _buildQueueWin;

    /// <summary>
    /// Invoked with the new management window right after it is initialised and its open and close
    /// callbacks are hooked.
    /// </summary>
    public Action<UIWinManagementInterface> CBFacilityManagementUICreated;

    void Start()
    {
        // Must exist before CreateBuildButtons, which clears and fills it.
        _buildCategoryButtons = new List<UIHUDButton>();

        // Starting hidden leaves no active category, so the first category-cycle key press opens
        // the first button's category.
        BuildMenuPanel.Hide();

        CreateBuildButtons();

        GM.DebugMgr.CBDebugModeChange += OnDebugModeChanged;
        GM.TimeMgr.OnGameSpeedModeChanged += OnGameSpeedModeChange;

        GM.CameraMgr.CBModeChanged += OnCameraModeChanged;

        GM.WorldMgr.ColonyUtils.CBTotalConsumptionChanged += OnResConsumptionChanged;
        GM.WorldMgr.ColonyUtils.CBTotalOutputChanged += OnResOutputChanged;

        GM.PowerMgr.CBPowerLevelsChanged += OnPowerLevelsChanged;

        GM.ResearchMgr.OnActiveResearchChanged += OnResearchProjectChanged;
        GM.ResearchMgr.OnResearchComplete += OnResearchComplete;
        GM.ResearchMgr.OnResearchPerformed += OnReseachPerformed;

        GM.ResearchMgr.CBAvailableResearchCountChanged += OnAvailableResearchCountChanged;

        GM.DiscoveryMgr.CBItemDiscovered += OnItemDiscovered;
        GM.DiscoveryMgr.CBItemNoLongerNew += OnItemNoLongerNew;

        ResearchMeter.TooltipData.Type = ToolTipType.WordWrap;
        ResearchMeter.SetColor(GenUtil.HexStrToColor("1DE1D9"));
        UpdateResearchMeter();

        // Primes the speed toggles from the current mode, since the subscription above only
        // reports later changes.
        OnGameSpeedModeChange(GM.TimeMgr.GameSpeedMode);

        PowerMeter.SetColor(GColors.PowerMeter);
        UpdatePowerMeter();
        PowerMeter.TooltipData.Type = ToolTipType.WordWrap;
        // The key comes from the lowercased enum name, giving "uirestype.power.tt", and is filled
        // with created, stored and consumed wattage.
        string ttKey = string.Format("uirestype.{0}.tt", Enums.EResourceType.Power.ToString().ToLower());
        PowerMeter.TooltipData.Text = ExtString.Translate(ttKey, ExtNumber.PowerToWattageFormat(GM.PowerMgr.TotalPowerCreated), ExtNumber.PowerToWattageFormat(GM.PowerMgr.TotalPowerStored), ExtNumber.PowerToWattageFormat(GM.PowerMgr.TotalPowerConsumed));


        WaterMeter.SetColor(GColors.WaterMeter);
        UpdateResourceMeter(WaterMeter, Enums.EResourceType.Water);
        WaterMeter.TooltipData.Type = ToolTipType.WordWrap;
        WaterMeter.TooltipData.Text = ExtString.Translate(string.Format("uirestype.{0}.tt", Enums.EResourceType.Water.ToString().ToLower()));

        // All four overlay toggles share one handler, which tells them apart by reference.
        OverlayTogglePower.Init();
        OverlayTogglePower.OnValueChanged += OnOverlayToggleValueChanged;

        OverlayToggleWater.Init();
        OverlayToggleWater.OnValueChanged += OnOverlayToggleValueChanged;

        OverlayToggleDecor.Init();
        OverlayToggleDecor.OnValueChanged += OnOverlayToggleValueChanged;

        OverlayToggleRoomAreas.Init();
        OverlayToggleRoomAreas.OnValueChanged += OnOverlayToggleValueChanged;

        // -- Start up visibilities
        FacilityButtonsBackground.gameObject.SetActive(false);

        // Stays hidden until OnDebugModeChanged turns it on with debug mode.
        FPSText.gameObject.SetActive(false);

        Show();
    }
    void OnDestroy()
    {
        // Manager unsubscriptions and overlay teardown run only while the GameManager instance
        // still exists.
        if (Singleton<GameManager>.Instance != null)
        {
            Singleton<GameManager>.Instance.DebugMgr.CBDebugModeChange -= OnDebugModeChanged;

            if (Singleton<GameManager>.Instance.TimeMgr != null)
            {
                Singleton<GameManager>.Instance.TimeMgr.OnGameSpeedModeChanged -= OnGameSpeedModeChange;
            }

            GM.WorldMgr.ColonyUtils.CBTotalConsumptionChanged -= OnResConsumptionChanged;
            GM.WorldMgr.ColonyUtils.CBTotalOutputChanged -= OnResOutputChanged;

            GM.ResearchMgr.OnActiveResearchChanged -= OnResearchProjectChanged;
            GM.ResearchMgr.OnResearchComplete -= OnResearchComplete;
            GM.ResearchMgr.OnResearchPerformed -= OnReseachPerformed;
            GM.ResearchMgr.CBAvailableResearchCountChanged -= OnAvailableResearchCountChanged;

            GM.PowerMgr.CBPowerLevelsChanged -= OnPowerLevelsChanged;

            GM.CameraMgr.CBModeChanged -= OnCameraModeChanged;

            GM.DiscoveryMgr.CBItemDiscovered -= OnItemDiscovered;
            GM.DiscoveryMgr.CBItemNoLongerNew -= OnItemNoLongerNew;

            OverlayTogglePower.Destroy();
            OverlayToggleWater.Destroy();
            OverlayToggleDecor.Destroy();
            OverlayToggleRoomAreas.Destroy();
        }

        CBFacilityManagementUICreated = null;

        // Window callbacks are detached only if the management window was ever spawned.
        if (_managementWin != null)
        {
            _managementWin.CBCloseComplete -= OnManagementWinClosed;
            _managementWin.CBOpenComplete -= OnManagementWinOpened;
        }

        BuildMenuPanel.Destroy();
    }
    void OnManagementWinClosed(UIWinManagementInterface obj)
    {
        FacilityButtonsBackground.gameObject.SetActive(false);
    }
    void OnManagementWinOpened(UIWinManagementInterface obj)
    {
        FacilityButtonsBackground.gameObject.SetActive(true);
    }
    void OnAvailableResearchCountChanged(int count)
    {
        ResearchBtn.SetCounterNum(count);
    }
    void OnItemDiscovered(GDDiscoveryItem discovery)
    {
        UpdateDiscoveryCounter();
    }
    void OnItemNoLongerNew(GDDiscoveryItem obj)
    {
        UpdateDiscoveryCounter();
    }
    /// <summary>
    /// Recounts from scratch on every discovery event, summing items flagged IsNew across all
    /// discovery groups, and shows the total on the discoveries button.
    /// </summary>
    void UpdateDiscoveryCounter()
    {
        int num = 0;

        foreach (GDDiscoveryGroup group in GM.DiscoveryMgr.DiscoveryGroups)
        {
            List<GDDiscoveryItem> items = GM.DiscoveryMgr.GetDiscoveryItemsInGroup(group);

            foreach (GDDiscoveryItem item in items)
            {
                if (item.IsNew)
                {
                    num++;
                }
            }
        }

        DiscoveriesBtn.SetCounterNum(num);
    }
    /// <summary>
    /// Reading this property spawns the management window on first access, so every caller gets a
    /// ready window.
    /// </summary>
    public UIWinManagementInterface UIFacilityManagement
    {
        get
        {
            if (_managementWin == null)
            {
                SpawnManagementWin();
            }

            return _managementWin;
        }
    }
    /// <summary>
    /// Spawns the window by key, takes the component from its children, initialises it and hooks
    /// open and close so FacilityButtonsBackground is visible only while the window is open;
    /// listeners are told last, once the window is ready.
    /// </summary>
    void SpawnManagementWin()
    {
        GameObject panelGo = GM.UIMgr.SpawnWindow("ui_facilitymanagement");
        _managementWin = panelGo.GetComponentInChildren<UIWinManagementInterface>();
        _managementWin.Init();
        _managementWin.CBCloseComplete += OnManagementWinClosed;
        _managementWin.CBOpenComplete += OnManagementWinOpened;

        if (CBFacilityManagementUICreated != null)
        {
            CBFacilityManagementUICreated(_managementWin);
        }
    }
    /// <summary>
    /// Only the water meter is redrawn from here; the power meter is refreshed through
    /// OnPowerLevelsChanged.
    /// </summary>
    void OnResOutputChanged(ColonyUtilities ColonyUtils, Enums.EResourceType ResourceType, int Value)
    {
        if (ResourceType == Enums.EResourceType.Power)
        {
        }

        if (ResourceType == Enums.EResourceType.Water)
        {
            UpdateResourceMeter(WaterMeter, Enums.EResourceType.Water);
        }
    }
    void OnResConsumptionChanged(ColonyUtilities ColonyUtils, Enums.EResourceType ResourceType, int Value)
    {
        if (ResourceType == Enums.EResourceType.Power)
        {
        }

        if (ResourceType == Enums.EResourceType.Water)
        {
            UpdateResourceMeter(WaterMeter, Enums.EResourceType.Water);
        }
    }
    /// <summary>
    /// Buttons are rebuilt because categories flagged debug_only appear only while debug mode is
    /// on.
    /// </summary>
    void OnDebugModeChanged(bool debug)
    {
        CreateBuildButtons();
        FPSText.gameObject.SetActive(debug);
    }
    /// <summary>
    /// Mirrors the time manager's speed mode onto its toggle; modes not listed leave the toggles
    /// unchanged.
    /// </summary>
    void OnGameSpeedModeChange(EGameSpeedMode mode)
    {
        switch (mode)
        {
            case EGameSpeedMode.Paused:
                SpeedPause.isOn = true;
                break;
            case EGameSpeedMode.Normal:
                SpeedNormal.isOn = true;
                break;
            case EGameSpeedMode.Fast:
                SpeedFast.isOn = true;
                break;
            case EGameSpeedMode.Hyper:
                SpeedHyper.isOn = true;
                break;
        }
    }
    void OnDaySecondsChanged(float seconds)
    {
        if (TimeText == null) return;
    }
    void OnReseachPerformed(GDResearch research)
    {
        UpdateResearchMeter();
    }
    void OnResearchComplete(GDResearch research)
    {
        UpdateResearchMeter();
    }
    void OnResearchProjectChanged(GDResearch research)
    {
        UpdateResearchMeter();
    }
    /// <summary>
    /// Progress is shown only for an active project below 100 percent, with a tooltip such as
    /// "name\n30/100" for 30 of 100 points; no project or a finished one shows zero with the
    /// no-research text.
    /// </summary>
    void UpdateResearchMeter()
    {
        GDResearch research = GM.ResearchMgr.ActiveResearch;
        if (research != null && research.ProgressPercent < 1f)
        {
            ResearchMeter.SetProgress(research.ProgressPercent);
            ResearchMeter.SetInnerText(research.DisplayName);
            ResearchBtn.TooltipData.Text = string.Format("{0}\n{1}/{2}", research.DisplayName, GM.ResearchMgr.ResearchProgress(research), research.ResearchPoints);
        }
        else
        {
            ResearchMeter.SetProgress(0f);
            ResearchMeter.SetInnerText(ExtString.Translate("reswin.noresearchtext"));
            ResearchBtn.TooltipData.Text = ExtString.Translate("reswin.header");
        }
    }
    void OnPowerLevelsChanged(PowerManager obj)
    {
        UpdatePowerMeter();
    }
    /// <summary>
    /// The inner text reads consumed over output wattage, and the bar uses the manager's output
    /// percentage.
    /// </summary>
    void UpdatePowerMeter()
    {
        string ttKey = string.Format("uirestype.{0}.tt", Enums.EResourceType.Power.ToString().ToLower());
        PowerMeter.TooltipData.Text = ExtString.Translate(ttKey, ExtNumber.PowerToWattageFormat(GM.PowerMgr.TotalPowerCreated), ExtNumber.PowerToWattageFormat(GM.PowerMgr.TotalPowerStored), ExtNumber.PowerToWattageFormat(GM.PowerMgr.TotalPowerConsumed));

        PowerMeter.SetInnerText(string.Format("{0} / {1}", ExtNumber.PowerToWattageFormat(GM.PowerMgr.TotalPowerConsumed), ExtNumber.PowerToWattageFormat(GM.PowerMgr.TotalPowerOutput)));
        PowerMeter.SetProgress(GM.PowerMgr.TotalPowerOutputPercent);
    }
    /// <summary>
    /// With 1500 consumed, 2000 maximum output and unit u, the text reads "1,500u / 2,000u" and the
    /// bar 0.75; N0 groups digits by the current culture, and zero output sets the bar to 0 instead
    /// of dividing by zero.
    /// </summary>
    void UpdateResourceMeter(UISectionItemProgress resMeter, Enums.EResourceType ResourceType)
    {
        string unit = Singleton<GameManager>.Instance.LanguageMgr.GameString(string.Format("uirestype.{0}.unit", ResourceType.ToString().ToLower()));
        int consumption = Singleton<GameManager>.Instance.WorldMgr.ColonyUtils.TotalResourceConsumption(ResourceType);
        int outputTotal = Singleton<GameManager>.Instance.WorldMgr.ColonyUtils.TotalResourceMaxOutput(ResourceType);
        resMeter.SetInnerText(string.Format("{0:N0}{2} / {1:N0}{2}", consumption, outputTotal, unit));
        if (outputTotal > 0)
        {
            resMeter.SetProgress((float)consumption / (float)outputTotal);
        }
        else
        {
            resMeter.SetProgress(0f);
        }
    }
    protected override void OnUpdate(float deltatime)
    {
        base.OnUpdate(deltatime);

        if (Singleton<GameManager>.Instance.Mode == GameMode.GameWorld)
        {
            // management screen
            if (_managementWin != null)
            {
                // The window is hidden only when no modal window is open, and ShowToSection(null)
                // opens it without naming a section.
                if (Singleton<GameManager>.Instance.InputMgr.GetButtonUp("ink_managementscreen"))
                {
                    if (UIFacilityManagement.Visible)
                    {
                        if (!GM.UIMgr.IsModalWindowOpen)
                        {
                            UIFacilityManagement.Hide();
                        }
                    }
                    else
                    {
                        UIFacilityManagement.ShowToSection(null);
                    }
                }
            }

            // deconstructionmode
            if (GM.InputMgr.GetButtonUp("ink_toggledeconstructmode"))
            {
                if (!DeconstructFilterWin.Visible)
                {
                    OnDeconstructBtnClicked();
                }
                else
                {
                    DeconstructFilterWin.ToggleNext();
                }
            }

            // harvestingmode
            if (GM.InputMgr.GetButtonUp("ink_toggleharvestmode"))
            {
                // Works like the deconstruct key: the first press opens the mining filter, later
                // presses cycle it.
                if (!MiningFilterWin.Visible)
                {
                    OnMineBtnClicked();
                }
                else
                {
                    MiningFilterWin.ToggleNext();
                }
            }

            // togglecategory
            if (GM.InputMgr.GetButtonUp("ink_togglebuildcategory"))
            {
                // Cycling starts at the first button; otherwise it moves to the next button and
                // wraps, so with three buttons and the third active it returns to the first, and
                // an active category missing from the list changes nothing.
                if (BuildMenuPanel.ActiveCategory == null)
                {
                    OnBuildBtnClicked(_buildCategoryButtons[0].Category);
                }
                else
                {
                    for (int idx = 0; idx < _buildCategoryButtons.Count; ++idx)
                    {
                        if (_buildCategoryButtons[idx].Category == BuildMenuPanel.ActiveCategory)
                        {
                            if ((idx + 1) == _buildCategoryButtons.Count)
                            {
                                OnBuildBtnClicked(_buildCategoryButtons[0].Category);
                            }
                            else
                            {
                                OnBuildBtnClicked(_buildCategoryButtons[idx + 1].Category);
                            }
                            break;
                        }
                    }
                }
            }
        }

        // FPS and hover info update in every game mode, not only in GameWorld.
        UpdateFPS(deltatime);
        UpdateEntityHoverInfo();
    }
    void UpdateFPS(float deltaTime)
    {
        // While debug is off, the counter and sum are frozen and resume from the same values when
        // it turns back on.
        if (!Singleton<GameManager>.Instance.DebugMgr.DebugOn)
        {
            return;
        }

        // The check runs before the new sample is added, so the tenth call's value completes the
        // sum and the eleventh call shows it: ten frames of 0.02 seconds sum to 500 and display
        // "FPS 50".
        if (fpsCounter >= fpsCounterMax)
        {
            fpsCounter = 0;
            fps = fps / (float)fpsCounterMax;
            FPSText.text = string.Format("FPS {0:0}", fps);
            fps = 0f;
        }

        fps += 1.0f / deltaTime;
        fpsCounter += 1;
    }
    void UpdateEntityHoverInfo()
    {
        GameEntity ent = Singleton<GameManager>.Instance.MouseCtrlr.EntityUnderMouse;

        EntityHoverInfo.SetEntity(ent);
    }
    /// <summary>
    /// Destroys the old buttons and clears the list first, so calling this again on a debug toggle
    /// never duplicates buttons.
    /// </summary>
    void CreateBuildButtons()
    {
        GenUtil.DestroyChildren(BuildBtnsContentArea.transform);
        _buildCategoryButtons.Clear();

        List<GameData> cats = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDUIStructCat));
        foreach (GameData data in cats)
        {
            // debug_only categories are skipped unless debug mode is on.
            if (data.GetPropertyValue<bool>("debug_only"))
            {
                if (!Singleton<GameManager>.Instance.DebugMgr.DebugOn)
                {
                    continue;
                }
            }

            // surface_only categories are always skipped in this HUD.
            if (data.GetPropertyValue<bool>("surface_only"))
            {
                continue;
            }

            GameObject btnGo = GameObject.Instantiate(BuildBtnPrefab, BuildBtnsContentArea.transform, false);
            UIHUDButton btn = btnGo.GetComponent<UIHUDButton>();
            btn.Init(this, (GDUIStructCat)data);

            _buildCategoryButtons.Add(btn);
        }
    }
    /* --Event Handlers Start */
    public void OnBuildBtnClicked(GDUIStructCat category)
    {
        // Clicking the already active category closes the menu; otherwise any pending build is
        // cancelled, the menu is shown and loaded with the new category, and multi-select stops.
        if (BuildMenuPanel.ActiveCategory == category)
        {
            BuildMenuPanel.Hide();
            return;
        }

        if (_buildQueueWin != null)
        {
            _buildQueueWin.Hide();
        }

        Singleton<GameManager>.Instance.ConstructionMgr.CancelBuild();
        BuildMenuPanel.Show();
        BuildMenuPanel.Init(category);
        Singleton<GameManager>.Instance.SelectionMgr.StopMultiSelect();
    }
    public void OnMineBtnClicked()
    {
        BuildMenuPanel.Hide();
        DeconstructFilterWin.Hide();
        if (_buildQueueWin != null)
        {
            _buildQueueWin.Hide();
        }

        Singleton<GameManager>.Instance.ConstructionMgr.CancelBuild();

        // The button toggles the mining filter, and closing it also ends any multi-select in
        // progress.
        if (MiningFilterWin.Visible)
        {
            MiningFilterWin.Hide();
            Singleton<GameManager>.Instance.SelectionMgr.StopMultiSelect();
        }
        else
        {
            MiningFilterWin.Show();
        }
    }
    public void OnDeconstructBtnClicked()
    {
        BuildMenuPanel.Hide();
        MiningFilterWin.Hide();
        if (_buildQueueWin != null)
        {
            _buildQueueWin.Hide();
        }

        Singleton<GameManager>.Instance.ConstructionMgr.CancelBuild();

        // Mirrors the mining toggle: closing the deconstruct filter also ends multi-select.
        if (DeconstructFilterWin.Visible)
        {
            DeconstructFilterWin.Hide();
            Singleton<GameManager>.Instance.SelectionMgr.StopMultiSelect();
        }
        else
        {
            DeconstructFilterWin.Show();
        }
    }
    public void OnDeconstructFloorsBtnClicked()
    {
        BuildMenuPanel.Hide();
        // Starts a floor-layer multi-select in deconstruction mode after closing the build menu.
        Singleton<GameManager>.Instance.SelectionMgr.StartMultiSelect(Enums.ECellLayer.Floor, SelectionManager.EMultiSelectType.Deconstruction);
    }
    public void OnGlobalStorageBtnClicked()
    {
        // The inventory is looked up in the scene on each click; nothing happens if none is found.
        UIHUDInventory inventory = GameObject.FindObjectOfType<UIHUDInventory>();
        if (inventory != null)
        {
            if (inventory.Visible)
            {
                inventory.Hide();
            }
            else
            {
                inventory.Show();
            }
        }
    }
    public void OnBuildQueueButtonClicked()
    {
        BuildMenuPanel.Hide();
        DeconstructFilterWin.Hide();
        MiningFilterWin.Hide();

        // The first click spawns, initialises and shows the window; later clicks toggle its
        // visibility.
        if (_buildQueueWin == null)
        {
            _buildQueueWin = GM.UIMgr.SpawnWindow("ui_winconstructionqueue").GetComponent<UIWindowPanel>();
            _buildQueueWin.Init();
            _buildQueueWin.Show();
        }
        else if (_buildQueueWin.Visible)
        {
            _buildQueueWin.Hide();
        }
        else
        {
            _buildQueueWin.Show();
        }
    }
    public void OnFacManagementButtonClicked(UIHUDButton btn)
    {
        // The button's CustomData names the section; an empty value ignores the click, and
        // clicking a section that is already open closes the whole window.
        if (string.IsNullOrEmpty(btn.CustomData))
        {
            return;
        }

        string secName = btn.CustomData;

        if (UIFacilityManagement.IsSectionOpen(secName))
        {
            UIFacilityManagement.Hide();
        }
        else
        {
            UIFacilityManagement.ShowToSection(secName);
        }
    }
    public void OnSettingsBtnClicked()
    {
        if (_buildQueueWin != null)
        {
            _buildQueueWin.Hide();
        }

        Singleton<GameManager>.Instance.ShowGameMenu();
    }
    public void OnGameSpeedToggleChange(bool value)
    {
        // The bool argument is not used; the mode is taken from the group's first active toggle,
        // compared by reference.
        UnityEngine.UI.Toggle t = GameSpeedToggleGroup.ActiveToggles().FirstOrDefault();
        if(t == SpeedPause)
        {
            Singleton<GameManager>.Instance.TimeMgr.GameSpeedMode = EGameSpeedMode.Paused;
        }
        if (t == SpeedNormal)
        {
            Singleton<GameManager>.Instance.TimeMgr.GameSpeedMode = EGameSpeedMode.Normal;
        }
        if (t == SpeedFast)
        {
            Singleton<GameManager>.Instance.TimeMgr.GameSpeedMode = EGameSpeedMode.Fast;
        }
        if (t == SpeedHyper)
        {
            Singleton<GameManager>.Instance.TimeMgr.GameSpeedMode = EGameSpeedMode.Hyper;
        }

        // Clears the EventSystem selection if it rests on the chosen toggle.
        if (EventSystem.current.currentSelectedGameObject == t.gameObject)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }
    void OnCameraModeChanged(CameraManager camMgr, CameraManager.CameraMode mode)
    {
        // All overlay toggles are cleared first, so only the toggle matching the new camera mode
        // ends up on; other modes leave them all off.
        UncheckOverlayToggles();
        switch (mode)
        {
            case CameraManager.CameraMode.Power:
                OverlayTogglePower.SetValue(true, true);
                break;
            case CameraManager.CameraMode.Water:
                OverlayToggleWater.SetValue(true, true);
                break;
            case CameraManager.CameraMode.Decor:
                OverlayToggleDecor.SetValue(true, true);
                break;
            case CameraManager.CameraMode.RoomAreas:
                OverlayToggleRoomAreas.SetValue(true, true);
                break;
        }
    }
    void OnOverlayToggleValueChanged(UISectionItemToggle t)
    {
        // With any overlay on, the camera switches to the changed toggle's mode; with none on, it
        // returns to Facility mode.
        if (OverlayToggleGroup.AnyTogglesOn())
        {
            if (t == OverlayTogglePower)
            {
                GM.CameraMgr.SetCameraMode(CameraManager.CameraMode.Power);
            }

            if (t == OverlayToggleWater)
            {
                GM.CameraMgr.SetCameraMode(CameraManager.CameraMode.Water);
            }

            if (t == OverlayToggleDecor)
            {
                GM.CameraMgr.SetCameraMode(CameraManager.CameraMode.Decor);
            }

            if (t == OverlayToggleRoomAreas)
            {
                GM.CameraMgr.SetCameraMode(CameraManager.CameraMode.RoomAreas);
            }
        }
        else
        {
            Singleton<GameManager>.Instance.CameraMgr.SetCameraMode(CameraManager.CameraMode.Facility);
        }
    }
    /// <summary>
    /// Turns off every active toggle in the overlay group.
    /// </summary>
    public void UncheckOverlayToggles()
    {
        if (OverlayToggleGroup.AnyTogglesOn())
        {
            foreach (UnityEngine.UI.Toggle toggle in OverlayToggleGroup.ActiveToggles())
            {
                toggle.SetValue(false);
            }
        }
    }
}
