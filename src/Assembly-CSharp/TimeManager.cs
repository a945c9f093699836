using UnityEngine;
using System;
using MF.Core;
using System.Xml;

/// <summary>
/// Game clock. Game time advances by raw time times the speed multiplier. One game day lasts 720
/// real seconds.
/// </summary>
public class TimeManager : IManager, IManagerUpdate, IManagerSaveLoad {

    /// <summary>
    /// The run speed of the game. Moment to moment execution.
    /// </summary>
    float _gameSpeed;

	EGameSpeedMode _prevGameSpeedMode;
	EGameSpeedMode _gameSpeedMode;

	ETimeOfDayType _timeOfDayType;

	/// <summary>
	/// These are fractions of a day. Sunrise runs from 0.23 to 0.25, day to 0.75, sunset to 0.77,
	/// then night. At 720 s per day, sunrise lasts 14.4 s.
	/// </summary>
	public static readonly float SunRiseStart = 0.23f;
	public static readonly float DayStart = 0.25f;
	public static readonly float SunsetStart = 0.75f;
	public static readonly float NightStart = 0.77f;

	float _gameTotalTimeSecs;
	float _rawTotalTimeSecs;

	float _hourInSecs;
	float _dayInSecs;
	float _currDaySeconds; // seconds since yesterday.
	int _currentDay;
	float _gameLastLoadTime;

	/// <summary>
	/// The time since last frame.
	/// </summary>
	float _rawDeltaTime;

	/// <summary>
	/// The game world seconds since the last frame.
	/// </summary>
	float _deltaTime;

	bool _running;

	public Action<EGameSpeedMode> OnGameSpeedModeChanged;

	public Action<float> CBDaySecondsChanged;
	public Action<ETimeOfDayType> CBTimeOfDayTypeChanged;

    public TimeManager() {
		_gameSpeedMode = EGameSpeedMode.Normal;
        // The mode's integer value is used directly as the multiplier, so the enum values must
        // equal the wanted speeds.
        _gameSpeed = (int)_gameSpeedMode;
        _gameTotalTimeSecs = 0f;
        _dayInSecs = 720; // 12 * 60;
        // 720 / 24 = 30 real seconds per game hour.
        _hourInSecs = _dayInSecs / 24;
		_deltaTime = 0;

        _running = true;
    }

	/// <summary>
	/// Gets the game speed.
	/// </summary>
	public float GameSpeed {
		get {
			return _gameSpeed;
		}
	}

	public EGameSpeedMode GameSpeedMode {
		get {
			return _gameSpeedMode;
		}
		set {
			// Assigning the current mode does nothing. Neither the previous mode nor listeners are
			// touched.
			if (value != _gameSpeedMode) {
				_prevGameSpeedMode = _gameSpeedMode;
				_gameSpeedMode = value;
                ApplyGameSpeed();
                if (OnGameSpeedModeChanged != null) {
					OnGameSpeedModeChanged(_gameSpeedMode);
				}
			}
		}
	}

	/// <summary>
	/// Because the setter records the mode it leaves, calling this twice swaps back.
	/// </summary>
	public void SetToPreviousSpeedMode() {
		GameSpeedMode = _prevGameSpeedMode;
	}

	/// <summary>
	/// The raw delta time with no time speed modifer applied.
	/// </summary>
	public float DeltaTimeRaw {
		get {
			return _rawDeltaTime;
		}
	}

	/// <summary>
	/// The game delta time.
	/// </summary>
	public float DeltaTime {
		get {
			return _deltaTime;
		}
	}
	
	/// <summary>
	/// Gets the time in seconds since game start. No got is loaded, time is 0.
	/// </summary>
	public float TotalTimeSeconds {
		get {
			return _gameTotalTimeSecs;
		}
        set {
            _gameTotalTimeSecs = value;
        }
	}

	/// <summary>
	/// The time total time in seconds without time speed modifer applied.
	/// </summary>
	public float TotalTimeSecondsRaw {
		get {
			return _rawTotalTimeSecs;
		}
	}

	/// <summary>
	/// Time in seconds since the game was loaded.
	/// </summary>
	public float TimeSinceGameLoaded {
		get {
			// Outside GameWorld the load time is 0, so this returns the whole raw total.
			return Mathf.Max(0f, _rawTotalTimeSecs - _gameLastLoadTime);
		}
	}

	/// <summary>
	/// Game length of day in actual seconds.
	/// </summary>
	public float DayLengthInRealSeconds {
		get {
			return _dayInSecs;
		}
	}

	/// <summary>
	/// Game length of hour in actual seconds.
	/// </summary>
	public float HourLengthInRealSeconds {
		get {
			return _hourInSecs;
		}
	}

