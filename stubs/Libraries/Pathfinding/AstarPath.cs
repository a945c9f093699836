// Stand-in for AstarPath and Pathfinding.AstarData (A* Pathfinding Project): the scene object that holds the navigation graphs.
// The game only reads AstarPath.active.data.graphs; whoever sets up the scene adds the graphs (data.AddGraph), sizes them and calls Scan().
using System;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public AstarData data = new AstarData();

    void Awake()
    {
        active = this;
    }

    void OnDestroy()
    {
        if (active == this) {
            active = null;
        }
    }

    // Builds the nodes of every graph from the world as it is now.
    public void Scan()
    {
        foreach (NavGraph graph in data.graphs) {
            if (graph != null) {
                graph.Scan();
            }
        }
    }
}

namespace Pathfinding
{
    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];

        public NavGraph AddGraph(Type type)
        {
            NavGraph graph = (NavGraph)Activator.CreateInstance(type);
            graph.graphIndex = graphs.Length;
            NavGraph[] grown = new NavGraph[graphs.Length + 1];
            Array.Copy(graphs, grown, graphs.Length);
            grown[graphs.Length] = graph;
            graphs = grown;
            return graph;
        }
    }
}
