/*
 * Fills a container with one colonist-group item per ColonistCaps key, cloned from an inactive
 * template that lives inside the container.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIHUDColonistGroups : MonoBehaviour {

	public GameObject Container;
	public GameObject GroupPrefab;

	private List<UISectionItemColonistGroup> _groups;

	void Start() {
		_groups = new List<UISectionItemColonistGroup>();

		GroupPrefab.SetActive(false);

		Clear();
		LoadGroups();
	}

	private void OnDestroy() {
		// Destroys each item held in _groups before releasing the list.
		foreach (var p in _groups) {
			p.Destroy();
		}
		_groups.Clear();
		_groups = null;
	}

	void Clear() {
		// The template is detached while the container's children are destroyed so it survives,
		// then put back.
		GroupPrefab.transform.SetParent(null);
		GenUtil.DestroyChildren(Container.transform);
		GroupPrefab.transform.SetParent(Container.transform);
	}

	void LoadGroups() {
		foreach (var c in MF.Core.GM.ColonistMgr.ColonistCaps) {
			GameObject btnObj = Instantiate(GroupPrefab, Container.transform);
			UISectionItemColonistGroup btn = btnObj.GetComponent<UISectionItemColonistGroup>();
			btn.SetColonistGroup(c.Key, false);
			btnObj.SetActive(true);
		}
	}

}
