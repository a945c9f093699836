/*
 * Drives the facility manager's planet map. A planet camera renders into a render texture shown in
 * a RawImage, and each update casts a ray from the mouse, mapped into that texture, to track the
 * hovered tile and entity and report changes through callbacks. Camera, hex cursors and day/night
 * lights are set up only once the management interface has finished opening, either at once in
 * Show or from its CBOpenComplete callback. Right-drag pans the map camera and left-click selects
 * through the selection manager. Hover icon requests are queued and spawned by a coroutine, at
 * most 20 attempts per frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIFacManagerSectionPlanetMap : UIWindowPanel
{
    public RawImage CameraImage;
    public UITooltipText ControlTooltipInfo;

    [Header("Selection")]
    public GameObject HexSelectPrefab;
    public GameObject HexHoverPrefab;
    public Texture2D HoverCursorNormal;
    public Texture2D HoverCursorMoveTo;

    public GameObject CameraPrefab;
    public GameObject DayNightLigtsPrefab;
    public GameObject HoverIconContainer;
    /// <summary>
    /// Initialized on the first Show only, when a single UISectionPlanetMapHoverInfo section is
    /// added to it and kept in _hoverInfo.
    /// </summary>
    public UISectionPanelGeneric _hoverInfoPanel;

    public UIFacMgrPMap_VehicleActionBar VehicleActionBar;
    public GameObject VisibilityOfflineGO;

    public UIHUDBuildMenu BuildMenu;

    [Header("Time Display")]
    public Text DayText;
    public Text TimeText;
    public Image TimeOfDayIcon;

    private Camera _imageCamera;
    private GameObject _dayNightGO;

    private GameObject _hoverCursorGO;
    private GameObject _selectTileCursorGO;
    
    //=============================================
    // Map Selection
    //=============================================
    private ESurfaceHoverTileCursor _cursorMode;

    /// <summary>
    /// Set by TouchCell only when the ray reaches a different tile; a frame where the ray misses
    /// leaves it unchanged.
    /// </summary>
    private PlanetMapTile _hoverTile;
    private PlanetMapTile _selectedTile;

    private PlanetMap _map;

    private Vector3 _mouseProjectionCoords;
    private Vector3 _hitPoint;
    /// <summary>
    /// During a drag this is overwritten with the latest hit point, while _prevDragPos keeps the
    /// point grabbed at drag start.
    /// </summary>
    private Vector3 _dragStartPos;
    private Vector3 _prevDragPos;

    private PlanetEntity _entityUnderMouse;
    private PlanetEntity _selectedEntity;

    private List<UIPlanetEntityHoverIconGroup> _entityHoverIcons;
    private Queue<PMHoverIconData> _entityHoverIconsToSpawn;
    /// <summary>
    /// Created once in Show; Hide does not cancel it, and its loop idles while the queue is null or
    /// empty.
    /// </summary>
    private YieldRoutine _spawnHoverIconsRoutine;

    /// <summary>
    /// One pending hover icon request, queued by AddEntityHoverIcon and consumed by
    /// SpawnHoverIconsRoutine.
    /// </summary>
    public struct PMHoverIconData
    {
        public PlanetEntity Entity;
        public string HoverIconId;
        public Sprite IconOverrideSprite;
        
        public PMHoverIconData(PlanetEntity entity, string hoverIconId, Sprite iconOverride)
        {
            Entity = entity;
            HoverIconId = hoverIconId;
            IconOverrideSprite = iconOverride;
        }
    }

    private UISectionPlanetMapHoverInfo _hoverInfo;

    /// <summary>
    /// CBHoverEntityChanged fires only when the hovered entity changes, including to null.
    /// CBHoverTileChanged fires only when the ray reaches a different tile. CBMapTileClicked passes
    /// the hovered tile on a qualifying left-click.
    /// </summary>
    public System.Action<PlanetEntity> CBHoverEntityChanged;
    public System.Action<PlanetMapTile> CBHoverTileChanged;
    public System.Action<PlanetMapTile> CBMapTileClicked;

    /// <summary>
    /// Cleared from the start to the end of a right-button drag. While cleared, left-clicks neither
    /// select entities nor raise CBMapTileClicked; Show and ImageEndDrag set it back.
    /// </summary>
    private bool _entitySelectionEnabled = true;

    //=============================================
    public override void Show()
    {
        base.Show();

        // Re-read on every Show; InitCamera and TouchCell both use it, so it must be set before
        // either runs.
        _map = MF.Core.GM.PlanetMap;

        // Re-enables a camera kept from an earlier Show, since Hide only disables it.
        if(_imageCamera != null)
        {
            _imageCamera.enabled = true;
        }

        // Setup needs the interface's open slide to be complete; if it isn't yet, the same three
        // Init calls run once from OnInterfaceOpenComplete.
        if(MF.Core.GM.UIMgr.GameHUD.UIFacilityManagement.IsOpenComplete)
        {
            InitCamera();
            InitCursors();
            InitDayNight();
        }
        else
        {
            MF.Core.GM.UIMgr.GameHUD.UIFacilityManagement.CBOpenComplete += OnInterfaceOpenComplete;
        }

        _entitySelectionEnabled = true;

        VehicleActionBar.Init(this);

        // Created lazily here and in EntityHoverIcons, whichever runs first.
        if(_entityHoverIcons == null)
        {
            _entityHoverIcons = new List<UIPlanetEntityHoverIconGroup>();
        }

        // _hoverInfo doubles as the once-only flag: the panel is initialized and its hover-info
        // section added on the first Show only.
        if(_hoverInfo == null)
        {
            _hoverInfoPanel.Init();
            _hoverInfo = _hoverInfoPanel.AddSection<UISectionPlanetMapHoverInfo>(string.Empty, string.Empty, this);
        }

        // Paired with the unsubscriptions in Hide.
        MF.Core.GM.TimeMgr.CBDaySecondsChanged += OnDaySecondsChanged;
        MF.Core.GM.TimeMgr.CBTimeOfDayTypeChanged += OnTimeOfDayTypeChanged;

        // The icon is set here because OnTimeOfDayTypeChanged only fires on the next change; the
        // day and time texts wait for the next OnDaySecondsChanged.
        TimeOfDayIcon.sprite = MF.Core.GM.TimeMgr.GetTimeOfDayIcon();

        MF.Core.GM.CameraMgr.SetCameraMode(CameraManager.CameraMode.PlanetMap);

        // Decides whether camera input is allowed and whether the offline overlay covers the map.
        UpdateOfflineVisibility();

        // These shenanigans are a result of the convuluted way we handle BuildMenus
        BuildMenu.Init(MF.Core.GM.DB.FindDataByType<GDUIStructCat>("uisc_surfacestructures"));
        // Init runs on every Show with the category stored under that id, and the menu always
        // starts hidden; OnBuildMenuButtonClicked toggles it.
        BuildMenu.Hide();

        HideControlTipInfo();

        if(_spawnHoverIconsRoutine == null)
        {
            _spawnHoverIconsRoutine = new YieldRoutine(SpawnHoverIconsRoutine(), false);
        }
    }

    //-----------------
    public override void Hide()
    {
        base.Hide();

        if (_imageCamera != null)
        {
            _imageCamera.enabled = false;
        }

        MF.Core.GM.SelectionMgr.SetSelectedClickEntity(null);

        // Removing a handler that isn't subscribed does nothing. This covers a Hide that comes
        // before the interface finished opening, so the camera setup doesn't run for a closed map.
        MF.Core.GM.UIMgr.GameHUD.UIFacilityManagement.CBOpenComplete -= OnInterfaceOpenComplete;
        MF.Core.GM.TimeMgr.CBDaySecondsChanged -= OnDaySecondsChanged;
        MF.Core.GM.TimeMgr.CBTimeOfDayTypeChanged -= OnTimeOfDayTypeChanged;

        BuildMenu.Hide();
    }

    //-------------------------
    public override void Destroy()
    {
        base.Destroy();

        if(_imageCamera != null)
        {
            _imageCamera.enabled = false;
        }
    }

    //=============================================
    private void OnDaySecondsChanged(float seconds)
    {
        // CurrentDay is shown plus one, so day 0 goes into the translated format as 1.
        DayText.text = "uihud.timeofday.text".Translate(MF.Core.GM.TimeMgr.CurrentDay+1);
        TimeText.text = Singleton<GameManager>.Instance.TimeMgr.CurrentTimeOfDayStr;
    }

    //-----------------
    private void OnTimeOfDayTypeChanged(ETimeOfDayType obj)
    {
        TimeOfDayIcon.sprite = MF.Core.GM.TimeMgr.GetTimeOfDayIcon();
    }

    //=============================================
    private void OnInterfaceOpenComplete( UIWinManagementInterface uiFacilityManagement)
    {
        // Unsubscribes itself first, so the setup runs once per subscription made in Show.
        MF.Core.GM.UIMgr.GameHUD.UIFacilityManagement.CBOpenComplete -= OnInterfaceOpenComplete;

        InitCamera();
        InitCursors();
        InitDayNight();
    }

    //=============================================
    public void OnBuildMenuButtonClicked() 
    {
        if(BuildMenu.Visible)
        {
            BuildMenu.Hide();
        }
        else
        {
            BuildMenu.Show();
        }
    }

    //=============================================
    public void ShowControlTipInfo( string text )
    {
        ControlTooltipInfo.gameObject.SetActive(true);
        ControlTooltipInfo.TooltipTextMesh.text = text;
    }

    //-----------------
    public void HideControlTipInfo()
    {
        ControlTooltipInfo.gameObject.SetActive(false);
    }

    //=============================================
    private void UpdateOfflineVisibility()
    {
        // With debug on, the map is always usable, whatever structures exist.
        if( MF.Core.GM.DebugMgr.DebugOn == true )
        {
            VisibilityOfflineGO.SetActive(false);
            MF.Core.GM.PlanetMapCamera.InputEnabled = true;
            return;
        }

        // With no facility entity found for the elevator id, the map stays offline: the overlay is
        // shown, camera input is disabled and a tip popup is spawned.
        EStructure elevator = MF.Core.GM.WorldMgr.FindFacilityEntity<EStructure>("elevator");
        if(elevator == null)
        {
            VisibilityOfflineGO.SetActive(true);
            MF.Core.GM.PlanetMapCamera.InputEnabled = false;
            MF.Core.GM.UIMgr.SpawnTipPopup("poptip_planetmapnotable");
            return;
        }

        MF.Core.GM.PlanetMapCamera.InputEnabled = true;
        VisibilityOfflineGO.SetActive(false);
    }

    //=============================================

    private void InitCamera()
    {
        // Later calls only re-enable the camera. The render texture is made once and not resized,
        // so its size comes from the image rect at first setup.
        if(_imageCamera != null)
        {
            _imageCamera.enabled = true;
            return;
        }

        _imageCamera = Singleton<GameManager>.Instance.CameraMgr.PlanetCamController.Camera;
        _imageCamera.enabled = true;
        RectTransform rectTransform = CameraImage.GetComponent<RectTransform>();
        // For example, a 640.4 × 359.6 rect gives a 640 × 360 texture with a 16-bit depth buffer,
        // and aspect 640.4 / 359.6 ≈ 1.78.
        RenderTexture renderTexture = new RenderTexture(Mathf.RoundToInt(rectTransform.rect.width), Mathf.RoundToInt(rectTransform.rect.height), 16, RenderTextureFormat.ARGB32 );        
        _imageCamera.aspect = rectTransform.rect.width / rectTransform.rect.height;
        _imageCamera.targetTexture = renderTexture;
        CameraImage.texture = renderTexture;

        // Centres the camera on the facility tile: the tile's 2D WorldCoords.y feeds world z, with
        // height 0.
        MF.Core.GM.PlanetMapCamera.SetPosition(new Vector3(_map.FacilityTile.WorldCoords.x, 0, _map.FacilityTile.WorldCoords.y));
        

    }

    //-----------------
    private void InitCursors()
    {
        if(_hoverCursorGO == null)
        {
            _hoverCursorGO = Instantiate(HexHoverPrefab);
            // Both cursors go on layer 17, the same layer the OnUpdate raycast mask (1 << 17)
            // limits the hover ray to.
            _hoverCursorGO.layer = 17;
        }
        if(_selectTileCursorGO == null)
        {
            _selectTileCursorGO = Instantiate(HexSelectPrefab);
            _selectTileCursorGO.layer = 17;
        }

        // Applies the normal texture now that the hover cursor exists; before this, SetHoverCursor
        // returns early.
        SetHoverCursor(ESurfaceHoverTileCursor.Normal);
    }

    //-----------------
    private void InitDayNight()
    {
        // Created once and left in the scene across Hide and Show.
        if(_dayNightGO == null)
        {
            _dayNightGO = Instantiate(DayNightLigtsPrefab);
            _dayNightGO.transform.position = Vector3.zero;
        }
    }

    //=============================================

    public Camera ImageCamera
    {
        get { return _imageCamera; }
    }

    //-----------------
    List<UIPlanetEntityHoverIconGroup> EntityHoverIcons
    {
        get
        {
            if(_entityHoverIcons == null)
            {
                _entityHoverIcons = new List<UIPlanetEntityHoverIconGroup>();
            }
            return _entityHoverIcons;
        }
    }

    //-----------------
    public PlanetMapTile TileUnderMouse
    {
        get { return _hoverTile; }
    }

    //-----------------
    public PlanetEntity EntityUnderMouse
    {
        get { return _entityUnderMouse; }
    }

    //=============================================
    public void SetHoverCursor(ESurfaceHoverTileCursor cursor)
    {
        // Before InitCursors has run, this does nothing, not even storing the mode, so _cursorMode
        // keeps its previous value.
        if(_hoverCursorGO == null)
        {
            return;
        }

        _cursorMode = cursor;

        // Renderer.material gives the cursor its own material instance, so the prefab's shared
        // material is untouched. Modes other than Normal and MoveTo are stored but leave the
        // texture as it was.
        switch (_cursorMode)
        {
            case ESurfaceHoverTileCursor.Normal:
                _hoverCursorGO.GetComponent<Renderer>().material.mainTexture = HoverCursorNormal;
                break;
            case ESurfaceHoverTileCursor.MoveTo:
                _hoverCursorGO.GetComponent<Renderer>().material.mainTexture = HoverCursorMoveTo;
                break;
            default:
                break;
        }
    }

    //=============================================
    protected override void OnUpdate(float deltatime)
    {
        base.OnUpdate(deltatime);

        // Nothing is tracked until InitCamera has run; InitCursors runs right after it, so the
        // hover cursor exists past this check.
        if(_imageCamera == null)
        {
            return;
        }

        // ImageExit deactivates the hover cursor, so hover tracking stops while the pointer is off
        // the image until ImageEnter turns it back on.
        if(_hoverCursorGO.activeSelf == false)
        {
            return;
        }

        // The mouse position is first converted into the render texture's pixel space, because
        // this camera draws into the image and not to the screen.
        Ray ray = _imageCamera.ScreenPointToRay(ScreenCoordToImageCoords(Input.mousePosition));
        RaycastHit hitInfo;
        int layerMask = 1 << 17;
        // Only layer 17 within 500 units counts. A miss leaves the hovered tile and entity as they
        // were.
        if (Physics.Raycast(ray, out hitInfo, 500f, layerMask))
        {
            // Any hit updates the hovered tile. Setting the entity needs a ColliderToEntity on the
            // hit collider with a non-null entity and transform.
            TouchCell( hitInfo.point );
            ColliderToEntity colliderToEnt = hitInfo.collider.GetComponent<ColliderToEntity>();
            if( colliderToEnt != null && colliderToEnt.Entity != null && colliderToEnt.Entity.Transform != null )
            {
                if(colliderToEnt.Entity != _entityUnderMouse)
                {
                    _entityUnderMouse = colliderToEnt.Entity as PlanetEntity;
                    
                    if(CBHoverEntityChanged != null)
                    {
                        CBHoverEntityChanged(_entityUnderMouse);
                    }
                }
            }
            else if(_entityUnderMouse != null)
            {
                // A hit without such an entity clears the hovered entity, raising the callback
                // once with null.
                _entityUnderMouse = null;

                if(CBHoverEntityChanged != null)
                {
                    CBHoverEntityChanged(_entityUnderMouse);
                }
            }

        }
    }

    //-----------------
    private IEnumerator SpawnHoverIconsRoutine()
    {
        while (true)
        {
            // Idles until AddEntityHoverIcon first creates the queue.
            if (_entityHoverIconsToSpawn == null)
            {
                yield return null;
                continue;
            }
            if ( _entityHoverIconsToSpawn.Count > 0)
            {
                // Each pass of the inner loop uses one of 20 attempts, whether it spawns, skips or
                // fails to dequeue. For example, 50 queued visible icons take three frames: 20,
                // 20, then 10 before the empty-queue break.
                int maxIconsToSpawnPerFrame = 20;

                while (maxIconsToSpawnPerFrame != 0)
                {
                    PMHoverIconData data;
                    // Queue.Dequeue throws InvalidOperationException when empty. The catch counts
                    // that as a spent attempt, which is how the loop ends after a skip empties the
                    // queue.
                    try
                    {
                        data = _entityHoverIconsToSpawn.Dequeue();
                    }
                    catch
                    {
                        maxIconsToSpawnPerFrame--;
                        continue;
                    }

                    // Requests for entities not visible when dequeued are dropped, not requeued.
                    if(data.Entity.Visible == false)
                    {
                        maxIconsToSpawnPerFrame--;
                        continue;
                    }

                    // Icons for one entity share a group. A new group is instantiated under
                    // HoverIconContainer from the UI/UIPlanetEntityHoverIconGroup resource only
                    // when the search finds none.
                    UIPlanetEntityHoverIconGroup iconGroup = FindEntityHoverIconGroup(data.Entity);
                    if( iconGroup == null )
                    {
                        GameObject iconGroupGO = Singleton<GameManager>.Instance.GameDataDB.GetResource<GameObject>("UI/UIPlanetEntityHoverIconGroup");
                        GameObject iconGroupInst = Instantiate(iconGroupGO, HoverIconContainer.transform);
                        iconGroup = iconGroupInst.GetComponent<UIPlanetEntityHoverIconGroup>();
                    }

                    iconGroup.AddHoverIcon(data.Entity, data.HoverIconId, data.IconOverrideSprite);

                    // Keeps a reused group from being listed twice.
                    if (!EntityHoverIcons.Contains(iconGroup))
                    {
                        EntityHoverIcons.Add(iconGroup);
                    }

                    if (_entityHoverIconsToSpawn.Count == 0)
                    {
                        break;
                    }

                    maxIconsToSpawnPerFrame--;
                }
            }

            yield return null;
        }
    }
    public void AddEntityHoverIcon(PlanetEntity entity, string hoverIconID, Sprite iconOverride = null)
    {
        // Null or empty ids are ignored. Others are only queued, so the icon appears on a later
        // frame, once the routine dequeues it.
        if (string.IsNullOrEmpty(hoverIconID))
        {
            return;
        }

        if (_entityHoverIconsToSpawn == null)
        {
            _entityHoverIconsToSpawn = new Queue<PMHoverIconData>();
        }

        _entityHoverIconsToSpawn.Enqueue(new PMHoverIconData(entity,hoverIconID,iconOverride));
    }
    public void RemoveEntityHoverIcon(PlanetEntity entity, string hoverIconID)
    {
        // Acts only on groups already spawned; a matching request still waiting in the queue is
        // spawned later as usual.
        UIPlanetEntityHoverIconGroup iconGroup = FindEntityHoverIconGroup(entity);
        if( iconGroup == null )
        {
            return;
        }

        iconGroup.RemoveHoverIcon(hoverIconID);
    }
    public void RemoveEntityHoverIconGroup(GameEntity entity)
    {
        UIPlanetEntityHoverIconGroup iconGroup = FindEntityHoverIconGroup(entity);
        if ( iconGroup != null)
        {
            // Removes the group from lookup only, so later icons for that entity go into a newly
            // instantiated group.
            EntityHoverIcons.Remove(iconGroup);
        }
    }
    /// <summary>
    /// Linear search over the list that returns the first group tracking the given entity, or null.
    /// </summary>
    private UIPlanetEntityHoverIconGroup FindEntityHoverIconGroup(GameEntity entity)
    {
        foreach (UIPlanetEntityHoverIconGroup group in EntityHoverIcons)
        {
            if (group.EntityToTrack == entity)
            {
                return group;
            }
        }

        return null;
    }

    //=============================================
    public Vector3 ScreenCoordToImageCoords(Vector3 coords)
    {
        // Before InitCamera runs, the position is returned unchanged.
        if (_imageCamera == null)
        {
            return coords;
        }

        Vector3[] corners = new Vector3[4];
        CameraImage.rectTransform.GetWorldCorners(corners);

        Vector2 localPoint;

        // Passing null as the camera treats the canvas as screen-space overlay; localPoint is
        // measured from the image rect's pivot.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(CameraImage.GetComponent<RectTransform>(), coords, null, out localPoint);
        coords -= corners[0]; 

        // Dividing by the rect size gives a fraction that is then scaled to camera pixels. With a
        // bottom-left pivot, a 640 × 480 image and a 640 × 480 texture, local (320, 120) becomes
        // (0.5, 0.25) and then (320, 120).
        coords.x = localPoint.x / CameraImage.GetComponent<RectTransform>().rect.width;
        coords.y = localPoint.y / CameraImage.GetComponent<RectTransform>().rect.height;

        coords.x = coords.x * _imageCamera.pixelWidth;
        coords.y = coords.y * _imageCamera.pixelHeight;
        return coords;
    }

    //=============================================
    void TouchCell (Vector3 point)
    {
        _hitPoint = point;
        PlanetMapTile touchedCell = _map.GetTileAtWorldPos(point);
        
        // The cursor and callback update only when the tile changes; the cursor sits at the tile's
        // WorldCoords, just above height 0 at 0.05.
        if(touchedCell != _hoverTile)
        {
            _hoverTile = touchedCell;
            _hoverCursorGO.transform.position = new Vector3(_hoverTile.WorldCoords.x, 0.05f, _hoverTile.WorldCoords.y);

            if(CBHoverTileChanged != null)
            {
                CBHoverTileChanged(_hoverTile);
            }
        }
    }

    //=============================================
    public void ImageEnter(BaseEventData eventData)
    {
        // Guarded because pointer events can arrive before InitCursors has created the cursor.
        if(_hoverCursorGO != null)
        {
            _hoverCursorGO.SetActive(true);
        }
    }

    //-------------
    public void ImageExit(BaseEventData eventData)
    {
        if(_hoverCursorGO != null)
        {
            _hoverCursorGO.SetActive(false);
        }
    }

    //-------------
    public void ImageBeginDrag(BaseEventData eventData)
    {
        PointerEventData e = eventData as PointerEventData;
        // Only right-button drags pan; other buttons do nothing here.
        if (e == null || e.button != PointerEventData.InputButton.Right)
        {
            return;
        }

        Ray ray = _imageCamera.ScreenPointToRay(ScreenCoordToImageCoords(Input.mousePosition));
        RaycastHit hitInfo;
        // This raycast has no layer mask or distance limit, unlike OnUpdate's. On a miss, the
        // previous _dragStartPos becomes the grab point.
        if (Physics.Raycast(ray, out hitInfo))
        {
            _dragStartPos = hitInfo.point;
        }
        _prevDragPos = _dragStartPos;

        // Blocks left-click selection until ImageEndDrag.
        _entitySelectionEnabled = false;
    }

    //-------------
    public void ImageDrag(BaseEventData eventData)
    {

        PointerEventData e = eventData as PointerEventData;
        if (e == null || e.button != PointerEventData.InputButton.Right)
        {
            return;
        }

        Ray ray = _imageCamera.ScreenPointToRay(ScreenCoordToImageCoords(Input.mousePosition));
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo))
        {
            _dragStartPos = hitInfo.point;
            // Moves the camera by the offset from the point now under the mouse back to the point
            // grabbed at drag start. For example, grabbed at (10,0,5) and now hitting (12,0,5)
            // gives (-2,0,0).
            Vector3 moveVec = _prevDragPos - _dragStartPos;
            moveVec.y = 0; // lock y
            MF.Core.GM.PlanetMapCamera.Translate(moveVec);
        }
    }

    //-------------
    public void ImageEndDrag(BaseEventData eventData)
    {
        // Runs for a drag of any button, so selection is re-enabled even after a left drag.
        _entitySelectionEnabled = true;
    }

    //-------------
    public void ImageClick(BaseEventData eventData)
    {
        PointerEventData e = eventData as PointerEventData;
        
        // In Normal cursor mode, the hovered entity, null included, becomes the click selection,
        // so clicking empty ground clears it. In MoveTo mode, the selection is left alone and only
        // CBMapTileClicked fires.
        if(_entitySelectionEnabled && e.button == PointerEventData.InputButton.Left)
        {
            _selectedTile = null;

            GameEntity clickedEntity = _entityUnderMouse;
            GameEntity selectedEntity = Singleton<GameManager>.Instance.SelectionMgr.SelectedEntity;
            if( _cursorMode == ESurfaceHoverTileCursor.Normal )
            {
                if (selectedEntity != null)
                {
                    Singleton<GameManager>.Instance.SelectionMgr.SetSelectedClickEntity(clickedEntity);
                }
                else 
                {
                    Singleton<GameManager>.Instance.SelectionMgr.SetSelectedClickEntity(clickedEntity);
                }
            }

            // Passes _hoverTile, which keeps its last value if recent raycasts missed.
            if(CBMapTileClicked != null)
            {
                CBMapTileClicked(_hoverTile);
            }
        }

        // A right-click always clears the selection, whatever the drag flag says.
        if (e.button == PointerEventData.InputButton.Right)
        {
            Singleton<GameManager>.Instance.SelectionMgr.SetSelectedClickEntity( null );
        }
    }

    //-------------
    public void ImageScroll(BaseEventData eventData)
    {
    }
    //=============================================

}