    /// <summary>
    /// Current day.
    /// </summary>
    public int CurrentDay {
        get {
            return _currentDay;
        }
    }

	/// <summary>
	/// The current time of day in percent: 0 - 1
	/// </summary>
	public float CurrentTimeOfDayPercent {
		get {
			// Example: 360 s into the day gives 0.5.
			return _currDaySeconds / _dayInSecs;
		}
	}

	/// <summary>
	/// Returns the time of day formated: 0:00.
	/// </summary>
	public String CurrentTimeOfDayStr {
		get {
			// The fraction is scaled to a 24-hour day only for display. 0.5 becomes "12:00".
			TimeSpan span = TimeSpan.FromSeconds(CurrentTimeOfDayPercent*86400);
			return string.Format("{0}:{1:00}", span.Hours, span.Minutes);
		}
	}

	/// <summary>
	/// Give a real time in seconds, returns the length of the equivilant in-game time in percent of a day (0 - 1).
	/// </summary>
	/// <returns>The to day percent.</returns>
	/// <param name="realSeconds">Real seconds.</param>
	public float RealSecondsToGameDayPercent(float realSeconds) {
		return realSeconds/_dayInSecs;
	}

	/// <summary>
	/// Give a real time in seconds, returns the length of the equivilant in-game time string. 
	/// </summary>
	/// <returns>The to game days.</returns>
	/// <param name="realSeconds">Real seconds.</param>
	public string RealSecondsToGameSecondsString(float realSeconds) {
        float percentDay = RealSecondsToGameDayPercent(realSeconds);
        // Example: 1080 real seconds is 1.5 days, shown as "1d 12h:00m". 15 real seconds is 30
        // game minutes, shown as "30m".
        TimeSpan span = TimeSpan.FromSeconds(percentDay * 86400);

        if (span.Days > 0) {
            return string.Format("{0}d {1:00}h:{2:00}m", span.Days, span.Hours, span.Minutes);
        } else if (span.Hours > 0) {
            return string.Format("{0:00}h:{1:00}m", span.Hours, span.Minutes);
        }

        return string.Format("{0:00}m", span.Minutes);
	}

    /// <summary>
    /// Give a real time in seconds, returns the length of the equivilant in-game hours.
    /// </summary>
    /// <returns>The to game hours.</returns>
    /// <param name="realSeconds">Real seconds.</param>
    public float RealSecondsToGameHours(float realSeconds) {
        // Example: 90 real seconds / 30 = 3 game hours.
        return realSeconds / HourLengthInRealSeconds;
    }

    /// <summary>
    /// Give a real time in seconds, returns the length of the equivilant in-game days.
    /// </summary>
    /// <returns>The to day seconds.</returns>
    /// <param name="realSeconds">Real seconds.</param>
    public float RealSecondsToGameDays(float realSeconds) {
        return RealSecondsToGameHours(realSeconds) / 24f;
    }

    public void Update(float deltime) {

    }

    /// <summary>
    /// Input is read first so a speed change already affects this frame's delta.
    /// </summary>
    public void UpdateRaw(float deltaTime) {
        if (!_running)
            return;

        UpdateInput();

        _rawTotalTimeSecs += deltaTime;
        _rawDeltaTime = deltaTime;
		_deltaTime = deltaTime * _gameSpeed;
        _gameTotalTimeSecs += _deltaTime;

        // The day index and the seconds into the day both derive from the game total, so loading
        // only the total restores both.
        _currentDay = (int)(_gameTotalTimeSecs / _dayInSecs);

        // Compared as whole seconds, so listeners fire at most once per frame and only when a
        // whole second is gained. A pause or a day rollover, where the remainder drops, sends
        // nothing.
        var lastSeconds = (int)_currDaySeconds;
        _currDaySeconds = _gameTotalTimeSecs - (_currentDay * _dayInSecs);

        // Send Timer Event if the seconds changed
        if ((int)_currDaySeconds > lastSeconds) {
            UpdateTimeOfDayType();
            if (CBDaySecondsChanged != null) {
                CBDaySecondsChanged(_currDaySeconds);
            }
        }

        // Send Day reset event.
        if (_currDaySeconds > _dayInSecs) {
            _currDaySeconds = 0.0f;
            if (CBDaySecondsChanged != null) {
                CBDaySecondsChanged(_currDaySeconds);
            }
        }
    }

	void UpdateTimeOfDayType() {
		float perc = CurrentTimeOfDayPercent;
		
		if (perc < TimeManager.SunRiseStart) {
			SetTimeOfDayType(ETimeOfDayType.Night);
		} else if (perc < TimeManager.DayStart) {
			SetTimeOfDayType(ETimeOfDayType.Sunrise);
		} else if (perc < TimeManager.SunsetStart) {
			SetTimeOfDayType(ETimeOfDayType.Day);
		} else if (perc < TimeManager.NightStart) {
			SetTimeOfDayType(ETimeOfDayType.Sunset);
		} else {
			SetTimeOfDayType(ETimeOfDayType.Night);
		}
	}

