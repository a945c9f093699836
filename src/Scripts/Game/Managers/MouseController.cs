using UnityEngine;
using System;
using System.Collections.Generic;
using MF.Core;
using UnityEngine.EventSystems;

/// <summary>
/// What the mouse points at in the facility and what it does there. Every frame (in UpdateRaw, so also while the
/// game is paused) the mouse ray of the facility camera gives the point under the mouse on the floor
/// (Position3D, its cell CellUnderMouseBottom), the first cell whose contents the ray meets from above
/// (CellUnderMouseTop) and the entity whose collider it hits (EntityUnderMouse). Clicks are reported with their
/// button (CBMouseClick) and, for a left click in the world (not on the UI), to the click callbacks; a left
/// press in the world starts a drag over the cells between the press and the mouse (start, dragging, end
/// callbacks). No cells are picked in the planet map view: the planet map window picks its own tiles.
/// </summary>
public class MouseController : IManager, IManagerUpdate
{
    public enum EMouseButton { Left, Right, Middle };

    // Mouse movement (pixels) between press and release up to which a press counts as a click.
    private const float CLICK_MAX_MOVE = 10f;
    // The cells' contents are looked for from this height down (world units), in steps along the ray.
    private const float CELL_TOP_SCAN_HEIGHT = 4f;
    private const float CELL_TOP_SCAN_STEP = 0.25f;
    private const int LAYER_IGNORE_RAYCAST = 2;
    private const int LAYER_UI = 5;

    private Cell _cellUnderMouseBottom;
    private Cell _cellUnderMouseTop;
    private GameEntity _entityUnderMouse;
    private RaycastHit _entityHitInfo;
    private Vector3 _position3D;

    private Plane _floorPlane;

    private bool[] _buttonPressed;
    private bool[] _pressOverUI;
    private Vector3[] _pressPosition;

    private bool _dragging;
    private Cell _dragStartCell;
    private Cell _dragCurrentCell;

    private Action _mouseClickCB;
    private Action<Cell> _startMouseDragCB;
    private Action<Cell[]> _mouseDraggingCB;
    private Action<Cell[]> _endMouseDragCB;

    public Action<EMouseButton> CBMouseClick;
    public Action<Cell> CBCellUnderMouseChanged;
    public Action<Vector3> CBMousePositionChanged;

    public MouseController()
    {
        _floorPlane = new Plane(Vector3.up, Vector3.zero);
        _buttonPressed = new bool[3];
        _pressOverUI = new bool[3];
        _pressPosition = new Vector3[3];
        ClearMouseState();
    }

    // UNDER THE MOUSE ==================
    public Cell CellUnderMouseBottom { get { return _cellUnderMouseBottom; } }
    public Cell CellUnderMouseTop { get { return _cellUnderMouseTop; } }
    public GameEntity EntityUnderMouse { get { return _entityUnderMouse; } }
    public RaycastHit EntityHitInfo { get { return _entityHitInfo; } }
    public Vector3 Position3D { get { return _position3D; } }

    // CALLBACKS ==================
    public void RegisterMouseClickCB(Action cb) { _mouseClickCB += cb; }
    public void UnregisterMouseClickCB(Action cb) { _mouseClickCB -= cb; }
    public void RegisterStartMouseDragCB(Action<Cell> cb) { _startMouseDragCB += cb; }
    public void UnregisterStartMouseDragCB(Action<Cell> cb) { _startMouseDragCB -= cb; }
    public void RegisterMouseDraggingCB(Action<Cell[]> cb) { _mouseDraggingCB += cb; }
    public void UnregisterMouseDraggingCB(Action<Cell[]> cb) { _mouseDraggingCB -= cb; }
    public void RegisterEndMouseDragCB(Action<Cell[]> cb) { _endMouseDragCB += cb; }
    public void UnregisterEndMouseDragCB(Action<Cell[]> cb) { _endMouseDragCB -= cb; }

