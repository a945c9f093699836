/*
 * Fills a scroll panel with one build button per game data item of a configured type and sizes the
 * panel to fit; Update retries each frame until the game data database reports loaded items, then
 * runs once.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class UIBuildItemList : MonoBehaviour {

	public GameObject ContentPanel;
	public GameObject BtnPrefab;
	public string ObjectTypeStr;

	private bool initialized = false;

	void Update() {
		if (!initialized) {
			if (GameManager.Instance.GameDataDB.LoadedItemsCount > 0) {
				// Type.GetType only finds types in this assembly or the core library unless the
				// name is assembly-qualified.
				var t = Type.GetType(ObjectTypeStr);
				if (t == null) {
					Debug.LogError(this + " :: Error Building Item List. Object Type '" + ObjectTypeStr + 
						"' not found in assembly.");
					initialized = true;
					return;
				}
				List<GameData> objects = GameManager.Instance.GameDataDB.GetAllOfType(t);

				int startingY = 0;
				foreach (var obj in objects) {
					GameObject btn = Instantiate(BtnPrefab, ContentPanel.transform, false);
					btn.GetComponent<UIBuildItemBtn>().SetEntity(obj);
					// Each button adds 20 units of height, so five items give a 100-unit panel.
					startingY += 20;
				}

				var f = ContentPanel.GetComponent<RectTransform>();
				var sD = f.sizeDelta;
				sD.y = startingY;
				f.sizeDelta = sD;

				initialized = true;
			}
		}
	}
}
