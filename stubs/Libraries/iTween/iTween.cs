// Stand-in for iTween (the iTween animation library): ValueTo tweens a number from "from" to "to" over "time" seconds
// (after "delay" seconds), evenly, as a component on the target GameObject that advances each frame. Each frame it calls the
// method named "onupdate" with the current value, and at the end the method named "oncomplete" (with "oncompleteparams"
// if given), on the components of the target (or of "onupdatetarget" / "oncompletetarget"); then it removes itself.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
    float _from;
    float _to;
    float _time;
    float _delay;
    float _elapsed;
    string _onUpdate;
    string _onComplete;
    object _onCompleteParams;
    GameObject _onUpdateTarget;
    GameObject _onCompleteTarget;

    // Pairs of key and value: "from", 0f, "to", 1f, ...
    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2) {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        tween._from = Convert.ToSingle(args["from"]);
        tween._to = Convert.ToSingle(args["to"]);
        tween._time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 0f;
        tween._delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        tween._onUpdate = args["onupdate"] as string;
        tween._onComplete = args["oncomplete"] as string;
        tween._onCompleteParams = args["oncompleteparams"];
        tween._onUpdateTarget = (args["onupdatetarget"] as GameObject) ?? target;
        tween._onCompleteTarget = (args["oncompletetarget"] as GameObject) ?? target;
    }

    void Update()
    {
        float deltaTime = Time.deltaTime;
        if (_delay > 0f) {
            _delay -= deltaTime;
            if (_delay > 0f) {
                return;
            }
            deltaTime = -_delay;
            _delay = 0f;
        }

        _elapsed += deltaTime;
        float t = _time > 0f ? Mathf.Clamp01(_elapsed / _time) : 1f;
        float value = _from + (_to - _from) * t;
        Send(_onUpdateTarget, _onUpdate, value);

        if (t >= 1f) {
            Send(_onCompleteTarget, _onComplete, _onCompleteParams);
            Destroy(this);
        }
    }

    // Calls the method of that name on each component of target that has one, with the argument if it takes one.
    static void Send(GameObject target, string methodName, object argument)
    {
        if (string.IsNullOrEmpty(methodName) || target == null) {
            return;
        }
        foreach (MonoBehaviour component in target.GetComponents<MonoBehaviour>()) {
            if (component == null) {
                continue;
            }
            MethodInfo method = FindMethod(component.GetType(), methodName);
            if (method == null) {
                continue;
            }
            object[] parameters = method.GetParameters().Length == 0 ? null : new object[] { argument };
            method.Invoke(component, parameters);
        }
    }

    static MethodInfo FindMethod(Type type, string methodName)
    {
        for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType) {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                if (method.Name == methodName && method.GetParameters().Length <= 1) {
                    return method;
                }
            }
        }
        return null;
    }
}
