/*
 * Shows a draggable debug window that lists each room's name and cell count. Nothing is drawn
 * until Update has cached the game manager's room manager.
 */
using UnityEngine;

public class UIDebugRooms : MonoBehaviour {

    private RoomManager roomMgr;
    public Rect _winRect = new Rect(10, 10, 350, 400);
    void Update() {
        // This runs every frame, so the window appears once a room manager exists. If the manager
        // later becomes null, the last cached one is kept.
        if (Singleton<GameManager>.Instance.RoomMgr != null) {
            this.roomMgr = Singleton<GameManager>.Instance.RoomMgr;
        }

        
    }

    private void OnGUI() {
        if (this.roomMgr == null) {
            return;
        }
        this._winRect = GUILayout.Window(0, _winRect, WinFunc, "Rooms Manager", GUILayout.Width(200));
    }

    private void WinFunc(int id) {
        foreach(GDRoom room in roomMgr.Rooms) {

            GUILayout.Label(room.Name);
            GUILayout.Label("Cell Count: " + room.CellCount);
        }

        GUI.DragWindow();
    }
}
