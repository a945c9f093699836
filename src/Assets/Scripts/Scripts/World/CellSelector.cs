/*
 * Picks groups of cells from the facility grid: either a square block around a world position, or
 * the connected region of cells that pass a check. Both return lists without duplicates. Flood
 * filling recurses depth-first through the north, east, west and south neighbours.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class CellSelector
{
    public static List<Cell> RadialSelect(Vector3 startPos, int radius)
    {
        var cellResult = new List<Cell>();

        // If no cell is found at the position, the result is empty.
        Cell startCell = Singleton<GameManager>.Instance.GetFacilityData().CellAt(startPos);

        if (startCell == null)
        {
            return cellResult;
        }

        cellResult.Add(startCell);

        // Ring i covers a (2i+1)-wide square centred on the start cell, so radius r covers (2r-1)
        // by (2r-1) cells. Radius 1 gives only the start cell, and radius 3 gives a 5 by 5 block.
        for (int i = 1; i < radius; i++)
        {
            int max = 1 + i * 2;
            for (int x = 0; x < max; x++)
            {
                for (int y = 0; y < max; y++)
                {
                    Cell c = Singleton<GameManager>.Instance.GetFacilityData()[
                        startCell.GridPosition.x - i + x, startCell.GridPosition.y - i + y];


                    // Null cells are skipped, and the Contains check stops cells from earlier,
                    // smaller squares from being added again.
                    if (c != null && cellResult.Contains(c) == false)
                    {
                        cellResult.Add(c);
                    }
                }
            }
        }

        return cellResult;
    }

    public static List<Cell> FloodFillSelect(Cell StartCell, Func<Cell, bool> CBIsValid)
    {
        var result = new List<Cell>();
        var checkedCells = new List<Cell>();

        // An invalid start cell yields an empty list even if its neighbours would pass.
        if (StartCell == null || CBIsValid(StartCell) == false)
        {
            return result;
        }

        result.Add(StartCell);
        checkedCells.Add(StartCell);

        FloodFill(StartCell.GetNeighbor(Enums.ECellNeighorDirection.North), CBIsValid, checkedCells, result);
        FloodFill(StartCell.GetNeighbor(Enums.ECellNeighorDirection.East), CBIsValid, checkedCells, result);
        FloodFill(StartCell.GetNeighbor(Enums.ECellNeighorDirection.West), CBIsValid, checkedCells, result);
        FloodFill(StartCell.GetNeighbor(Enums.ECellNeighorDirection.South), CBIsValid, checkedCells, result);

        return result;
    }


    private static void FloodFill(Cell c, Func<Cell, bool> CBIsValid, List<Cell> checkedCells, List<Cell> result)
    {
        // A cell is added to checkedCells only when it is valid, so a rejected cell may be tested
        // again when reached from another neighbour.
        if (c == null || checkedCells.Contains(c) || CBIsValid(c) == false)
        {
            return;
        }

        result.Add(c);
        checkedCells.Add(c);

        FloodFill(c.GetNeighbor(Enums.ECellNeighorDirection.North), CBIsValid, checkedCells, result);
        FloodFill(c.GetNeighbor(Enums.ECellNeighorDirection.East), CBIsValid, checkedCells, result);
        FloodFill(c.GetNeighbor(Enums.ECellNeighorDirection.West), CBIsValid, checkedCells, result);
        FloodFill(c.GetNeighbor(Enums.ECellNeighorDirection.South), CBIsValid, checkedCells, result);
    }
}
