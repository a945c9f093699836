/*
 * Finds connected items on a neighbor graph, using a stack to walk FFNeighbors. Flood spreads from
 * one start item through neighbors that pass a validator and stops after a step limit. FloodGroup
 * scans a 2D array and seeds a new group at each unvisited item that passes the group validator.
 * It then drains a shared stack through CheckFFGroup, which marks a bool grid indexed by each
 * item's own FFArrayIndexX/FFArrayIndexY, so no item joins two groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

internal class FloodFill
{
    /// <summary>
    /// Flood-fill function with an iteration(step) limiter.
    /// </summary>
    public static bool Flood<T>(T startItem, Func<T, bool> itemValidator, ref List<T> outputList, int maxIterations = Int32.MaxValue) where T : class, IFloodFillableGroups<T>
    {
        List<T> checkedFFItems = new List<T>();
        checkedFFItems.Add(startItem);
        
        Stack<T> stack = new Stack<T>();
        int stepCount = 0;
        stack.Push(startItem);
        // The start item goes into the output without being validated, and outputList is appended
        // to rather than cleared, so earlier contents stay.
        outputList.Add(startItem);

        while (stack.Count > 0)
        {
            // Each pop costs one step. If the limit is reached while items remain on the stack,
            // false is returned and outputList keeps the partial result; with maxIterations 3 and
            // five reachable items, three pops run and then false is returned.
            if (stepCount >= maxIterations)
            {
                return false;
            }
            stepCount++;

            T item = stack.Pop();
            if(item == null) continue;
            
            // Items are marked only when popped, so a neighbor can be pushed more than once before
            // its first pop; the Contains check below keeps repeats out of outputList.
            checkedFFItems.Add(item);

            foreach (T neighbor in item.FFNeighbors())
            {
                if (neighbor == null || checkedFFItems.Contains(neighbor) || !itemValidator.Invoke(neighbor))
                {
                    continue;
                }
                stack.Push(neighbor);
                if (!outputList.Contains(neighbor))
                {
                    outputList.Add(neighbor);
                }
            }

        }

        return true;
    }

    public static List<List<T>> FloodGroup<T>(T[,] array, Func<T, bool> groupValidator, Func<T, bool> tileValidator, int maxGroupItemCount = Int32.MaxValue) where T : class, IFloodFillableGroups<T>  
    {
        bool[,] checkedTiles = new bool[array.GetLength(0), array.GetLength(1)];
        Stack<T> stack = new Stack<T>();
        List<List<T>> tileGroups = new List<List<T>>(); 

        for (int x = 0; x < array.GetLength(0); x++)
        {
            for (int y = 0; y < array.GetLength(1); y++)
            {
                T startTile = array[x, y];
                if (checkedTiles[startTile.FFArrayIndexX(), startTile.FFArrayIndexY()])
                {
                    continue;
                }
                if (groupValidator.Invoke(startTile))
                {
                    stack.Push(startTile);
                    List<T> newTileGroup = new List<T>();
                    while (stack.Count > 0)
                    {
                        CheckFFGroup(stack.Pop(), tileValidator, ref newTileGroup, ref stack, ref checkedTiles);
                    }
                    // Groups with maxGroupItemCount items or more are dropped, so a max of 10
                    // drops a group of 10, yet their items stay marked and never seed or join
                    // another group. An empty group comes from a seed that passes groupValidator
                    // but fails tileValidator.
                    if (newTileGroup.Count > 0 && newTileGroup.Count < maxGroupItemCount)
                    {
                        tileGroups.Add(newTileGroup);
                    }
                }
            }
        }
        return tileGroups;
    }

    private static void CheckFFGroup<T>(T arrayObj, Func<T, bool> tileValidator, ref List<T> group, ref Stack<T> stack, ref bool[,] checkedTiles) where T: class, IFloodFillableGroups<T>
    {
        if (!tileValidator.Invoke(arrayObj))
        {
            return;
        }
        IFloodFillableGroups<T> tile = (IFloodFillableGroups<T>)arrayObj;
        // Testing the flag after the pop lets a second push of an already added tile fall out
        // here.
        if (checkedTiles[tile.FFArrayIndexX(), tile.FFArrayIndexY()])
        {
            return;
        }
        group.Add(arrayObj);
        checkedTiles[tile.FFArrayIndexX(), tile.FFArrayIndexY()] = true;

        foreach (T neighborTile in tile.FFNeighbors())
        {
            if(neighborTile == null) { continue; }

            if (checkedTiles[neighborTile.FFArrayIndexX(), neighborTile.FFArrayIndexY()])
            {
                continue;
            }
            if (tileValidator(neighborTile))
            {
                stack.Push(neighborTile);
            }
        }
    }
}
