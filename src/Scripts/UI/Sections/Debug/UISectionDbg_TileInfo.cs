/*
 * Debug info section describing the grid cell under the mouse: coordinates, world position,
 * hovered entity, hit normal, walkability, decor and the room it belongs to. Build adds the text
 * rows, subscribes to the mouse controller's cell-changed callback and creates a highlight
 * GameObject with a mesh filter and renderer. Destroy destroys that object and unsubscribes. The
 * room rows are rewritten only when the room under the cursor differs from the cached one.
 */
using UnityEngine;

[UITabID("tab_debug_info")]
public class UISectionDbg_TileInfo : UISectionContainer
{
	UISectionItemText				_roomNameText;
	UISectionItemText				_roomTileCountText;
	UISectionItemText				_decorLevelText;
	UISectionItemText				_walkableText;
	UISectionItemText				_coordsText;
	UISectionItemText				_wolrdCoordsText;
	UISectionItemText				_entityText;
	UISectionItemText				_hitInfoNormal;

	/// <summary>
	/// Room from the last update, compared by reference so the room rows are not rewritten while
	/// the cursor moves within one room.
	/// </summary>
	GDRoom							_roomUnderMouse;

	GameObject						_roomHighlightGO;
	MeshRenderer					_roomHightRenderer;
	MeshFilter						_roomHightMeshFilter;

	///////////////////////////////////////////////////////////////////////////////

	public UISectionDbg_TileInfo() { }
	
	///////////////////////////////////////////////////////////////////////////////

	public override void Build()
	{
		base.Build();

		SetHeader(ExtString.Translate("uisecheader.dbg_tileinfo"));

		//register
		MF.Core.GM.MouseController.CBCellUnderMouseChanged += OnCellUnderMouseChanged;

		_coordsText			= _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		_wolrdCoordsText	= _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		_entityText			= _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		_hitInfoNormal		= _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		_walkableText		= _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;

		_roomNameText		= _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		_roomTileCountText	= _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		_decorLevelText		= _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;


		// A new GameObject has no parent, so it lives in the scene independently of the UI and
		// Destroy must destroy it explicitly.
		_roomHighlightGO		= new GameObject("RoomHighlightGO");
		_roomHightMeshFilter	= _roomHighlightGO.AddComponent<MeshFilter>();
		_roomHightRenderer		= _roomHighlightGO.AddComponent<MeshRenderer>();
	}

	///////////////////////////////////////////////////////////////////////////////

	public override void Destroy()
	{
		base.Destroy();

		Object.Destroy(_roomHighlightGO);
		_roomHightRenderer		= null;
		_roomHightMeshFilter	= null;

		Singleton<GameManager>.Instance.MouseCtrlr.CBCellUnderMouseChanged -= OnCellUnderMouseChanged;
	}

	///////////////////////////////////////////////////////////////////////////////
	// event handlers
	///////////////////////////////////////////////////////////////////////////////

	private void OnCellUnderMouseChanged(Cell c)
	{
		// A null cell leaves every row at its last value.
		if(c == null)
			return;

		var room = Singleton<GameManager>.Instance.RoomMgr.GetRoomAtCell(c);
		
		// The cache starts null, so hovering a cell outside any room does not trigger an update,
		// and the room rows stay blank until a room is entered.
		if(room != _roomUnderMouse)
		{
			UpdateRoomInfo(room);
		}

		_coordsText.SetDescriptor(string.Format("Grid Coords: {0}, {1}", c.GridPosition.x, c.GridPosition.y));
		_wolrdCoordsText.SetDescriptor(string.Format("World Position: {0}", c.WorldPosition.ToString()));
		_entityText.SetDescriptor(string.Format("Entity Under Cursor: {0}", MF.Core.GM.MouseController.EntityUnderMouse == null ? "None" : MF.Core.GM.MouseController.EntityUnderMouse.DisplayName));
		_hitInfoNormal.SetDescriptor(string.Format("Mouse Hit Normal: {0}", MF.Core.GM.MouseController.EntityHitInfo.normal));
		_walkableText.SetDescriptor(string.Format("Walkable: {0}", c.IsWalkable().ToString()));
		// Decor is read from the cell, so it updates on every move even when the room rows do not.
		_decorLevelText.SetDescriptor(string.Format("Decor: {0}", c.DecorLevel));
	}

	/// <summary>
	/// The room name covers three cases: no room shows None, a room without flooring shows No
	/// Flooring, and otherwise the floor's display name is shown. The tile count is N/A only when
	/// there is no room.
	/// </summary>
	private void UpdateRoomInfo(GDRoom room)
	{
		_roomUnderMouse = room;

		if(_roomUnderMouse == null)
		{
			_roomNameText.SetDescriptor(string.Format("Room Type: {0}", "None"));
		}
		else if(_roomUnderMouse.Floor == null)
		{
			_roomNameText.SetDescriptor(string.Format("Room Type: {0}", "No Flooring"));
		}
		else
		{
			_roomNameText.SetDescriptor(string.Format("Room Type: {0}", _roomUnderMouse.Floor.DisplayName));
		}

		_roomTileCountText.SetDescriptor(string.Format("Room Tile Count: {0}", _roomUnderMouse == null ? "N/A" : _roomUnderMouse.CellCount.ToString()));
	}
	
}
