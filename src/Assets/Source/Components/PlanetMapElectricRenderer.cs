/*
 * Draws power-line segments on the planet map between electric surface connectors and their
 * neighbors. The constructor subscribes to the components manager's add and remove callbacks. Each
 * added surface connector is tracked, and its neighbor-connection callbacks are hooked so that any
 * change rebuilds that connector's lines. Lines are kept per connector in _connectionLines and are
 * destroyed both on rebuild and when the connector's component is removed.
 */
using System.Collections.Generic;
using MF.Core;
using UnityEngine;

public class PlanetMapElectricRenderer
{
    public PlanetMapElectricRenderer()
    {
        _surfaceConnections = new List<CElectricSurfaceConnector>();
        _powerLinePrefab = GM.DB.GetResource<GameObject>("Misc/SF_PowerPoleConnection");
        _processedConnectors = new HashSet<CElectricConnector>();
        GM.ComponentsMgr.CBComponentAdded += OnComponentAdded;
        GM.ComponentsMgr.CBComponentRemoved += OnComponentRemoved;
    }

    private void OnComponentAdded(EntityComponent comp)
    {
        if (comp is CElectricSurfaceConnector)
        {
            var surfaceConnector = comp as CElectricSurfaceConnector;
            surfaceConnector.CBNeighborConnectionAdded += OnNeighborConnectionAdded;
            surfaceConnector.CBNeighborConnectionRemoved += OnNeighborConnectionRemoved;

            _surfaceConnections.Add(surfaceConnector);

        }
    }

    private void OnComponentRemoved(EntityComponent comp)
    {
        if (comp is CElectricSurfaceConnector)
        {
            var surfaceConnector = comp as CElectricSurfaceConnector;
            // Unhooking with the same method groups used in OnComponentAdded stops later neighbor
            // changes from rebuilding lines for a connector that is gone.
            surfaceConnector.CBNeighborConnectionAdded -= OnNeighborConnectionAdded;
            surfaceConnector.CBNeighborConnectionRemoved -= OnNeighborConnectionRemoved;

            _surfaceConnections.Remove(surfaceConnector);
            _processedConnectors.Remove(surfaceConnector);

            List<GameObject> lines;
            // Only the lines this connector drew are destroyed here; lines that other connectors
            // drew toward it belong to their own entries.
            if (_connectionLines.TryGetValue(surfaceConnector, out lines))
            {
                foreach (var oldLine in lines)
                    GameObject.Destroy(oldLine);
                _connectionLines.Remove(surfaceConnector);
            }
        }
    }

    private void OnNeighborConnectionAdded(CElectricConnector source, CElectricConnector neighbor)
    {
        UpdateConnectionVisuals(source);
    }

    private void OnNeighborConnectionRemoved(CElectricConnector source, CElectricConnector neighbor)
    {
        UpdateConnectionVisuals(source);
    }

    /// <summary>
    /// Rebuilds every line a connector owns from scratch. Existing line objects are destroyed and
    /// their list is reused, or a new list is registered. Then one two-point line is spawned per
    /// neighbor that sits on a planet entity. Both endpoints are the parents' positions lifted by
    /// the same offset, so parents at (3,0,4) and (6,0,4) give a segment from (3,0.5,4) to
    /// (6,0.5,4).
    /// </summary>
    private void UpdateConnectionVisuals(CElectricConnector connector)
    {
        Vector3 offset = new Vector3(0f, 0.5f, 0f);
        Vector3 parentPos = connector.ParentAsEntity.GameObjectComp.transform.position + offset;

        List<GameObject> lines;
        if (_connectionLines.TryGetValue(connector, out lines))
        {
            foreach (var oldLine in lines)
                GameObject.Destroy(oldLine);
            lines.Clear();
        }
        else
        {
            lines = new List<GameObject>();
            _connectionLines[connector] = lines;
        }

        foreach (var neighbor in connector.Neighbors)
        {
            // Neighbors whose parent is not a PlanetEntity get no line.
            if (!(neighbor.Parent is PlanetEntity))
                continue;

            var line = GameObject.Instantiate(_powerLinePrefab, GM.PlanetMap.ChunksContainer.transform);
            line.layer = GLookup.CAMERA_LAYER_PLANET;
            lines.Add(line);

            LineRenderer lineRenderer = line.GetComponent<LineRenderer>();
            lineRenderer.positionCount = 2;
            Vector3[] positions = new Vector3[] { parentPos, neighbor.ParentAsEntity.GameObjectComp.transform.position + offset };
            lineRenderer.SetPositions(positions);

        }
    }

    List<CElectricSurfaceConnector> _surfaceConnections;
    private GameObject _powerLinePrefab;
    private HashSet<CElectricConnector> _processedConnectors;
    /// <summary>
    /// Maps each connector to the line objects it currently owns. An entry survives rebuilds, with
    /// its list cleared and refilled, and is removed only in OnComponentRemoved.
    /// </summary>
    private Dictionary<CElectricConnector, List<GameObject>> _connectionLines = new Dictionary<CElectricConnector, List<GameObject>>();
}
