/*
 * Tracks where the camera's four screen corners meet the ground plane y = 0, and announces camera
 * movement. Each frame, Update compares the camera's position with the last one seen. On a change
 * it recomputes the corner points and then invokes CBCameraMoved, so listeners can read up-to-date
 * corner properties inside the callback.
 */
using System;
using UnityEngine;

public class CameraMetrics : MonoBehaviour
{
    private Vector3 _vpTopLeft;
    private Vector3 _vpTopRight;
    private Vector3 _vpBottomLeft;
    private Vector3 _vpBottomRight;

    private Plane _viewPortCollisionPlane;

    /// <summary>
    /// Starts at the origin, so a camera placed exactly at (0,0,0) gets no corner points until it
    /// first moves.
    /// </summary>
    private Vector3 _prevPosition = Vector3.zero;

    private Camera _camera;

    public Action<Camera, Vector3> CBCameraMoved = null;


    #region unity messages

    private void Start()
    {
        _camera = GetComponent<Camera>();

        _viewPortCollisionPlane = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));
    }

    private void OnDestroy()
    {
        CBCameraMoved = null;
    }

    private void Update()
    {
        // Only position is compared, so a rotation or field-of-view change alone does not refresh
        // the corners.
        if (_prevPosition != _camera.transform.position)
        {
            _prevPosition = _camera.transform.position;
            UpdateViewportPoints();

            if (CBCameraMoved != null)
            {
                CBCameraMoved(_camera, _prevPosition);
            }
        }
    }

    #endregion

    #region Public Functions

    public Camera Camera => _camera;

    public Vector3 ViewportTopLeftPoint => _vpTopLeft;
    public Vector3 ViewportTopRightPoint => _vpTopRight;
    public Vector3 ViewportBottomLeftPoint => _vpBottomLeft;
    public Vector3 ViewportBottomRightPoint => _vpBottomRight;

    #endregion

    #region Private Functions

    private void UpdateViewportPoints()
    {
        //Create rays from the screen corners
        Ray screenTopLeft = _camera.ScreenPointToRay(new Vector3(0, Screen.height, 0));
        // Screen coordinates start at the bottom-left, so y = Screen.height is the top edge.
        Ray screenTopRight = _camera.ScreenPointToRay(new Vector3(Screen.width, Screen.height, 0));
        Ray screenBottomLeft = _camera.ScreenPointToRay(new Vector3(0, 0, 0));
        Ray screenBottomRight = _camera.ScreenPointToRay(new Vector3(Screen.width, 0, 0));

        //Initialise the enter variable
        float enter;

        //Compute ray to plane collision
        if (_viewPortCollisionPlane.Raycast(screenTopLeft, out enter))
        {
            // Reached only on a hit. A corner ray that misses the plane, for example one aimed at
            // or above the horizon, leaves that corner's previous value in place.
            _vpTopLeft = screenTopLeft.GetPoint(enter);
        }

        if (_viewPortCollisionPlane.Raycast(screenTopRight, out enter))
        {
            _vpTopRight = screenTopRight.GetPoint(enter);
        }

        if (_viewPortCollisionPlane.Raycast(screenBottomLeft, out enter))
        {
            _vpBottomLeft = screenBottomLeft.GetPoint(enter);
        }

        if (_viewPortCollisionPlane.Raycast(screenBottomRight, out enter))
        {
            _vpBottomRight = screenBottomRight.GetPoint(enter);
        }
    }

    #endregion
}
