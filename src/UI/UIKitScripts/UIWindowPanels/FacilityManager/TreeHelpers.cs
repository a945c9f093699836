using System;
using System.Collections.Generic;

/// <summary>
/// Lays out trees for drawing (a tidy tree: every node one level below its parent, sibling subtrees packed side by
/// side as close as they can be without any two nodes of the same level being closer than one unit, and each parent
/// centered over its first and last child).
/// </summary>
public static class TreeHelpers
{
    private const float NodeSpacing = 1f;

    /// <summary>
    /// Sets X (place across the tree, the leftmost node at 0) and Y (depth, the root at 0) of every node of the tree.
    /// </summary>
    public static void CalculateNodePositions(TreeNodeModel rootNode)
    {
        if (rootNode == null)
        {
            return;
        }

        LayoutTree(rootNode, n => n.Children, (n, x, depth) =>
        {
            n.X = x;
            n.Y = depth;
        });
    }

    /// <summary>
    /// Tidy layout of the tree under root; setPosition receives each node's place across the tree
    /// (the leftmost node at 0) and its depth (root at 0).
    /// </summary>
    internal static void LayoutTree<T>(T root, Func<T, IList<T>> getChildren, Action<T, float, int> setPosition) where T : class
    {
        Dictionary<T, float> offsets = new Dictionary<T, float>();
        LayoutSubtree(root, getChildren, offsets);

        // absolute places, from the root down
        List<T> nodes = new List<T>();
        List<float> places = new List<float>();
        List<int> depths = new List<int>();
        Stack<T> stack = new Stack<T>();
        Stack<float> placeStack = new Stack<float>();
        Stack<int> depthStack = new Stack<int>();
        stack.Push(root);
        placeStack.Push(0f);
        depthStack.Push(0);

        float minPlace = 0f;
        while (stack.Count > 0)
        {
            T node = stack.Pop();
            float place = placeStack.Pop();
            int depth = depthStack.Pop();

            nodes.Add(node);
            places.Add(place);
            depths.Add(depth);
            minPlace = Math.Min(minPlace, place);

            IList<T> children = getChildren(node);
            if (children == null)
            {
                continue;
            }

            foreach (T child in children)
            {
                stack.Push(child);
                placeStack.Push(place + offsets[child]);
                depthStack.Push(depth + 1);
            }
        }

        for (int i = 0; i < nodes.Count; i++)
        {
            setPosition(nodes[i], places[i] - minPlace, depths[i]);
        }
    }

    /// <summary>
    /// Places the children of node relative to it (stored in offsets) and returns the subtree's contour:
    /// for each level below node (0 = node itself), the leftmost and rightmost place relative to node.
    /// </summary>
    private static void LayoutSubtree<T>(T node, Func<T, IList<T>> getChildren, Dictionary<T, float> offsets, List<float> contourLeft, List<float> contourRight) where T : class
    {
        contourLeft.Add(0f);
        contourRight.Add(0f);

        IList<T> children = getChildren(node);
        if (children == null || children.Count == 0)
        {
            return;
        }

        // contour of the children placed so far; level 0 is the children's level
        List<float> placedLeft = new List<float>();
        List<float> placedRight = new List<float>();
        float[] childPlaces = new float[children.Count];

        for (int i = 0; i < children.Count; i++)
        {
            List<float> childLeft = new List<float>();
            List<float> childRight = new List<float>();
            LayoutSubtree(children[i], getChildren, offsets, childLeft, childRight);

            float place = 0f;
            if (i > 0)
            {
                // push the subtree right until none of its levels overlaps the subtrees on its left
                place = float.MinValue;
                int sharedLevels = Math.Min(placedRight.Count, childLeft.Count);
                for (int level = 0; level < sharedLevels; level++)
                {
                    place = Math.Max(place, placedRight[level] + NodeSpacing - childLeft[level]);
                }
            }
            childPlaces[i] = place;

            for (int level = 0; level < childLeft.Count; level++)
            {
                float left = childLeft[level] + place;
                float right = childRight[level] + place;
                if (level < placedLeft.Count)
                {
                    placedLeft[level] = Math.Min(placedLeft[level], left);
                    placedRight[level] = Math.Max(placedRight[level], right);
                }
                else
                {
                    placedLeft.Add(left);
                    placedRight.Add(right);
                }
            }
        }

        // center the parent over its first and last child
        float center = (childPlaces[0] + childPlaces[children.Count - 1]) * 0.5f;
        for (int i = 0; i < children.Count; i++)
        {
            offsets[children[i]] = childPlaces[i] - center;
        }

        for (int level = 0; level < placedLeft.Count; level++)
        {
            contourLeft.Add(placedLeft[level] - center);
            contourRight.Add(placedRight[level] - center);
        }
    }

    private static void LayoutSubtree<T>(T root, Func<T, IList<T>> getChildren, Dictionary<T, float> offsets) where T : class
    {
        LayoutSubtree(root, getChildren, offsets, new List<float>(), new List<float>());
    }
}
