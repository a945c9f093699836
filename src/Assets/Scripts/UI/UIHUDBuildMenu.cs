/*
 * Shows a build menu for one structure category: a list of buttons for buildable GameData and an
 * info panel for the hovered or selected item. Init sets the category, clears the info panel,
 * rebuilds the list and subscribes to selection changes, which close the menu. Clicking a build
 * button hides the menu, switches the camera mode to suit the item and gives the item to the
 * construction manager as a zone or a structure.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class UIHUDBuildMenu : UIWindowPanel
{
	[Header("Info Panel")]
	public GameObject InfoContent;
	public Text InfoTitle;
	public Text InfoDescription;
	public GameObject ResourceListArea;
	public GameObject ResourceItemPrefab;
	public UIHUDBuildItemInfo BuildItemInfoController;

	[Header("List Section")]
	public GameObject ListBtnPrefab;
	public GameObject ListContentArea;

	[Header("Options")]
	public bool PlanetSurface;

	/// <summary>
	/// Cleared in Hide, so Init must run again before the list is rebuilt, because CreateButtonList
	/// and AddButtonItem read its Name.
	/// </summary>
	private GDUIStructCat _activeCategory;

	public void Init(GDUIStructCat category)
	{
		SetHeaderText(category.DisplayName);
		_activeCategory = category;

		HideInfo();
		CreateButtonList();

		BuildItemInfoController.Init();

		// Any selection change calls Hide, so selecting an entity closes the menu.
		Singleton<GameManager>.Instance.SelectionMgr.RegisterSelectionChangedCB(this.OnSelectionChanged);
	}

	public GDUIStructCat ActiveCategory
	{
		get { return _activeCategory; }
	}

	#region Overrides

	public override void Show()
	{
		base.Show();

		// Show and Hide keep this window registered for escape handling only while it is visible.
		MF.Core.GM.UIMgr.RegisterEscapeWindow(this);
	}

	public override void Hide()
	{
		base.Hide();

		_activeCategory = null;

		MF.Core.GM.UIMgr.UnregisterEscapeWindow(this);
	}

	#endregion // Overrides

	public void HideInfo()
	{
		var canvGrp = InfoContent.GetComponent<CanvasGroup>();
		// Fading and blocking raycasts hide the panel without deactivating it; SetData(null) then
		// empties the info section.
		canvGrp.alpha = 0f;
		canvGrp.blocksRaycasts = false;

		BuildItemInfoController.SetData(null);
	}

	public void ShowInfo(GameData gd)
	{
		var canvGrp = InfoContent.GetComponent<CanvasGroup>();
		canvGrp.alpha = 1f;
		canvGrp.blocksRaycasts = true;

		BuildItemInfoController.SetData(gd);
	}

	private void CreateItemQtyInfoItem(KeyValuePair<string, int> item)
	{
		GameObject itemBtn = Instantiate(ResourceItemPrefab);
		itemBtn.transform.SetParent(ResourceListArea.transform, false);

		GDItem gdItem = Singleton<GameManager>.Instance.GameDataDB.FindGameData(item.Key) as GDItem;

		UIItemQty ctrl = itemBtn.GetComponent<UIItemQty>();
		ctrl.SetItem(gdItem, item.Value);
	}

	private void CreateButtonList()
	{
		GenUtil.DestroyChildren(ListContentArea.transform);

		List<GameData> buildables = null;

		if (PlanetSurface)
		{
			// Surface mode lists outposts only, but AddButtonItem below still filters them by
			// category.
			buildables = MF.Core.GM.DB.GetAllOfType(typeof(ESurfaceOutpost));
		}
		else
		{
			// The debug category collects structures and zones that have no ui_struct_cat value.
			if (_activeCategory.Name == "uisc_debug")
			{
				buildables = MF.Core.GM.DB.GetAllOfType(typeof(GameData))
					.Where(gd => (gd is EStructure || gd is GDZone) && string.IsNullOrEmpty(gd.GetPropertyValue<string>("ui_struct_cat"))).ToList();
			}
			else
			{
				buildables = MF.Core.GM.DB.GetAllOfType(typeof(GameData))
					.Where(gd => (gd is EStructure || gd is GDZone) && gd.GetPropertyValue<string>("ui_struct_cat") == _activeCategory.Name).ToList();
			}
		}

		foreach (var build in buildables)
		{
			// don't show research required objects unless we're in debug
			if (!MF.Core.GM.DebugMgr.DebugOn && build.NeedsResearchComplete)
			{
				continue;
			}

			AddButtonItem(build);
		}
	}

	private void AddButtonItem(GameData gd)
	{
		// do we have to allow debug only items?
		var cat = gd.GetPropertyValue<string>("ui_struct_cat");
		bool addItem = false;
		// Items without a category are added only when the active category has debug_only set;
		// otherwise the item's category must equal the active name.
		if (_activeCategory.GetPropertyValue<bool>("debug_only") && string.IsNullOrEmpty(cat))
		{
			addItem = true;
		}
		else if (cat == _activeCategory.Name)
		{
			addItem = true;
		}

		if (addItem)
		{
			GameObject buildableBtn = Instantiate(ListBtnPrefab, ListContentArea.transform, false) as GameObject;
			buildableBtn.GetComponent<UIHUDBuildObjectListItem>().Init(this, gd);
		}
	}

	private void OnSelectionChanged(GameEntity e)
	{
		Hide();
	}

	public void OnBuildObjectBtnClicked(GameData gd)
	{
		Hide();

		// Conduits switch to their network's view; anything else goes to Facility unless the
		// planet map is showing.
		if (gd.Name == "power_conduit")
		{
			Singleton<GameManager>.Instance.CameraMgr.SetCameraMode(CameraManager.CameraMode.Power);
		}
		else if (gd.Name == "water_conduit")
		{
			Singleton<GameManager>.Instance.CameraMgr.SetCameraMode(CameraManager.CameraMode.Water);
		}
		else if (MF.Core.GM.CameraMgr.Mode != CameraManager.CameraMode.PlanetMap)
		{
			Singleton<GameManager>.Instance.CameraMgr.SetCameraMode(CameraManager.CameraMode.Facility);
		}

		if (gd is GDZone)
		{
			// build zone
			MF.Core.GM.ConstructionMgr.SetBuildZone(gd as GDZone);

			// camera goes to zone mode
			Singleton<GameManager>.Instance.CameraMgr.SetCameraMode(CameraManager.CameraMode.Zones);
		}
		else
		{
			Singleton<GameManager>.Instance.ConstructionMgr.SetBuildStructure(gd.Name);
		}
	}
}
