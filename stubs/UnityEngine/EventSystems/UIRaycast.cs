// Stand-in for Unity's GraphicRaycaster (no component needed): hits the active raycast-target Graphics under the
// enabled screen space canvases whose rect contains the screen point, front-most first. Every screen space canvas
// is taken as an overlay canvas (world units are pixels); world space canvases are not hit by screen points.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    internal static class UIRaycast
    {
        private struct Hit
        {
            public GameObject gameObject;
            public int sortingOrder;
            public int canvasIndex;
            public int depth;
        }

        // Root canvases that take screen points, in the order they were found.
        internal static List<Canvas> ScreenCanvases()
        {
            List<Canvas> result = new List<Canvas>();
            foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>())
            {
                if (!canvas.isRootCanvas || !canvas.isActiveAndEnabled) continue;
                if (canvas.renderMode == RenderMode.WorldSpace) continue;
                result.Add(canvas);
            }
            return result;
        }

        internal static void RaycastAll(Vector2 screenPosition, List<RaycastResult> results)
        {
            results.Clear();
            List<Hit> hits = new List<Hit>();
            List<Canvas> canvases = ScreenCanvases();
            for (int i = 0; i < canvases.Count; i++)
            {
                Canvas canvas = canvases[i];
                canvas.DriveRootRect();
                int depth = 0;
                Walk(canvas.transform, screenPosition, canvas.sortingOrder, i, false, ref depth, hits, true);
            }

            // Higher sorting order in front; among equal orders the later canvas; within a canvas the later drawn graphic.
            hits.Sort((a, b) =>
            {
                if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
                if (a.canvasIndex != b.canvasIndex) return b.canvasIndex.CompareTo(a.canvasIndex);
                return b.depth.CompareTo(a.depth);
            });
            foreach (Hit hit in hits)
            {
                RaycastResult r = new RaycastResult();
                r.gameObject = hit.gameObject;
                r.depth = hit.depth;
                r.sortingOrder = hit.sortingOrder;
                results.Add(r);
            }
        }

        // Depth-first in drawing order: a parent draws before its children, children in sibling order.
        private static void Walk(Transform t, Vector2 screenPosition, int sortingOrder, int canvasIndex, bool blocked, ref int depth, List<Hit> hits, bool isRoot)
        {
            GameObject go = t.gameObject;
            if (!go.activeSelf) return;
            if (!isRoot)
            {
                Canvas nested = go.GetComponent<Canvas>();
                if (nested != null && !nested.enabled) return;
            }
            blocked = BlockedAfterGroups(go, blocked);

            foreach (Graphic graphic in go.GetComponents<Graphic>())
            {
                depth++;
                if (blocked || !graphic.enabled || !graphic.raycastTarget) continue;
                RectTransform rt = graphic.rectTransform;
                if (rt == null) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(rt, screenPosition, null)) continue;
                Hit hit = new Hit();
                hit.gameObject = go;
                hit.sortingOrder = sortingOrder;
                hit.canvasIndex = canvasIndex;
                hit.depth = depth;
                hits.Add(hit);
            }

            for (int i = 0; i < t.childCount; i++)
            {
                Walk(t.GetChild(i), screenPosition, sortingOrder, canvasIndex, blocked, ref depth, hits, false);
            }
        }

        // The enabled CanvasGroups of an object: one that ignores parent groups restarts the state.
        internal static bool BlockedAfterGroups(GameObject go, bool blocked)
        {
            foreach (CanvasGroup group in go.GetComponents<CanvasGroup>())
            {
                if (!group.enabled) continue;
                if (group.ignoreParentGroups) blocked = !group.blocksRaycasts;
                else blocked = blocked || !group.blocksRaycasts;
            }
            return blocked;
        }

        // Whether raycasts can reach this object at all: active, under an enabled root canvas (and no disabled nested
        // canvas), not under a CanvasGroup that blocks raycasts.
        internal static bool CanReceivePointer(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            List<Transform> chain = new List<Transform>();
            for (Transform t = go.transform; t != null; t = t.parent) chain.Add(t);
            bool underCanvas = false;
            bool blocked = false;
            for (int i = chain.Count - 1; i >= 0; i--)
            {
                Canvas canvas = chain[i].GetComponent<Canvas>();
                if (canvas != null)
                {
                    if (!canvas.enabled) return false;
                    underCanvas = true;
                }
                blocked = BlockedAfterGroups(chain[i].gameObject, blocked);
            }
            return underCanvas && !blocked;
        }
    }
}
