/*
 * Base for a settings entry: it loads a default string value and keeps a current string value. Its
 * virtual hooks for building UI controls, applying the setting and copying a control's value back
 * are all empty here.
 */
using UnityEngine;
using UnityEngine.UI;

public class GDGameSetting : GameData
{
	private string _defaultValue;
    private string _currentValue;
    protected bool _applyOnAppFocus;

	public GDGameSetting() : base() {}

    public override void OnLoaded()
    {
        base.OnLoaded();        
        _defaultValue = GetPropertyStringValue("default_value");
        _currentValue = _defaultValue;
    }

	public string GroupID => GetPropertyValue<string>("group_id");    

    public string DefaultValue => GetPropertyValue<string>("default_value");

    public string CurrentValue
    {
        get 
        {
            // A null or empty current value falls back to the default, so assigning an empty
            // string resets the setting.
            if(string.IsNullOrEmpty(_currentValue)) return DefaultValue;
            return _currentValue;
        }
        set { _currentValue = value; }        
    }

    /// <summary>
    /// Stays false unless a subclass sets the protected field.
    /// </summary>
    public bool ApplyOnAppFocus => _applyOnAppFocus;

    // Virtual Methods
    public virtual void BuildControls(UISectionSettingGroup sectionGroup)
    {}

    public virtual void ApplySetting()
    {}

    public virtual void ApplyControlValueToSetting()
    {}
}