	void SetTimeOfDayType(ETimeOfDayType type) {
		// Listeners hear only actual changes of phase.
		if (_timeOfDayType != type) {
			_timeOfDayType = type;
			if (CBTimeOfDayTypeChanged != null) {
				CBTimeOfDayTypeChanged(_timeOfDayType);
			}
		}
	}

	public Sprite GetTimeOfDayIcon() {

		var mgr = GM.UIMgr;

		// Sunrise and day share the sun icon. Sunset and night share the moon.
		switch (_timeOfDayType) {
			case ETimeOfDayType.Sunrise:
				return mgr.GetSprite("GenUI", "IconSun");
			case ETimeOfDayType.Day:
				return mgr.GetSprite("GenUI", "IconSun");
			case ETimeOfDayType.Sunset:
				return mgr.GetSprite("GenUI", "IconMoon");
			case ETimeOfDayType.Night:
				return mgr.GetSprite("GenUI", "IconMoon");
		}

		return null;
	}

    /// <summary>
    /// Only game time and the subscribers are cleared. The speed mode and raw time carry over.
    /// </summary>
    public void Reset() {
        _gameTotalTimeSecs = 0f;
		CBDaySecondsChanged = null;
		CBTimeOfDayTypeChanged = null;
		OnGameSpeedModeChanged = null;
    }

    public void OnGameModeChange(GameMode mode) {
		// Pausing on the overlay applies only in GameWorld. Any other mode unsubscribes.
		if (GM.SteamMgr.SteamEnabled) {
			if (mode == GameMode.GameWorld) {
				GM.SteamMgr.CBSteamOverlayChange += OnSteamOverlayChanged;
			} else {
				GM.SteamMgr.CBSteamOverlayChange -= OnSteamOverlayChanged;
			}
		}
        UpdateGameLoadLoadTime();

		// The clock runs in GameWorld and Menu. In any other mode it stops and day-second
		// listeners are dropped.
		if (mode == GameMode.GameWorld || mode == GameMode.Menu) {
			_running = true;
		} else {
			_running = false;
			CBDaySecondsChanged = null;
		}
	}

    void UpdateGameLoadLoadTime() {
        if (GM.GameMgr.Mode == GameMode.GameWorld) {
            _gameLastLoadTime = _rawTotalTimeSecs;
        } else {
            _gameLastLoadTime = 0f;
        }
    }

	/// <summary>
	/// Closing the overlay returns to the mode the setter recorded when pausing.
	/// </summary>
	void OnSteamOverlayChanged(bool activated) {
		if (activated) {
			GameSpeedMode = EGameSpeedMode.Paused;
		} else {
			GameSpeedMode = _prevGameSpeedMode;
		}
	}

	/// <summary>
	/// Applies the game speed based on _gameSpeedMode enum.
	/// </summary>
	void ApplyGameSpeed() {
        _gameSpeed = (int)_gameSpeedMode;
    }

	/// <summary>
	/// Update the input for changing game speed.
	/// </summary>
	void UpdateInput() {
		if (GameManager.Instance.InputMgr.GetButtonUp("ink_speedpause")) {
			// The pause key toggles: unpausing restores the speed in use before the pause.
			if (GameSpeedMode == EGameSpeedMode.Paused) {
				GameSpeedMode = _prevGameSpeedMode;
			} else {
				_prevGameSpeedMode = GameSpeedMode;
				GameSpeedMode = EGameSpeedMode.Paused;
			}
		}
		if (GameManager.Instance.InputMgr.GetButtonUp("ink_speednormal")) {
            GameSpeedMode = EGameSpeedMode.Normal;
        }
		if (GameManager.Instance.InputMgr.GetButtonUp("ink_speedfast")) {
            GameSpeedMode = EGameSpeedMode.Fast;
        }
		if (GameManager.Instance.InputMgr.GetButtonUp("ink_speedfastest")) {
            GameSpeedMode = EGameSpeedMode.Hyper;
        }
	}

    #region IManagerSaveLoad implementation

    public string XmlId() {
        return "mgr_time";
    }

    public void OnLoadGame(XmlNode node) {
        // Only the game total is restored. The day and time of day are recomputed from it on the
        // next UpdateRaw.
        if(!XmlUtil.XmlNodeFloatValue(node as XmlElement, "time", out _gameTotalTimeSecs))
            Debug.LogError(this + " :: Error Loading time tag in save file");
    }

    public void OnSaveGame(XmlWriter writer) {
        writer.WriteElementString("time", TotalTimeSeconds.ToString());
    }


    #endregion

}
