/*
 * Holds the game settings defined as GDGameSetting records in the game data database, grouped by
 * GroupID. Their current values are kept in a settings.cfg text file under
 * GameManager.Instance.FileDataPath, one Name=CurrentValue line each. OnModsLoaded builds the
 * groups, reads saved values over them and applies them all. Settings stays null until then, so
 * lookup, save and apply need that call first. Settings flagged ApplyOnAppFocus are reapplied
 * whenever the window regains focus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SettingsManager : IManager, IManagerOnAppFocus, IManagerModsLoaded
{
    private Dictionary<string, List<GDGameSetting>> _settings;

    private string _fileName = "settings.cfg";

    public SettingsManager()
    {
        
    }

    public void Init()
    {

    }

    // Settings File ======
    private void LoadSettingsData()
    {
        if (_settings != null)
        {
            // Reusing and clearing the dictionary keeps a second load from adding the same
            // settings twice.
            _settings.Clear();
        } else
        {
            _settings = new Dictionary<string, List<GDGameSetting>>(); //CACHED - Think we must cache this here otherwise the data is getting dirty from the modding system
        }

        List<GameData> data = GameManager.Instance.GameDataDB.GetAllOfType(typeof(GDGameSetting));
        foreach (GameData d in data)
        {
            GDGameSetting setting = d as GDGameSetting;
            if (setting != null)
            {
                if (!_settings.ContainsKey(setting.GroupID))
                {
                    _settings.Add(setting.GroupID, new List<GDGameSetting>());
                }

                _settings[setting.GroupID].Add(setting);
            }
        }
    }

    public Dictionary<string, List<GDGameSetting>> Settings { get { return _settings; } }

    public GDGameSetting GetSetting(string settingID)
    {
        // A linear search by Name across all groups: the first match wins, and it returns null if
        // none matches.
        foreach (List<GDGameSetting> list in Settings.Values)
        {
            foreach (GDGameSetting setting in list)
            {
                if (setting.Name == settingID)
                {
                    return setting;
                }
            }
        }

        return null;
    }

    public void SetSettingValue(string settingID, string value)
    {
        GDGameSetting setting = GetSetting(settingID);

        if (setting == null)
        {
            Debug.LogError(string.Format("{0} :: Error Setting Game Setting Value '{1}'. No Setting Found With That Name.", this, settingID));
            return;
        }

        // This only stores the value. It takes effect when ApplySettings runs.
        setting.CurrentValue = value;
    }

    public void LoadSettings()
    {
        string fullPath = Path.Combine(GameManager.Instance.FileDataPath, _fileName);

        // On first run the defaults are written out and applied, so the file exists next time.
        if (!File.Exists(fullPath))
        {
            SaveSettings();
            ApplySettings();
            return;
        }

        StreamReader sr = File.OpenText(fullPath);
        string line = sr.ReadLine();
        while (line != null)
        {
            string trimmedLine = line.Trim();
            if (trimmedLine != string.Empty)
            {
                // Example: "Volume = 0.5" sets Volume to "0.5", and "a=b=c" sets a to "b". Lines
                // without '=' are skipped, and unknown names only log an error.
                string[] data = trimmedLine.Split('=');
                if (data.Length > 1)
                {
                    SetSettingValue(data[0].Trim(), data[1].Trim());
                }
            }

            line = sr.ReadLine();
        }
        // Values read here are not applied; OnModsLoaded calls ApplySettings afterwards.
        sr.Close();
    }

    public void SaveSettings()
    {
        string fullPath = Path.Combine(GameManager.Instance.FileDataPath, _fileName);

        if (File.Exists(fullPath))
        {
            // The file is rewritten from scratch in dictionary iteration order.
            File.Delete(fullPath);
        }

        StreamWriter sw = File.CreateText(fullPath);
        foreach (List<GDGameSetting> list in Settings.Values)
        {
            foreach (GDGameSetting setting in list)
            {
                sw.WriteLine(setting.Name + "=" + setting.CurrentValue);
            }
        }
        sw.Close();
    }

    // Apply ======
    public void ApplySettings(bool fromUI = false)
    {
        foreach (List<GDGameSetting> list in Settings.Values)
        {
            foreach (GDGameSetting setting in list)
            {
                if (fromUI)
                {
                    // With fromUI, each setting first takes its value from its UI control.
                    setting.ApplyControlValueToSetting();
                }
                setting.ApplySetting();
            }
        }
    }

    public void OnModsLoaded()
    {
        // The order matters: the groups must exist before saved values can be matched to them, and
        // values must be loaded before they are applied.
        LoadSettingsData();
        LoadSettings();
        ApplySettings();
    }

    public void OnGameModeChange(GameMode mode)
    {
        if (mode == GameMode.GameWorld)
        {
            ApplySettings();
        }
    }

    public void Reset()
    {
        
    }

    public void OnApplicationFocus(bool focus)
    {
        // Only gaining focus triggers reapplying.
        if (!focus)
        {
            return;
        }

        foreach (List<GDGameSetting> list in Settings.Values)
        {
            foreach (GDGameSetting setting in list)
            {
                if (setting.ApplyOnAppFocus)
                {
                    setting.ApplySetting();
                }
            }
        }
    }
}
