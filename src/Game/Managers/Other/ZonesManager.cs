using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// The zones painted on the facility (GDZone instances: room zones, crop zones...): adds and removes their cells,
/// shows and hides them (the zones camera mode), and saves them (&lt;mgr_zones&gt;&lt;zone id iid&gt;&lt;cells&gt;x-y,...&lt;/cells&gt;&lt;/zone&gt;).
/// </summary>
public class ZonesManager : IManager, IManagerSaveLoad
{
    private const string SL_ZONE_ELEMENT = "zone";

    private List<GDZone> _zones;
    private bool _zonesVisible;
    private List<XmlNode> _zonesToLoad;     // saved zones, placed once the facility exists

    public ZonesManager()
    {
        _zones = new List<GDZone>();
        _zonesVisible = false;
        _zonesToLoad = new List<XmlNode>();
    }

    public List<GDZone> Zones
    {
        get { return _zones; }
    }

    /// <summary>
    /// Paints cells with a zone type: they join the zone of that type holding the drag's start cell or touching
    /// them, else a new zone. Cells already in a zone, or not valid for the zone, are left out.
    /// </summary>
    public void AddZoneCells(string zoneID, Cell[] cells, Cell startCell)
    {
        if (string.IsNullOrEmpty(zoneID) || cells == null)
        {
            return;
        }

        GDZone zoneData = MF.Core.GM.DB.FindDataByType<GDZone>(zoneID);
        if (zoneData == null)
        {
            return;
        }

        List<Cell> freeCells = cells
            .Where(c => c != null && ZoneAt(c) == null && zoneData.IsValidPlacementCell(c))
            .Distinct()
            .ToList();
        if (freeCells.Count == 0)
        {
            return;
        }

        GDZone zone = null;
        if (startCell != null)
        {
            GDZone startZone = ZoneAt(startCell);
            if (startZone != null && startZone.Name == zoneID)
            {
                zone = startZone;
            }
        }

        if (zone == null)
        {
            zone = _zones.FirstOrDefault(z => z.Name == zoneID && freeCells.Any(c => z.BorderCells.Contains(c)));
        }

        if (zone != null)
        {
            zone.AddCells(freeCells.ToArray());
            return;
        }

        zone = MF.Core.GM.DB.GetInstanceOf(zoneID, -1, false) as GDZone;
        if (zone == null)
        {
            return;
        }

        zone.SetCells(freeCells.ToArray());
        AddZone(zone);
    }

    /// <summary>
    /// Takes cells out of the zones of that type; a zone left without cells is destroyed.
    /// </summary>
    public void RemoveZoneCells(string zoneID, Cell[] cells)
    {
        if (cells == null)
        {
            return;
        }

        foreach (GDZone zone in _zones.Where(z => z.Name == zoneID).ToList())
        {
            Cell[] zoneCells = cells.Where(c => c != null && zone.Cells.Contains(c)).ToArray();
            if (zoneCells.Length == 0)
            {
                continue;
            }

            if (zoneCells.Length == zone.Cells.Count)
            {
                RemoveZone(zone);
            }
            else
            {
                zone.RemoveCells(zoneCells);
            }
        }
    }

    public void ShowZones()
    {
        _zonesVisible = true;
        foreach (GDZone zone in _zones)
        {
            zone.Show();
        }
    }

    public void HideZones()
    {
        _zonesVisible = false;
        foreach (GDZone zone in _zones)
        {
            zone.Hide();
        }
    }

    /// <summary>
    /// The zone holding the cell, or null.
    /// </summary>
    public GDZone ZoneAt(Cell c)
    {
        foreach (GDZone zone in _zones)
        {
            if (zone.Cells != null && zone.Cells.Contains(c))
            {
                return zone;
            }
        }
        return null;
    }

    private void AddZone(GDZone zone)
    {
        _zones.Add(zone);
        if (_zonesVisible)
        {
            zone.Show();
        }
        else
        {
            zone.Hide();
        }
    }

    private void RemoveZone(GDZone zone)
    {
        _zones.Remove(zone);
        zone.Destroy();
    }

    private void ClearZones()
    {
        foreach (GDZone zone in _zones.ToList())
        {
            zone.Destroy();
        }
        _zones.Clear();
    }

    #region IManager

    public void OnGameModeChange(GameMode mode)
    {
        if (mode != GameMode.GameWorld || _zonesToLoad.Count == 0)
        {
            return;
        }

        foreach (XmlNode zoneNode in _zonesToLoad)
        {
            XmlElement element = zoneNode as XmlElement;
            if (element == null)
            {
                continue;
            }

            int instanceID;
            if (!int.TryParse(element.GetAttribute("iid"), out instanceID))
            {
                instanceID = -1;
            }

            GDZone zone = MF.Core.GM.DB.GetInstanceOf(element.GetAttribute("id"), instanceID, false) as GDZone;
            if (zone == null)
            {
                continue;
            }

            zone.OnLoadGame(element);
            AddZone(zone);
        }
        _zonesToLoad.Clear();
    }

    public void Reset()
    {
        ClearZones();
        _zonesToLoad.Clear();
        _zonesVisible = false;
    }

    #endregion

    #region IManagerSaveLoad

    public string XmlId()
    {
        return "mgr_zones";
    }

    public void OnSaveGame(XmlWriter writer)
    {
        foreach (GDZone zone in _zones)
        {
            if (zone.Cells != null && zone.Cells.Count > 0)
            {
                zone.OnSaveGame(writer);
            }
        }
    }

    public void OnLoadGame(XmlNode node)
    {
        ClearZones();
        _zonesToLoad.Clear();

        if (node == null)
        {
            return;
        }

        foreach (XmlNode zoneNode in node.SelectNodes(SL_ZONE_ELEMENT))
        {
            _zonesToLoad.Add(zoneNode);
        }
    }

    #endregion
}
