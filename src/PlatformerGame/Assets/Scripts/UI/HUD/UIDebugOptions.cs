/*
 * Provides a debug window, drawn only while _showWin is set, that shows decor and room data for
 * the cell under the mouse and offers a button that calls Die on every colonist.
 */
using UnityEngine;


public class UIDebugOptions : MonoBehaviour {

	private bool _showWin = false;
	private Rect _contentRect;
	private float _winWidth = 500;
	private float _winheight = 400;
	private Rect _winRect = new Rect(0, 0, 500, 400);
	private Vector2 _jobScrollPos = Vector2.zero;


	void Start() {
		// Centres the window; a 500 by 400 window on a 1920 by 1080 screen starts at 710, 340.
		_winRect = new Rect(Screen.width * 0.5f - _winWidth * 0.5f, Screen.height * 0.5f - _winheight * 0.5f, _winWidth, _winheight);
		// Insets the content 10 units at the sides, 25 at the top and 10 at the bottom.
		_contentRect = new Rect(_winRect.x + 10, _winRect.y + 25, _winRect.width - 20, _winRect.height - 35);
	}

	void OnGUI() {
		if(!_showWin) {
			return;
		}

		_winRect = GUI.Window(0, _winRect, DebugWinFunc, "Debug Window");
	}

	void DebugWinFunc(int id) {
		GUILayout.BeginArea(_contentRect);

		Cell cell = GameManager.Instance.MouseCtrlr.CellUnderMouseBottom;
		if (cell != null) {
			GUILayout.Label("Cell Decor: " + cell.DecorLevel);
			var room = GameManager.Instance.RoomMgr.GetRoomAtCell(cell);
			if (room != null) {
				GUILayout.Label("Room: " + room.DisplayName);
				GUILayout.Label("Room Cells: " + room.CellCount);
			}
		}

		if(GUILayout.Button("Kill All")) {
			foreach(var c in GameManager.Instance.ColonistMgr.Colonists) {
				c.Die("Kill All Command");
			}
		}

		GUILayout.EndArea();
	}

	void Update() {
		if(Input.GetKeyDown(KeyCode.F3)) {

		}
	}

}
