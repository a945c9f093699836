using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a routine as a coroutine on the GameManager. A game time routine (the default) stands still while the
/// game world is paused; a real time routine runs on (UI, music, work done while paused).
/// Nested routines (IEnumerators it yields, e.g. YTWaitForSeconds) run inside it. It starts on the next frame.
/// </summary>
public class YieldRoutine
{
    private IEnumerator _routine;
    private bool _realTime;
    private bool _completed;
    private bool _cancelled;

    public YieldRoutine(IEnumerator routine) : this(routine, false)
    {
    }

    public YieldRoutine(IEnumerator routine, bool realTime)
    {
        _routine = routine;
        _realTime = realTime;
        _completed = false;
        _cancelled = false;
        GameManager.Instance.StartCoroutine(Run());
    }

    /// <summary>
    /// True once the routine has finished or was cancelled.
    /// </summary>
    public bool Completed()
    {
        return _completed;
    }

    /// <summary>
    /// Stops the routine: it is not stepped again (its coroutine ends when it next resumes).
    /// </summary>
    public void Cancel()
    {
        _cancelled = true;
        _completed = true;
    }

    private IEnumerator Run()
    {
        Stack<IEnumerator> routines = new Stack<IEnumerator>();
        routines.Push(_routine);

        // the routine's first step runs on the next frame, after the code that started it has finished: e.g. a
        // CBuildable of a generated structure starts its reachable status routine when placed and is autocompleted
        // right after, so the routine must find it done (no "no walk path" hover icon on finished structures)
        yield return null;

        while (routines.Count > 0 && !_cancelled)
        {
            if (!_realTime && GameTime.Paused)
            {
                yield return null;
                continue;
            }

            IEnumerator current = routines.Peek();
            bool running;
            try
            {
                running = current.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                break;
            }

            if (!running)
            {
                // a nested routine has finished: its parent goes on in this frame
                routines.Pop();
                continue;
            }

            IEnumerator nested = current.Current as IEnumerator;
            if (nested != null)
            {
                routines.Push(nested);
                continue;
            }

            yield return current.Current;
        }

        _completed = true;
    }
}

/// <summary>
/// The game's clock for the coroutine helpers: in the game world game time follows the TimeManager's speed
/// (standing still while paused); outside the game world it is real time.
/// </summary>
internal static class GameTime
{
    public static bool Paused
    {
        get
        {
            GameManager gm = GameManager.Instance;
            return gm.Mode == GameMode.GameWorld && gm.TimeMgr.GameSpeedMode == EGameSpeedMode.Paused;
        }
    }

    public static float DeltaTime(bool realTime)
    {
        if (realTime)
        {
            return Time.unscaledDeltaTime;
        }

        GameManager gm = GameManager.Instance;
        if (gm.Mode == GameMode.GameWorld)
        {
            return Time.unscaledDeltaTime * gm.TimeMgr.GameSpeed;
        }
        return Time.unscaledDeltaTime;
    }
}
