/*
 * Draws a zone's cells as a flat, tinted quad mesh on the zone's GameObject and flashes newly
 * added cells. Cell add, remove, validity and visibility events from the parent GDZone each
 * trigger a full mesh rebuild. The rebuild also records where each cell's quad sits in the vertex
 * arrays. Added cells are queued, and a looping coroutine takes them off the queue. For each one
 * it starts a short per-cell fade that writes vertex alphas through the recorded quad index. Each
 * quad's UV tile is picked from which neighbouring cells are also in the zone.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class CZoneHighlight : EntityComponent
{
	private CGameObject					    _gameObject = null;
	private CTransform						_transform = null;
	private Material						_highlightMaterial = null;

	private Mesh							_cellsMesh = null;

	private YieldRoutine					_animateCellsRoutine = null;
	/// <summary>
	/// Maps each cell to its quad's position in the current mesh (quad n uses vertices 4n to 4n+3).
	/// Rebuilt on every refresh.
	/// </summary>
	private Dictionary<Cell,int>			_cellMeshStartIndices = null;
	/// <summary>
	/// Filled by OnCellsAdded and drained by AnimateAddedCells.
	/// </summary>
	private Queue<Cell>						_cellsToBeAnimated = null;
	private List<Cell>						_addedCells = null;

	private GDZone							_parentZone = null;

	private Color							_colorAlphaIncrement = new Color(0,0,0,0.5f);

	/// <summary>
	/// Child GameObject name used by UpdateBorderCellVisuals to find or create its separate border
	/// mesh.
	/// </summary>
	private static string BorderHighlightGOName = "BorderHighlightCells";


	//-------------------------------
	// Initialization
	//-------------------------------

	public CZoneHighlight()
	{
	}

	public override void OnAddedToEntity()
	{
		base.OnAddedToEntity();

		// Any parent other than a GDZone gets the component removed again, and no fields or events
		// are set up.
		if (!(_parent is GDZone))
		{
			Debug.LogError(this + " :: CZoneHighlight Must Be Attached To a GDZone Object! Removing From Parent");
			_parent.RemoveComponent(this);
			return;
		}

		_parentZone = _parent as GDZone;

		if (_highlightMaterial == null)
		{
            _highlightMaterial = MF.Core.GM.DB.GetResource<Material>("Materials/Misc/mat_RoomZoneHighlight");
		}
		
		// Both components must exist on the zone. RefreshHighlightVisuals uses them without null
		// checks.
		_gameObject = _parentZone.FindComponent<CGameObject>();
		_transform = _parent.FindComponent<CTransform>();

		_addedCells = new List<Cell>();
		_cellsToBeAnimated = new Queue<Cell>();
		_cellMeshStartIndices = new Dictionary<Cell, int>();

		_parentZone.CBCellsAdded += OnCellsAdded;
		_parentZone.CBCellsRemoved += OnCellsRemoved;
		_parentZone.CBValidationChanged += OnZoneValidationChanged;
		_parentZone.CBVisibilityChanged += OnZoneVisibilityChanged;
		// Feeds the cells the zone already has through the same path as later additions. The first
		// mesh is built here and those cells are queued for the fade.
		OnCellsAdded(_parentZone.Cells.ToList());

		// The routine is created after the existing cells are queued, so its first pass picks them
		// up.
		_animateCellsRoutine = new YieldRoutine(AnimateAddedCells(), false);
	}

	private void OnZoneValidationChanged(bool obj)
	{
		RefreshHighlightVisuals();
	}

	public override void OnRemovedFromEntity(GameData OldParent)
	{
		base.OnRemovedFromEntity(OldParent);

		if (OldParent is GDZone)
		{
			GDZone gdRoom = OldParent as GDZone;
			gdRoom.CBCellsAdded -= OnCellsAdded;
			gdRoom.CBCellsRemoved -= OnCellsRemoved;
			gdRoom.CBValidationChanged -= OnZoneValidationChanged;
			_parentZone.CBVisibilityChanged -= OnZoneVisibilityChanged;
		}

		// Cancelling stops the queue drain. Fades that have already started run in their own
		// routines and are not cancelled here.
		if (_animateCellsRoutine != null)
		{
			_animateCellsRoutine.Cancel();
			_animateCellsRoutine = null;
		}
	}

	public override void OnParentEntityCreated()
	{
		base.OnParentEntityCreated();
	}

	private void OnCellsAdded(List<Cell> addCells)
	{
		foreach (Cell c in addCells)
		{
			// Cells not listed in _addedCells are queued. The refresh after the loop gives the
			// queued cells mesh indices so their fades can begin.
			if (!_addedCells.Contains(c))
			{
				_cellsToBeAnimated.Enqueue(c);
			}
		}

		RefreshHighlightVisuals();
	}

	private void OnCellsRemoved(List<Cell> removeCells)
	{
		foreach (Cell c in removeCells)
		{
			// Indices are dropped before the rebuild, so a pending fade for a removed cell finds
			// no entry and waits.
			_cellMeshStartIndices.Remove(c);
		}

		RefreshHighlightVisuals();
	}

	private void OnZoneVisibilityChanged(bool visible)
	{
		RefreshHighlightVisuals();
	}

	//-----------------------------
	// Animation Builders
	//-----------------------------
	IEnumerator AnimateAddedCells()
	{
		//Pull Stuff from Queue and start animation;
		while (true)
		{
			// When the queue is idle it is checked every 0.5 s. Otherwise it is emptied one cell
			// every 0.008 s, which staggers the fades.
			if (_cellsToBeAnimated.Count == 0)
			{
				yield return new YTWaitForSeconds(0.5f, false);
			}
			else
			{
				while (_cellsToBeAnimated.Count > 0)
				{
					Cell animateCell = _cellsToBeAnimated.Dequeue();
					// Each fade runs as its own routine, so many cells can be fading at once.
					new YieldRoutine(UpdateAlphaForCell(animateCell), false);
					yield return new YTWaitForSeconds(0.008f, false);
				}
			}
		}
	}

	//-----------------------------
	// Cell Mutators
	//-----------------------------
	public void SetCellColors(Color c)
	{
		// Sets every vertex to the given RGB with alpha 0. It needs _cellsMesh, which the first
		// refresh creates.
		Color startColor = new Color(c.r, c.g, c.b, 0);
		Color[] colors = _cellsMesh.colors;
		for (int i = 0; i < colors.Length; i++)
			colors[i] = startColor;
		_cellsMesh.colors = colors;
	}

	IEnumerator UpdateAlphaForCell(Cell c)
	{
		Cell animateCell = c;
		//Update Cell UV alpha
		float t = 0.0f;
		while (animateCell != null)
		{
			// A cell without a mesh index (not yet built, or removed) is checked again each frame.
			if (!_cellMeshStartIndices.ContainsKey(animateCell))
			{
				yield return null;
			}
			else
			{
				int cellStartIndex = _cellMeshStartIndices[animateCell];
				// The stored value is a quad number. Its four vertices start at four times that
				// value.
				int mIdx = cellStartIndex * 4; //Vertices

				Color[] colors = _cellsMesh.colors;
				// SmoothStep takes alpha from 0.5 down to 0 as t goes up by 0.15 each frame. With
				// t = 0, 0.15, …, 1.05, the eighth frame has t clamped to 1 and gives exactly 0,
				// which ends the loop.
				float valueMutl = Mathf.SmoothStep(0.5f, 0f, t);
				t += 0.15f;
				colors[mIdx].a = valueMutl;
				colors[mIdx+1].a = valueMutl;
				colors[mIdx+2].a = valueMutl;
				colors[mIdx+3].a = valueMutl;

				_cellsMesh.colors = colors;

				if (colors[mIdx].a == 0)
				{
					animateCell = null;
				}
				yield return null;
			}
		}
	}

	//-------------------
	// Visual Stuffs
	//-------------------
	
	//Highlight Mesh Cell Visuals
	public void RefreshHighlightVisuals()
	{
		//Appearance
		if (_parentZone.Visible)
		{
			// Hiding the GameObject hides the mesh. The mesh is still rebuilt while the zone is
			// invisible.
			if (!_gameObject.GameObject.activeSelf)
				_gameObject.GameObject.SetActive(true);
		}
		else 
		{
			if (_gameObject.GameObject.activeSelf)
				_gameObject.GameObject.SetActive(false);
		}
		

		// Renderer and filter are added on first use, so the zone's GameObject needs no setup in
		// advance.
		MeshRenderer meshRend = _gameObject.GameObject.GetComponent<MeshRenderer>();
		if (meshRend == null)
		{
			meshRend = _gameObject.GameObject.AddComponent<MeshRenderer>();
		}
		MeshFilter meshFilt = _gameObject.GameObject.GetComponent<MeshFilter>();
		if (meshFilt == null)
		{
			meshFilt = _gameObject.GameObject.AddComponent<MeshFilter>();
		}

		if (_cellsMesh == null)
		{
			_cellsMesh = new Mesh();
		}

		// The whole mesh is rebuilt from _parentZone.Cells on every call. Every quad is
		// renumbered, and any alpha a fade is animating is reset to 0.
		_cellsMesh.Clear();

		//Draw Mesh
		Vector3[] vertices = new Vector3[_parentZone.Cells.Count * 4];
		int[] tris = new int[_parentZone.Cells.Count * 6];
		Vector2[] uvs = new Vector2[_parentZone.Cells.Count * 4];
		Color[] colors = new Color[_parentZone.Cells.Count * 4];
		float boundary = 0.0002f;
		Vector2 v_BR_Boundary = new Vector2(boundary, -boundary);
		Vector2 v_BL_Boundary = new Vector2(-boundary, -boundary);
		Vector2 v_TL_Boundary = new Vector2(-boundary, boundary);
		Vector2 v_TR_Boundary = new Vector2(boundary, boundary);

		bool zoneIsValid = _parentZone.ZoneIsValid;

		int idx = 0;
		foreach (Cell c in _parentZone.Cells)
		{
			// Positions are relative to the zone's transform, because the mesh lives on the zone's
			// GameObject. A cell at world (3,0,5) with the transform at (1,0,1) ends up at local
			// (2,0,4).
			Vector3 worldPos = c.WorldPosition - _transform.Position;

			int startIdx = idx * 4;
			// Unit square centred on the cell, raised to y = 0.01. The corners go clockwise from
			// the top-left (seen from +y), so the cell at (2,0,4) gets x from 1.5 to 2.5 and z
			// from 3.5 to 4.5.
			vertices[startIdx] = new Vector3(worldPos.x + -0.5f, 0.01f, worldPos.z + 0.5f);
			vertices[startIdx + 1] = new Vector3(worldPos.x + 0.5f, 0.01f, worldPos.z + 0.5f);
			vertices[startIdx + 2] = new Vector3(worldPos.x + 0.5f, 0.01f, worldPos.z + -0.5f);
			vertices[startIdx + 3] = new Vector3(worldPos.x + -0.5f, 0.01f, worldPos.z + -0.5f);

			int triStartIdx = idx * 6;
			// Two triangles, 0-1-2 and 0-2-3, cover the quad. Each cell uses six index slots
			// starting at 6 × idx.
			tris[triStartIdx + 0] = startIdx + 0;
			tris[triStartIdx + 1] = startIdx + 1;
			tris[triStartIdx + 2] = startIdx + 2;

			tris[triStartIdx + 3] = startIdx + 0;
			tris[triStartIdx + 4] = startIdx + 2;
			tris[triStartIdx + 5] = startIdx + 3;

			// The atlas tile depends on which neighbours are in the zone. Each corner UV is then
			// nudged 0.0002 along each axis, in the sign pattern given by the four offsets.
			int uvIdx = this.GetUVAtlasIndex(c);
			Vector2[] uvArray = NumUtil.ZoneTileUVs[uvIdx];
			uvs[startIdx + 0] = uvArray[0] + v_BR_Boundary;
			uvs[startIdx + 1] = uvArray[1] + v_BL_Boundary;
			uvs[startIdx + 2] = uvArray[2] + v_TL_Boundary;
			uvs[startIdx + 3] = uvArray[3] + v_TR_Boundary;
			

			// Green means a valid zone and red an invalid one. Multiplying by (1,1,1,0) makes
			// alpha 0, so a quad stays transparent unless a fade is raising it.
			colors[startIdx + 0] = zoneIsValid ? Color.green * new Color(1, 1, 1, 0) : Color.red * new Color(1, 1, 1, 0);
			colors[startIdx + 1] = zoneIsValid ? Color.green * new Color(1, 1, 1, 0) : Color.red * new Color(1, 1, 1, 0);
			colors[startIdx + 2] = zoneIsValid ? Color.green * new Color(1, 1, 1, 0) : Color.red * new Color(1, 1, 1, 0);
			colors[startIdx + 3] = zoneIsValid ? Color.green * new Color(1, 1, 1, 0) : Color.red * new Color(1, 1, 1, 0);

			// Records the quad number that UpdateAlphaForCell reads. It is overwritten each
			// rebuild because quads are renumbered.
			if (_cellMeshStartIndices.ContainsKey(c))
			{
				_cellMeshStartIndices[c] = idx;
			}
			else
			{
				_cellMeshStartIndices.Add(c, idx);
			}

			idx++;
		}

		_cellsMesh.vertices = vertices;
		_cellsMesh.triangles = tris;
		_cellsMesh.uv = uvs;
		_cellsMesh.colors = colors;
		_cellsMesh.RecalculateNormals();
		meshFilt.mesh = _cellsMesh;
		meshRend.material = _highlightMaterial;
	}

	//Highlight "Border" Mesh Cell Visuals
	private void UpdateBorderCellVisuals()
	{
		GameObject highlightBorderGO;
		// Reuses the named child if it exists. Otherwise it creates the child under the zone's
		// GameObject at local origin.
		Transform borderGOTransformChild = _gameObject.transform.Find(CZoneHighlight.BorderHighlightGOName);
		if (borderGOTransformChild == null)
		{
			highlightBorderGO = new GameObject(BorderHighlightGOName);
			highlightBorderGO.transform.SetParent(_gameObject.GameObject.transform);
			highlightBorderGO.transform.localPosition = Vector3.zero;

		}
		else
		{
			highlightBorderGO = borderGOTransformChild.gameObject;
		}
		MeshRenderer meshRend = highlightBorderGO.GetComponent<MeshRenderer>();
		if (meshRend == null)
		{
			meshRend = highlightBorderGO.AddComponent<MeshRenderer>();
		}
		MeshFilter meshFilt = highlightBorderGO.GetComponent<MeshFilter>();
		if (meshFilt == null)
		{
			meshFilt = highlightBorderGO.AddComponent<MeshFilter>();
		}

		//Draw Mesh
		Mesh borderCellsMesh = meshFilt.mesh;
		borderCellsMesh.Clear();

		Vector3[] vertices = new Vector3[_parentZone.BorderCells.Count * 4];
		int[] tris = new int[_parentZone.BorderCells.Count *6];
		Vector2[] uvs = new Vector2[_parentZone.BorderCells.Count * 4];
		Color[] colors = new Color[_parentZone.BorderCells.Count * 4];
		float boundary = 0.0002f;
		Vector2 v_BR_Boundary = new Vector2(boundary, -boundary);
		Vector2 v_BL_Boundary = new Vector2(-boundary, -boundary);
		Vector2 v_TL_Boundary = new Vector2(-boundary, boundary);
		Vector2 v_TR_Boundary = new Vector2(boundary, boundary);

		bool zoneIsValid = _parentZone.ZoneIsValid;

		int idx = 0;
		foreach (Cell c in _parentZone.BorderCells)
		{
			Vector3 worldPos = c.WorldPosition - _transform.Position;

			int startIdx = idx * 4;
			vertices[startIdx] = new Vector3(worldPos.x + -0.5f, 0.01f, worldPos.z + 0.5f);
			vertices[startIdx + 1] = new Vector3(worldPos.x + 0.5f, 0.01f, worldPos.z + 0.5f);
			vertices[startIdx + 2] = new Vector3(worldPos.x + 0.5f, 0.01f, worldPos.z + -0.5f);
			vertices[startIdx + 3] = new Vector3(worldPos.x + -0.5f, 0.01f, worldPos.z + -0.5f);

			int triStartIdx = idx * 6;
			tris[triStartIdx + 0] = startIdx + 0;
			tris[triStartIdx + 1] = startIdx + 1;
			tris[triStartIdx + 2] = startIdx + 2;

			tris[triStartIdx + 3] = startIdx + 0;
			tris[triStartIdx + 4] = startIdx + 2;
			tris[triStartIdx + 5] = startIdx + 3;

			// Every border cell uses atlas tile 0 instead of a neighbour-based tile.
			Vector2[] uvArray = NumUtil.ZoneTileUVs[0];
			uvs[startIdx + 0] = uvArray[0] + v_BR_Boundary;
			uvs[startIdx + 1] = uvArray[1] + v_BL_Boundary;
			uvs[startIdx + 2] = uvArray[2] + v_TL_Boundary;
			uvs[startIdx + 3] = uvArray[3] + v_TR_Boundary;

			colors[startIdx + 0] = zoneIsValid ? Color.green * new Color(1, 1, 1, 0) : Color.red * new Color(1, 1, 1, 0);
			colors[startIdx + 1] = zoneIsValid ? Color.green * new Color(1, 1, 1, 0) : Color.red * new Color(1, 1, 1, 0);
			colors[startIdx + 2] = zoneIsValid ? Color.green * new Color(1, 1, 1, 0) : Color.red * new Color(1, 1, 1, 0);
			colors[startIdx + 3] = zoneIsValid ? Color.green * new Color(1, 1, 1, 0) : Color.red * new Color(1, 1, 1, 0);

			idx++;
		}

		borderCellsMesh.vertices = vertices;
		borderCellsMesh.triangles = tris;
		borderCellsMesh.uv = uvs;
		borderCellsMesh.colors = colors;
		borderCellsMesh.RecalculateNormals();
		meshFilt.mesh = borderCellsMesh;
		meshRend.material = _highlightMaterial;
	}
	//Combo Array Index Scheme
	//0 = none
	//1 = N
	//2 = E
	//4 = S
	//8 = W
	//16 = NW
	//32 = NE
	//64 = SE
	//128 = SW

	//Index Values Above Are Added Together To Form a Unique Index To Lookup UV Values
	private int GetUVAtlasIndex(Cell cell)
	{
		// Each direction adds one bit, so the sum runs from 0 to 255. For example, a cell with
		// zone cells to the north, east and north-east sums to 1 + 2 + 32 = 35.
		int idSum = 0;

		if (_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.North)))
		{
			idSum += 1;
		}
		if (_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.East)))
		{
			idSum += 2;
		}
		if (_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.South)))
		{
			idSum += 4;
		}
		if (_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.West)))
		{
			idSum += 8;
		}

		// A diagonal counts only when both cardinal cells beside it are also in the zone. A
		// north-east cell without north contributes nothing.
		if (_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.NorthWest)) &&
			_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.North)) &&
			_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.West)))
		{
			idSum += 16;
		}

		if (_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.NorthEast)) &&
			_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.North)) &&
			_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.East)))
		{
			idSum += 32;
		}

		if (_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.SouthEast)) &&
			_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.South)) &&
			_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.East)))
		{
			idSum += 64;
		}

		if (_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.SouthWest)) &&
			_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.South)) &&
			_parentZone.Cells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.West)))
		{
			idSum += 128;
		}

		// LinkSumOrder turns the sum into an atlas index. If the lookup throws, the error is
		// logged and tile 0 is used.
		try {
			return NumUtil.LinkSumOrder[idSum];
		} catch {
			Debug.LogError(this + " :: Missing LinkSum For Sum: " + idSum);
			return 0;
		}
	}
}
