/*
 * Keyed set of world facts used by the planner, with matching and difference checks for comparing
 * states. Instances come from a static pool: Warmup fills it, Instantiate pops one (or creates one
 * when the pool is empty) and copies another state into it, and Recycle clears a state and pushes
 * it back. Warmup has to run before Instantiate or Recycle, because the pool stack is created only
 * there.
 */
using System.Collections.Generic;
public class GOAPState
{
    private Dictionary<string, object> _values;
    
    private GOAPState()
    {
        _values = new Dictionary<string, object>();
    }

    private void Init(GOAPState otherState)
    {
        if (otherState == null)
        {
            return;
        }

        foreach (var values in otherState.Values)
        {
            // Uses Add, which relies on the state being empty; Recycle clears states before they
            // return to the pool.
            _values.Add(values.Key, values.Value);
        }
    }

    public GOAPState Clone()
    {
        return Instantiate(this);
    }
    public Dictionary<string, object> Values 
    { 
        get
        {
            lock (stateLockObject)
            {
                return _values;
            }
        }
    }

    public int Count { get { return _values.Count; } }

    public void Clear()
    {
        _values.Clear();
    }

    public void Set(string id, object value)
    {
        lock (stateLockObject)
        {
            if (_values.ContainsKey(id))
            {
                _values[id] = value;
            }
            else
            {
                _values.Add(id, value);
            }
        }
    }

    public void AddFromState(GOAPState otherState)
    {
        foreach(var value in otherState.Values)
        {
            _values[value.Key] = value.Value;
        }
    }

    public object Get(string id)
    {
        lock (stateLockObject)
        {
            if (_values.ContainsKey(id))
            {
                return _values[id];
            }

            return null;
        }
    }

    /// <summary>
    /// Checks for key existance.
    /// </summary>
    /// <param name="id">Key of state to check.</param>
    /// <returns>True/False if key exists.</returns>
    public bool HasKey(string id)
    {
        return _values.ContainsKey(id);
    }

    public bool RemoveKey(string id)
    {
        if (!_values.ContainsKey(id))
        {
            return false;
        }

        _values.Remove(id);

        return true;
    }

    public void RemoveMatching(GOAPState otherState)
    {
        lock (stateLockObject)
        {
            foreach (var value in otherState.Values)
            {
                // Removes a key only when its value also matches; the same key with a different
                // value stays.
                if (_values.ContainsKey(value.Key) && Equals(_values[value.Key], value.Value))
                {
                    _values.Remove(value.Key);
                }
            }
        }
    }

    /// <summary>
    /// Returns a new pooled state holding a copy of a with b's values written over it, e.g. {x:1,
    /// y:2} + {y:3} gives {x:1, y:3}.
    /// </summary>
    public static GOAPState operator +(GOAPState a, GOAPState b)
    {
        GOAPState result = a.Clone();

        foreach (var value in b.Values)
        {
            result.Values[value.Key] = value.Value;
        }

        return result;
    }

    // Matching conditions.
    public bool HasAny(GOAPState otherState)
    {
        foreach (var value in otherState.Values)
        {
            object otherValue;
            // A key absent here leaves otherValue null, so it matches an entry in otherState whose
            // value is null.
            _values.TryGetValue(value.Key, out otherValue);
            if(Equals(otherValue, value.Value))
            {
                return true;
            }
        }
        return false;
    }

    public bool HasAnyConflict(GOAPState otherState)
    {
        // Just need to find 1 key with a preference value != other's preference value
        foreach (var value in otherState.Values)
        {
            // Entries in otherState that are null or false never count; a conflict needs the key
            // here with a different value, e.g. here {door:1} and other {door:2} conflict, while
            // other {door:false} does not.
            if(value.Value == null || Equals(value.Value, false))
            {
                continue;
            }

            if (_values.ContainsKey(value.Key) && !Equals(_values[value.Key], value.Value))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Counts entries of this state that otherState lacks or holds with another value, writes each
    /// to outState, and stops once maxMissing is reached; a key absent from otherState is not
    /// counted when its value here is null. Example: this {a:1, b:2} and other {a:1} give 1, and
    /// outState gains b:2.
    /// </summary>
    public int GetMissingIn(GOAPState otherState, ref GOAPState outState, int maxMissing = int.MaxValue)
    {
        int count = 0;
        // Find all NOT matching, i.e, the number in our state that are NOT present in otherState
        foreach (var value in _values)
        {
            object otherVal;
            otherState.Values.TryGetValue(value.Key, out otherVal);
            if (!Equals(value.Value, otherVal))
            {
                count++;
                outState.Set(value.Key, value.Value);
                if (count >= maxMissing)
                {
                    break;
                }
            }
        }
        return count;
    }
    
    /// <summary>
    /// Same count as GetMissingIn, without recording the differing entries.
    /// </summary>
    public int DifferenceCount(GOAPState otherState, int maxMissing = int.MaxValue)
    {
        int count = 0;
        foreach (var value in _values)
        {
            object otherVal;
            otherState.Values.TryGetValue(value.Key, out otherVal);
            if (!Equals(value.Value, otherVal))
            {
                count++;
                if (count >= maxMissing)
                {
                    break;
                }
            }
        }
        return count;
    }
    
    private object stateLockObject = new object();
    
    private static Stack<GOAPState> cachedStates;
    
    public static void Warmup(int count)
    {
        cachedStates = new Stack<GOAPState>(count);
        for (int i = 0; i < count; i++)
        {
            cachedStates.Push(new GOAPState());
        }
    }
    
    public void Recycle()
    {
        _values.Clear();
        // The cleared state returns to the pool, so a reference kept after Recycle is shared with
        // the next Instantiate caller.
        cachedStates.Push(this);
    }
    
    public static GOAPState Instantiate(GOAPState otherState = null)
    {
        var state = cachedStates.Count > 0 ? cachedStates.Pop() : new GOAPState();
        state.Init(otherState);
        
        return state;
    }
}
