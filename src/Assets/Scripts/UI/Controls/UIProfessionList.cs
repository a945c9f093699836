/*
 * Rebuilds a colonist's profession list from a map of profession id to level. It spawns one toggle
 * row per id found in the game data and puts every row into this object's toggle group; unknown
 * ids are skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MF;

public class UIProfessionList : MonoBehaviour {
	public GameObject ListContent;
	public GameObject ListItemPrefab;
	
	public void SetData(EColonist colonist, Dictionary<string,float> professions) {
		GenUtil.DestroyChildren(ListContent.transform);
		
		foreach(KeyValuePair<string,float> profLevel in professions) {

			GDProfession prof = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDProfession>(profLevel.Key,false);
			if (prof != null) {
				GameObject gobj = GameObject.Instantiate(ListItemPrefab);
				
				gobj.transform.SetParent(ListContent.transform, false);

				// The whole part is the level and the fraction is progress, so 3.25 gives level 3
				// at 0.25.
				float levelProgress = profLevel.Value - Mathf.Floor(profLevel.Value);
				
				UIProfessionListItem item = gobj.GetComponent<UIProfessionListItem>();
				item.SetData(colonist, prof.Name, prof.DisplayName, (int)Mathf.Floor(profLevel.Value),levelProgress);
				item.SetToggleGroup(GetComponent<ToggleGroup>());
			}
		}
	}
}