    // RAW UPDATE ==========================
    public void UpdateRaw(float deltaTime)
    {
        if (GM.GameMgr.Mode != GameMode.GameWorld)
        {
            return;
        }

        bool overUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();

        UpdateUnderMouse();
        UpdateButton(EMouseButton.Left, overUI);
        UpdateButton(EMouseButton.Right, overUI);
        UpdateButton(EMouseButton.Middle, overUI);
    }

    public void Update(float deltaTime)
    {
    }

    public void Reset()
    {
        ClearMouseState();
    }

    public void OnGameModeChange(GameMode mode)
    {
        if (mode != GameMode.GameWorld)
        {
            ClearMouseState();
        }
    }

    private void ClearMouseState()
    {
        _cellUnderMouseBottom = null;
        _cellUnderMouseTop = null;
        _entityUnderMouse = null;
        _entityHitInfo = new RaycastHit();
        _position3D = Vector3.zero;
        _dragging = false;
        _dragStartCell = null;
        _dragCurrentCell = null;

        for (int i = 0; i < _buttonPressed.Length; i++)
        {
            _buttonPressed[i] = false;
            _pressOverUI[i] = false;
        }
    }

    // UNDER THE MOUSE ==================
    private Camera FacilityCamera()
    {
        CameraManager camMgr = GM.CameraMgr;
        if (camMgr == null || camMgr.Mode == CameraManager.CameraMode.PlanetMap)
        {
            return null;
        }

        Camera cam = camMgr.Main;
        return cam != null ? cam : Camera.main;
    }

