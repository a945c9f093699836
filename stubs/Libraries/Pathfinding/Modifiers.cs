// Stand-in for Pathfinding.StartEndModifier and Pathfinding.SimpleSmoothModifier (A* Pathfinding Project): their settings as plain state.
// The Seeker reads StartEndModifier: with ClosestOnNode the path begins and ends at the points of the first and last node closest to the
// requested start and end. SimpleSmoothModifier only keeps its settings; paths are not smoothed.
using System;
using UnityEngine;

namespace Pathfinding
{
    [Serializable]
    public class StartEndModifier
    {
        public enum Exactness
        {
            ClosestOnNode
        }

        public Exactness exactStartPoint = Exactness.ClosestOnNode;
        public Exactness exactEndPoint = Exactness.ClosestOnNode;
    }

    public class SimpleSmoothModifier : MonoBehaviour
    {
        public enum SmoothType
        {
            Bezier
        }

        public SmoothType smoothType = SmoothType.Bezier;
        public float bezierTangentLength;
    }
}
