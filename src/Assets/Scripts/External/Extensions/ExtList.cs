/*
 * Extension methods that shuffle a list in place with a Fisher–Yates pass. One draws from Unity's
 * random generator. The other draws from a single shared System.Random, guarded by a lock.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class ExtList
{
    private static System.Random rng = new System.Random();

    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            // Range(0, n) on ints excludes n, so k lies in 0..n-1. Swapping slot k into slot n-1
            // fixes that slot, and the pass continues on the shorter prefix.
            int k = (UnityEngine.Random.Range(0, n)) % n;
            n--;
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public static void ShuffleThreadSafe<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            int k;
            // System.Random is not thread-safe, so every caller shares this one instance under its
            // lock.
            lock (rng) { k = (rng.Next(0, n)) % n; }
            n--;
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
}
