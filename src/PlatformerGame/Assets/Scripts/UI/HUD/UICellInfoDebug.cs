/*
 * Shows a debug overlay: Update caches the entity and cell under the mouse each frame, and OnGUI
 * draws a scrollable width-by-height box in the bottom-right screen corner listing the cell's
 * layers and their entities, then the hovered entity's name and position.
 */
using UnityEngine;

public class UICellInfoDebug : MonoBehaviour {

	public int width;
	public int height;

	GameEntity entity;
	Cell cell;

	Vector2 _scrollPos = Vector2.zero;
	Vector2 _layersScrollPos = Vector2.zero;

	void Update() {
		entity = GameManager.Instance.MouseCtrlr.EntityUnderMouse;
		cell = GameManager.Instance.MouseCtrlr.CellUnderMouseBottom;
	}

	void OnGUI() {
		// Nothing is drawn unless an entity is hovered, even when a cell is.
		if (entity == null) {
			return;
		}

		GUILayout.BeginArea(new Rect(Screen.width-width, Screen.height-height, width, height));
		_scrollPos = GUILayout.BeginScrollView(_scrollPos);

		if (cell != null) {
			foreach (var layer in cell.Layers) {
				_layersScrollPos = GUILayout.BeginScrollView(_layersScrollPos);
				GUILayout.Label("Layer(" + layer.EntityCount + "): " + layer.Name);
				foreach (var e in layer.Entities) {
					GUILayout.Label("Entity Name: " + e.Name);
					GUILayout.Label("Entity Components(" + e.Components.Count + ")");
				}
				GUILayout.EndScrollView();
			}
		}

		GUILayout.Label("Entity Name: " + entity.Name);
		GUILayout.Label("Entity Position: " + entity.GameObjectComp.GameObject.transform.position.ToString());

		GUILayout.EndScrollView();
		GUILayout.EndArea();
		
	}

}
