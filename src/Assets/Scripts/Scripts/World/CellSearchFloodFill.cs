/*
 * Runs a depth-first search over neighbouring cells from a start cell and stops at the first cell
 * the callback accepts.
 */
using System;
using System.Collections.Generic;

public class CellSearchFloodFill
{
    private Func<Cell, bool> _checkCellCB;
    private List<Cell> _checkedCells;
    private Cell _startCell;
    private bool _foundCell;

    public CellSearchFloodFill(Cell startCell, Func<Cell, bool> checkCellCB)
    {
        _startCell = startCell;
        _checkCellCB = checkCellCB;
        _checkedCells = new List<Cell>();
        _foundCell = false;
    }

    public void Search()
    {
        CheckCell(_startCell);
    }

    private void CheckCell(Cell c)
    {
        // The checked cells and the found flag persist, so calling Search again on the same
        // instance returns at once.
        if (c == null || _foundCell || _checkedCells.Contains(c))
        {
            return;
        }

        _checkedCells.Add(c);

        _foundCell = _checkCellCB(c);

        if (_foundCell)
        {
            return;
        }

        // Neighbours are visited north, east, west, then south, with each branch explored fully
        // before the next.
        CheckCell(c.GetNeighbor(Enums.ECellNeighorDirection.North));
        CheckCell(c.GetNeighbor(Enums.ECellNeighorDirection.East));
        CheckCell(c.GetNeighbor(Enums.ECellNeighorDirection.West));
        CheckCell(c.GetNeighbor(Enums.ECellNeighorDirection.South));
    }
}
