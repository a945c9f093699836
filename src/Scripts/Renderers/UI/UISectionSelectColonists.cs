/*
 * Shows one selectable entry per colonist, sorted by name, and keeps the list of selected
 * colonists. Each entry stores the colonist's InstanceID as text in CustomData, and the selection
 * handler maps it back by scanning ColonistMgr. MaxSelectionCount caps how many entries the user
 * can turn on. FilterColonists rebuilds the entries from a predicate, while SetSelectedColonists
 * and DeselectAllColonists set the state from code. After each user change, CBSelectionChanged
 * receives the internal list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class UISectionSelectColonists : UISectionContainer
{
    List<UISectionItemColonistSelectItem> _toggles;
    List<GDColonist> _selectedColonists;

    public Action<UISectionSelectColonists, List<GDColonist>> CBSelectionChanged; 

    public UISectionSelectColonists() {}

    public override void Build()
    {
        base.Build();
        HideHeader();

        _selectedColonists = new List<GDColonist>();
        _toggles = new List<UISectionItemColonistSelectItem>();

        List<GDColonist> colonists = Singleton<GameManager>.Instance.ColonistMgr.Colonists.OrderBy(c => c.ColonistName).ToList();
        foreach (GDColonist c in colonists) {
            AddColonistToggle(c);
        }
    }

    bool _allowMultiple = true;
    public bool AllowMultiples
    {
        get { return _allowMultiple; }
        set { _allowMultiple = value; }
    }

    /// <summary>
    /// Defaults to one selection; zero or a negative value removes the cap, because the check below
    /// requires it to be above zero.
    /// </summary>
    int _maxSelected = 1;
    public int MaxSelectionCount
    {
        get { return _maxSelected; }
        set { _maxSelected = value; }
    }

    public int NumSelected
    {
        get { return _selectedColonists.Count; }
    }

    void OnColonistSelectionChanged( UISectionItemColonistSelectItem item, bool value )
    {
        // Example with a cap of 2: two colonists are selected, and turning on a third forces it
        // back off and returns before the list or the callback are touched.
        if (value && _maxSelected > 0 && _selectedColonists.Count == _maxSelected) {
            item.Selected = false;
            
            // force it back off
            return;
        }

        // Turns CustomData back into the InstanceID written by AddColonistToggle.
        int instanceId = int.Parse(item.CustomData);
        foreach (GDColonist colonist in Singleton<GameManager>.Instance.ColonistMgr.Colonists) {
            if (colonist.InstanceID == instanceId) {
                // The list changes only when its membership differs from the toggle state, so a
                // repeated event cannot add a colonist twice.
                if (_selectedColonists.Contains(colonist) && !value) {
                    _selectedColonists.Remove(colonist);
                }
                else if (!_selectedColonists.Contains(colonist) && value) {
                    _selectedColonists.Add(colonist);
                }
            }
        }

        if (CBSelectionChanged != null) {
            CBSelectionChanged(this, _selectedColonists);
        }
    }

    /// <summary>
    /// Destroys the existing entries and creates entries only for colonists that pass filterFunc.
    /// _selectedColonists is left as it was, so the new entries start unselected while the list
    /// keeps earlier picks.
    /// </summary>
    public void FilterColonists(Func<GDColonist, bool> filterFunc)
    {
        foreach (UISectionItemColonistSelectItem item in _toggles) {
            item.Destroy();
        }
        _toggles.Clear();

        List<GDColonist> colonists = Singleton<GameManager>.Instance.ColonistMgr.Colonists.OrderBy(c => c.ColonistName).ToList();
        foreach (GDColonist c in colonists) {
            if (!filterFunc(c)) { continue; }
            AddColonistToggle( c );
        }
    }

    void AddColonistToggle( GDColonist c)
    {
        UISectionItemColonistSelectItem item = _parentWin.AddItem(UISectionItemType.ColonistSelectItem, this) as UISectionItemColonistSelectItem;
        item.SetDescriptor(c.ColonistName);
        item.Selected = false;
        // The portrait is refreshed before PortraitTexture is read so the entry shows the current
        // image.
        c.UpdatePortrait();
        item.SetPortrait(c.PortraitTexture);
        item.CustomData = c.InstanceID.ToString();

        item.CBSelectedChanged += OnColonistSelectionChanged;

        _toggles.Add(item);
    }

    /// <summary>
    /// Turns on the entries whose IDs match, then replaces the list with the given colonists,
    /// including any that have no entry. Entries already on are not turned off.
    /// </summary>
    public void SetSelectedColonists( List<GDColonist> colonists )
    {
        foreach (GDColonist colonist in colonists) {
            foreach (UISectionItemColonistSelectItem item in _toggles) {
                int id = int.Parse(item.CustomData);
                if (colonist.InstanceID == id) {
                    item.Selected = true;
                }
            }
        }

        _selectedColonists.Clear();
        _selectedColonists.AddRange(colonists);
    }

    public void DeselectAllColonists()
    {
        foreach (UISectionItemColonistSelectItem item in _toggles) {
            item.Selected = false;
        }

        _selectedColonists.Clear();     
    }

    /// <summary>
    /// Returns the same list object the section keeps changing; callers see later changes through
    /// it.
    /// </summary>
    public List<GDColonist> GetSelectedColonists()
    {
        return _selectedColonists;
    }

    public override void Destroy()
    {
        base.Destroy();

        if (_toggles != null) {
            foreach (UISectionItemColonistSelectItem item in _toggles) {
                item.Destroy();
            }
            _toggles.Clear();
            _toggles = null;
        }

        _selectedColonists.Clear();
        _selectedColonists = null;

        // Dropping the callback stops further selection notices after the section is destroyed.
        CBSelectionChanged = null;
    }
}
