/*
 * Runs random world events one at a time. OnGameManagerInit clones one instance of each
 * GDGameEvent definition without adding it to the world. Entering GameWorld mode starts a
 * coroutine that, once per in-game hour, shuffles the events and starts the first that passes its
 * day minimum, cooldown, AbleToRun and chance roll. StartEvent records the trigger time, and
 * OnEventFinished clears the active event so a later pass can pick again. Trigger times are saved
 * and loaded by event name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml;

public class GameEventManager : IManager, IGameInitNotifier, IManagerSaveLoad
{
    YieldRoutine _updateRoutine;
    List<GDGameEvent> _events;
    GDGameEvent _activeEvent;
    Dictionary<string, int> _eventsLastTriggeredTimes;

    public GameEventManager()
    {
        _events = new List<GDGameEvent>();
        _eventsLastTriggeredTimes = new Dictionary<string, int>();
    }

    private System.Collections.IEnumerator EventManagerUpdate()
    {
        while(true)
        {
            if (_activeEvent != null)
            {
                // While an event is active, the checks pause one in-game hour at a time.
                yield return new YTWaitForSeconds(MF.Core.GM.TimeMgr.HourLengthInRealSeconds);
                continue;
            }

            // Shuffling on each pass puts the events in a random order, so the first one in the
            // list doesn't always win.
            _events.Shuffle();
            foreach (GDGameEvent ev in _events)
            {
                if (MF.Core.GM.TimeMgr.CurrentDay < ev.MinDaysRequired)
                    continue;

                // The cooldown is measured in real seconds. With a last trigger at 100,
                // ResetTimeHours of 2 and an hour of 60 seconds, the event can run again from 220.
                // An event that has never run counts from 0.
                if (MF.Core.GM.TimeMgr.TotalTimeSeconds < (LastTriggerTimeForEvent(ev.Name) + (ev.ResetTimeHours * MF.Core.GM.TimeMgr.HourLengthInRealSeconds)))
                    continue;

                if (ev.AbleToRun() && NumUtil.RandomChanceTriggerPercent(ev.TriggerChance))
                {
                    StartEvent(ev);
                    break;
                }
                else
                {
                    // A failed check waits one frame before the next candidate, while the day and
                    // cooldown skips above move on without waiting.
                    yield return null;
                }
            }
            yield return new YTWaitForSeconds(MF.Core.GM.TimeMgr.HourLengthInRealSeconds);
        }
    }

    public void TriggerEvent(string gameEventId)
    {
        // Only RunValidation gates a manual trigger; the day minimum, cooldown, chance roll and
        // _activeEvent are not consulted.
        foreach(GDGameEvent gDGameEvent in _events)
        {
            if (gDGameEvent.Name == gameEventId)
            {
                if (gDGameEvent.RunValidation())
                {
                    StartEvent(gDGameEvent);
                    break;
                }
            }
        }
    }

    public int LastTriggerTimeForEvent(string eventId)
    {
        if (_eventsLastTriggeredTimes.ContainsKey(eventId))
        {
            return _eventsLastTriggeredTimes[eventId];
        }
        return 0;
    }

    private void StartEvent(GDGameEvent newEvent)
    {
        // Subscribing before StartEvent lets an event that finishes during its own start still
        // clear _activeEvent.
        newEvent.CBGameEventFinished += OnEventFinished;
        _activeEvent = newEvent;

        if (_eventsLastTriggeredTimes.ContainsKey(_activeEvent.Name))
        {
            // The time is truncated to whole seconds to fit the int map that gets saved.
            _eventsLastTriggeredTimes[_activeEvent.Name] = (int)MF.Core.GM.TimeMgr.TotalTimeSeconds;
        }
        else
        {
            _eventsLastTriggeredTimes.Add(_activeEvent.Name, (int)MF.Core.GM.TimeMgr.TotalTimeSeconds);
        }
        newEvent.StartEvent();
    }

    private void OnEventFinished(GDGameEvent finishEvent)
    {
        // Finish reports from any event other than the active one are ignored.
        if (finishEvent == _activeEvent)
        {
            _activeEvent.CBGameEventFinished -= OnEventFinished;
            _activeEvent = null;
        }
    }

    #region IManager

    public void OnGameModeChange(GameMode mode)
    {
        if (mode == GameMode.GameWorld && _updateRoutine == null)
        {
            _updateRoutine = new YieldRoutine(EventManagerUpdate());
        }
    }

    public void Reset()
    {
        _eventsLastTriggeredTimes.Clear();
        // Dropping the routine reference lets the next switch to GameWorld build a new routine.
        // _events and _activeEvent are kept.
        _updateRoutine = null;
    }
    #endregion

    #region IGameInitNotifier

    public void OnGameManagerInit(GameManager gm)
    {
        List<GDGameEvent> events = MF.Core.GM.DB.GetAllOfType(typeof(GDGameEvent)).Cast<GDGameEvent>().ToList();
        foreach (GDGameEvent gev in events)
        {
            GDGameEvent newEvent = MF.Core.GM.DB.GetInstanceOf<GDGameEvent>(gev.Name, -1, false);

            _events.Add(newEvent);
        }
    }
    #endregion

    #region IManagerSaveLoad
    public string XmlId() { return "gevents_mgr"; }

    public void OnSaveGame(XmlWriter writer)
    {
        foreach (KeyValuePair<string, int> item in _eventsLastTriggeredTimes)
        {
            writer.WriteStartElement("ev_trig_time");
            writer.WriteAttributeString("id", item.Key);
            writer.WriteString(item.Value.ToString());
            writer.WriteEndElement();
        }
    }

    public void OnLoadGame(XmlNode node)
    {
        _eventsLastTriggeredTimes.Clear();

        XmlNodeList valueNodes = node.SelectNodes("descendant::ev_trig_time");

        foreach (XmlNode valueNode in valueNodes)
        {
            string key = valueNode.Attributes.GetNamedItem("id").Value;
            int value = 0;
            // A value that doesn't parse as an int is logged and skipped, so that event's trigger
            // time reads as 0.
            if (int.TryParse(valueNode.InnerXml.CleanXmlStr(), out value))
            {
                _eventsLastTriggeredTimes.Add(key, value);
            }
            else
            {
                Debug.LogError(this + " :: Error Loading Event Last Trigger Time For Event: " + key);
            }
        }
    }
    #endregion
}
