/*
 * Holds the game languages loaded from the database and resolves string IDs into text for the
 * current language. OnModsLoaded must run first: it fills the language list, picks the default and
 * sets the current language. Lookups fall back to the default language and then to the ID itself.
 * The first language selection also installs a cloned culture on the current thread with a custom
 * percent format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Globalization;
using UnityEngine;

public class LanguageManager : IManager, IManagerModsLoaded
{
    private GDGameLanguage _currentLanguage;
    private GDGameLanguage _defaultLanguage;
    private List<GDGameLanguage> _languages;

    private CultureInfo _cultureInfo;

    public Action<GDGameLanguage> CBLanguageChanged;

    public LanguageManager()
    {
    }

    /// <summary>
    /// Linear search by Name returning null on no match; the list is null until OnModsLoaded runs.
    /// </summary>
    public GDGameLanguage GetLanguage(string langID)
    {
        foreach (GDGameLanguage lang in _languages)
        {
            if (lang.Name == langID) return lang;
        }

        return null;
    }
    public GDGameLanguage CurrentLanguage { get { return _currentLanguage; } }
    public List<GDGameLanguage> Languages { get { return _languages; } }
    public CultureInfo CultureInfo { get { return _cultureInfo; } }

    // Sets the current language and the game's culture info accordingly
    public void SetCurrentLanguage(string langID)
    {
        // If no language matches, the earlier selection is kept; the default is used only when
        // none was ever set.
        foreach (GDGameLanguage lang in _languages)
        {
            if (lang.Name == langID) _currentLanguage = lang;
        }

        if (_currentLanguage == null)
            _currentLanguage = _defaultLanguage;

        if (CBLanguageChanged != null)
            CBLanguageChanged(_currentLanguage);

        // Set Up the culture and number formats
        if(_cultureInfo == null)
        {
            // Cloned once on the first call; later language changes leave the culture alone.
            _cultureInfo = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            _cultureInfo.NumberFormat.PercentPositivePattern = 1;   // Adds a space between a value and '%'
            Thread.CurrentThread.CurrentCulture = _cultureInfo;
        }
    }

    // Falls back to the default language; if no ID match is found, return the ID provided
    public string GameString(string id)
    {
        if (_currentLanguage == null || !_currentLanguage.GameStringExists(id))
        {
            if (_defaultLanguage != null && _defaultLanguage.GameStringExists(id))
                return _defaultLanguage.GameString(id);
            else return id;
        }

        return _currentLanguage.GameString(id);
    }
    /// <summary>
    /// Checks only the current language, so an ID that GameString would resolve through the default
    /// still returns false here.
    /// </summary>
    public bool GameStringExists(string id)
    {
        if (_currentLanguage == null) return false;
        return _currentLanguage.GameStringExists(id);
    }

    public void OnModsLoaded()
    {
        if (_languages != null)
            _languages.Clear();

        _languages = MF.Core.GM.DB.GetAllOfType(typeof(GDGameLanguage)).Cast<GDGameLanguage>().ToList();
        _defaultLanguage = GetLanguage("lng_en");
        SetCurrentLanguage("lng_en");
    }

    public void OnGameModeChange(GameMode mode)
    {
    }

    public void Reset()
    {
    }
}
