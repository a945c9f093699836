using UnityEngine;

public static class GameObjectUtil {

	/// <summary>
	/// Puts m in every material slot of each active renderer under go, including go itself. A null
	/// go or m does nothing.
	/// </summary>
	public static void SetMaterial(this GameObject go, Material m){
		if(go == null || m == null){
			return;
		}
		Renderer[] childRenderer = go.GetComponentsInChildren<Renderer>();
		foreach(Renderer rend in childRenderer){
			//!+ O Warning, this can be expensive for too-much renderers that has multiple materials.
			if(rend.sharedMaterials.Length > 1){
				// sharedMaterials hands back an array copy, so the edited array must be assigned
				// back.
				Material[] mats = rend.sharedMaterials;
				for(int i = 0; i < rend.sharedMaterials.Length; i++){
					mats[i] = m;
				}
				rend.sharedMaterials = mats;
			} else {
				rend.sharedMaterial = m;
			}
		}
	}

}
