/*
 * Draws a debug window titled Job Manager through Unity's immediate-mode GUI on each OnGUI pass,
 * and keeps the rectangle it returns in _winRect.
 */
using UnityEngine;

public class UIDebugJobList : MonoBehaviour {
    public Rect _winRect = new Rect(10, 10, 350, 400);
    private Vector2 _scrollVec = Vector2.zero;
    private void Start() {
        _scrollVec = Vector2.zero;
    }

    private void OnGUI() {
        _winRect = GUILayout.Window(1, _winRect, WinFunc, "Job Manager", GUILayout.Width(200));
    }

    private void WinFunc(int id) {


    }

}
