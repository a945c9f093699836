/*
 * Generate only runs the base setup. The rest is a standalone boolean cave automaton: SetRandom
 * seeds a grid, and StepSimulation computes each next generation from GetNeighborCount using the
 * death and birth limits below.
 */
using UnityEngine;

using WorldGen;

public class WorldGenDefault : WorldGeneratorBase
{
    private int deathLimit = 3;
    private int birthLimit = 4;

    //---------------------------------------------------------------------------------------------
    // Constructor
    public WorldGenDefault() { }

    //---------------------------------------------------------------------------------------------
    // Public Methods

    public override void Generate(int seed, int sizeX, int sizeY)
    {
        base.Generate(seed, sizeX, sizeY);
    }

    //---------------------------------------------------------------------------------------------
    // Private Methods

    /// <summary>
    /// Will Randomly Set the cells of the board. this is ajusted by passing the correct frequency.
    /// </summary>
    private bool[,] SetRandom(FaciltyData world, bool[,] cells, int frequency)
    {
        // Fills the caller's array in place and returns it. It loops over world.Size, so cells
        // must be at least that large, and each cell is true with a frequency-percent chance
        // (Range yields 0–99).
        for (int x = 0; x < world.Size.x; x++)
        {
            for (int y = 0; y < world.Size.y; y++)
            {
                int value = Random.Range(0, 100);
                if (value < frequency)
                {
                    cells[x, y] = true;
                }
                else
                {
                    cells[x, y] = false;
                }
            }
        }
        return cells;

    }
    /// <summary>
    /// Counts the eight surrounding cells and treats off-grid positions as filled, so a corner cell
    /// starts at 5 and an edge cell at 3 before any real neighbour is read.
    /// </summary>
    private int GetNeighborCount(bool[,] cells, int x, int y)
    {
        int count = 0;
        for (int i = -1; i < 2; i++)
        {
            for (int j = -1; j < 2; j++)
            {
                if (i == 0 && j == 0)
                    continue;

                int neighbor_x = x + i;
                int neighbor_y = y + j;
                //If it's at the edges consider it to be a Wall
                if (neighbor_x < 0 || neighbor_x >= cells.GetLength(0) || neighbor_y < 0 || neighbor_y >= cells.GetLength(1))
                {
                    count = count + 1;
                }
                //Otherwise, Count like fine and dandy
                else if (cells[neighbor_x, neighbor_y])
                {
                    count = count + 1;
                }
            }
        }
        return count;
    }


    /// <summary>
    /// This is the main logic for defining birth or death
    /// </summary>
    private bool[,] StepSimulation(bool[,] oldCells)
    {
        // Reads only oldCells and writes a new array, so every cell sees the previous generation.
        // A live cell survives with at least deathLimit (3) neighbours; a dead cell becomes live
        // only with more than birthLimit (4), that is 5 or more.
        int xMax = oldCells.GetLength(0);
        int yMax = oldCells.GetLength(1);
        bool[,] newCells = new bool[xMax, yMax];

        for (int x = 0; x < xMax; x++)
        {
            for (int y = 0; y < yMax; y++)
            {
                int nc = GetNeighborCount(oldCells, x, y);
                if (oldCells[x, y])
                {
                    if (nc < deathLimit)
                    {
                        newCells[x, y] = false;
                    }
                    else
                    {
                        newCells[x, y] = true;
                    }
                }
                else
                {
                    if (nc > birthLimit)
                    {
                        newCells[x, y] = true;
                    }
                    else
                    {
                        newCells[x, y] = false;
                    }
                }
            }
        }
        return newCells;
    }
}