    private void UpdateUnderMouse()
    {
        Camera cam = FacilityCamera();
        FaciltyData facility = GM.WorldMgr.GetFacility();

        Cell bottom = null;
        Cell top = null;
        GameEntity entity = null;
        RaycastHit entityHit = new RaycastHit();
        Vector3 position = _position3D;

        if (cam != null && facility != null)
        {
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);

            float floorDistance;
            if (_floorPlane.Raycast(ray, out floorDistance))
            {
                position = ray.GetPoint(floorDistance);
                bottom = facility.CellAt(position);
                top = CellTopAlongRay(ray, floorDistance, facility);
            }

            // Entities are picked by their colliders (ColliderToEntity); build previews ignore raycasts,
            // planet map objects belong to the planet camera.
            int layerMask = ~((1 << LAYER_IGNORE_RAYCAST) | (1 << LAYER_UI) | (1 << GLookup.CAMERA_LAYER_PLANET));
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, cam.farClipPlane, layerMask))
            {
                ColliderToEntity colliderToEntity = hit.collider.GetComponent<ColliderToEntity>();
                if (colliderToEntity == null)
                {
                    colliderToEntity = hit.collider.GetComponentInParent<ColliderToEntity>();
                }

                if (colliderToEntity != null && colliderToEntity.Entity != null && !colliderToEntity.Entity.Destroyed)
                {
                    entity = colliderToEntity.Entity;
                    entityHit = hit;
                }
            }
        }

        if (top == null)
        {
            top = bottom;
        }

        _cellUnderMouseTop = top;
        _entityUnderMouse = entity;
        _entityHitInfo = entityHit;

        if (position != _position3D)
        {
            _position3D = position;
            if (CBMousePositionChanged != null)
            {
                CBMousePositionChanged(_position3D);
            }
        }

        if (bottom != _cellUnderMouseBottom)
        {
            _cellUnderMouseBottom = bottom;
            if (CBCellUnderMouseChanged != null)
            {
                CBCellUnderMouseChanged(_cellUnderMouseBottom);
            }
        }
    }

    // The first cell whose contents (its bounds) the ray meets, looking from CELL_TOP_SCAN_HEIGHT down to the floor.
    private Cell CellTopAlongRay(Ray ray, float floorDistance, FaciltyData facility)
    {
        float startDistance = 0f;
        if (ray.direction.y < 0f && ray.origin.y > CELL_TOP_SCAN_HEIGHT)
        {
            startDistance = (ray.origin.y - CELL_TOP_SCAN_HEIGHT) / -ray.direction.y;
        }

        Cell topCell = null;
        float topDistance = float.MaxValue;
        Cell lastCell = null;

        for (float d = startDistance; ; d += CELL_TOP_SCAN_STEP)
        {
            bool last = d >= floorDistance;
            Cell c = facility.CellAt(ray.GetPoint(last ? floorDistance : d));

            if (c != null && c != lastCell)
            {
                lastCell = c;

                Bounds bounds = c.GetBounds();
                float hitDistance;
                if (bounds.size.y > 0f && bounds.IntersectRay(ray, out hitDistance) && hitDistance < topDistance)
                {
                    topCell = c;
                    topDistance = hitDistance;
                }
            }

            if (last)
            {
                break;
            }
        }

        return topCell;
    }

    // BUTTONS ==================
    private void UpdateButton(EMouseButton button, bool overUI)
    {
        int index = (int)button;

        if (Input.GetMouseButtonDown(index))
        {
            _buttonPressed[index] = true;
            _pressOverUI[index] = overUI;
            _pressPosition[index] = Input.mousePosition;

            if (button == EMouseButton.Left && !overUI)
            {
                StartDrag();
            }
        }

        if (button == EMouseButton.Left && _dragging && Input.GetMouseButton(index))
        {
            UpdateDrag();
        }

        if (Input.GetMouseButtonUp(index))
        {
            if (button == EMouseButton.Left && _dragging)
            {
                EndDrag();
            }

            if (_buttonPressed[index] && (Input.mousePosition - _pressPosition[index]).magnitude <= CLICK_MAX_MOVE)
            {
                if (CBMouseClick != null)
                {
                    CBMouseClick(button);
                }

                if (button == EMouseButton.Left && !_pressOverUI[index] && !overUI && _mouseClickCB != null)
                {
                    _mouseClickCB();
                }
            }

            _buttonPressed[index] = false;
        }
    }

    // DRAG ==================
    // The cell the mouse shows: the top of what it points at.
    private Cell DragCell()
    {
        return _cellUnderMouseTop != null ? _cellUnderMouseTop : _cellUnderMouseBottom;
    }

    private void StartDrag()
    {
        Cell cell = DragCell();
        if (cell == null)
        {
            return;
        }

        _dragging = true;
        _dragStartCell = cell;
        _dragCurrentCell = cell;

        if (_startMouseDragCB != null)
        {
            _startMouseDragCB(_dragStartCell);
        }

        if (_mouseDraggingCB != null)
        {
            _mouseDraggingCB(DragCells());
        }
    }

    private void UpdateDrag()
    {
        Cell cell = DragCell();
        if (cell == null || cell == _dragCurrentCell)
        {
            return;
        }

        _dragCurrentCell = cell;

        if (_mouseDraggingCB != null)
        {
            _mouseDraggingCB(DragCells());
        }
    }

    private void EndDrag()
    {
        Cell cell = DragCell();
        if (cell != null)
        {
            _dragCurrentCell = cell;
        }

        Cell[] cells = DragCells();
        _dragging = false;
        _dragStartCell = null;
        _dragCurrentCell = null;

        if (_endMouseDragCB != null)
        {
            _endMouseDragCB(cells);
        }
    }

    // The cells of the rectangle from the drag's start cell to its current cell.
    private Cell[] DragCells()
    {
        FaciltyData facility = GM.WorldMgr.GetFacility();
        if (facility == null || _dragStartCell == null || _dragCurrentCell == null)
        {
            return new Cell[0];
        }

        int minX = Mathf.Min(_dragStartCell.GridPosition.x, _dragCurrentCell.GridPosition.x);
        int maxX = Mathf.Max(_dragStartCell.GridPosition.x, _dragCurrentCell.GridPosition.x);
        int minY = Mathf.Min(_dragStartCell.GridPosition.y, _dragCurrentCell.GridPosition.y);
        int maxY = Mathf.Max(_dragStartCell.GridPosition.y, _dragCurrentCell.GridPosition.y);

        List<Cell> cells = new List<Cell>();
        for (int y = minY; y <= maxY; y++)
        {
            for (int x = minX; x <= maxX; x++)
            {
                Cell c = facility[x, y];
                if (c != null)
                {
                    cells.Add(c);
                }
            }
        }

        return cells.ToArray();
    }
}
