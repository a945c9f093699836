// Stand-in only (not Unity API): the screen as text for the host. One line per visible UI object that shows
// something: "<path>: <what it shows>". The path runs from the scene root (the root canvas) with "/" between names;
// among siblings (or root objects) sharing a name, "[i]" gives the index among those same-named ones, so that
// UIScreen.Find(path) resolves it back (the host's click/type/choose commands use it).
// Visible: active, under enabled Canvases, not under CanvasGroups whose alpha multiplies to 0; a disabled Graphic
// shows nothing. What is shown:
//   button "label"            (label: the first text inside the button; omitted when there is none)
//   toggle "label" on|off
//   input "text" [focused]
//   dropdown "chosen" of [a|b|c] [open]
//   slider <value> (<min>..<max>)
//   text "..."                (Text or TextMeshPro, rich text tags removed; texts used as labels or inside inputs
//                              and dropdowns are not repeated)
//   image <sprite name>       (images without a sprite are skipped) / rawimage <texture name>
// Controls that cannot be used (inactive, disabled, not interactable, or a CanvasGroup above not interactable) are
// marked "[disabled]"; the selected object is marked "[selected]".
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    public static class UIScreen
    {
        private static readonly Regex s_IndexedSegment = new Regex(@"^(.*)\[(\d+)\]$");

        // Every active root object holding a Canvas, in scene order.
        public static List<string> Describe()
        {
            List<string> lines = new List<string>();
            foreach (GameObject root in Engine.RootObjects())
            {
                if (root == null || !root.activeSelf || root.GetComponent<Canvas>() == null) continue;
                lines.AddRange(Describe(root));
            }
            return lines;
        }

        // The visible UI objects of root's tree (root included).
        public static List<string> Describe(GameObject root)
        {
            List<string> lines = new List<string>();
            if (root == null || !root.activeInHierarchy) return lines;

            // State given by the objects above root.
            float alpha = 1f;
            List<Transform> chain = new List<Transform>();
            for (Transform t = root.transform.parent; t != null; t = t.parent) chain.Add(t);
            for (int i = chain.Count - 1; i >= 0; i--)
            {
                Canvas c = chain[i].GetComponent<Canvas>();
                if (c != null && !c.enabled) return lines;
                alpha = AlphaAfterGroups(chain[i].gameObject, alpha);
            }

            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            Walk(root.transform, PathOf(root), alpha, new HashSet<Graphic>(), selected, lines);
            return lines;
        }

        private static float AlphaAfterGroups(GameObject go, float alpha)
        {
            foreach (CanvasGroup group in go.GetComponents<CanvasGroup>())
            {
                if (!group.enabled) continue;
                alpha = group.ignoreParentGroups ? group.alpha : alpha * group.alpha;
            }
            return alpha;
        }

        private static void Walk(Transform t, string path, float alpha, HashSet<Graphic> consumed, GameObject selected, List<string> lines)
        {
            GameObject go = t.gameObject;
            if (!go.activeSelf) return;
            Canvas canvas = go.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled) return;
            alpha = AlphaAfterGroups(go, alpha);
            if (alpha <= 0f) return;

            List<string> parts = new List<string>();
            foreach (Selectable s in go.GetComponents<Selectable>())
            {
                string part = DescribeSelectable(s, consumed);
                if (part == null) continue;
                if (!s.IsActive() || !s.IsInteractable()) part += " [disabled]";
                parts.Add(part);
            }
            foreach (Graphic g in go.GetComponents<Graphic>())
            {
                if (!g.enabled || consumed.Contains(g)) continue;
                string part = DescribeGraphic(g);
                if (part != null) parts.Add(part);
            }
            if (parts.Count > 0)
            {
                string line = path + ": " + string.Join("; ", parts);
                if (selected != null && selected == go) line += " [selected]";
                lines.Add(line);
            }

            Dictionary<string, int> nameCounts = NameCounts(t);
            Dictionary<string, int> seen = new Dictionary<string, int>();
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                string name = child.name ?? string.Empty;
                int index;
                seen.TryGetValue(name, out index);
                seen[name] = index + 1;
                Walk(child, path + "/" + Segment(name, index, nameCounts[name]), alpha, consumed, selected, lines);
            }
        }

        private static string DescribeSelectable(Selectable s, HashSet<Graphic> consumed)
        {
            Button button = s as Button;
            if (button != null) return "button" + Label(TakeLabel(s, consumed));
            Toggle toggle = s as Toggle;
            if (toggle != null) return "toggle" + Label(TakeLabel(s, consumed)) + (toggle.isOn ? " on" : " off");
            InputField input = s as InputField;
            if (input != null)
            {
                ConsumeTexts(s, consumed);
                return "input " + Quote(input.text) + (input.isFocused ? " [focused]" : string.Empty);
            }
            Dropdown dropdown = s as Dropdown;
            if (dropdown != null)
            {
                ConsumeTexts(s, consumed);
                List<string> names = new List<string>();
                foreach (Dropdown.OptionData option in dropdown.options) names.Add(option != null ? option.text ?? string.Empty : string.Empty);
                string chosen = dropdown.value >= 0 && dropdown.value < names.Count ? names[dropdown.value] : string.Empty;
                return "dropdown " + Quote(chosen) + " of [" + string.Join("|", names) + "]" + (dropdown.isShown ? " [open]" : string.Empty);
            }
            Slider slider = s as Slider;
            if (slider != null)
            {
                return "slider " + Number(slider.value) + " (" + Number(slider.minValue) + ".." + Number(slider.maxValue) + ")";
            }
            return null;
        }

        private static string DescribeGraphic(Graphic g)
        {
            Text text = g as Text;
            if (text != null) return string.IsNullOrEmpty(text.text) ? null : "text " + Quote(StripTags(text.text));
            TMP_Text tmp = g as TMP_Text;
            if (tmp != null) return string.IsNullOrEmpty(tmp.shownText) ? null : "text " + Quote(tmp.shownText);
            Image image = g as Image;
            if (image != null) return image.sprite == null ? null : "image " + image.sprite.name;
            RawImage raw = g as RawImage;
            if (raw != null) return raw.texture == null ? null : "rawimage " + raw.texture.name;
            return null;
        }

        // The first visible text inside a control (itself included), which is then not listed again.
        private static string TakeLabel(Selectable s, HashSet<Graphic> consumed)
        {
            foreach (Graphic g in s.GetComponentsInChildren<Graphic>(false))
            {
                if (!g.enabled || consumed.Contains(g)) continue;
                string shown = null;
                Text text = g as Text;
                if (text != null) shown = StripTags(text.text);
                TMP_Text tmp = g as TMP_Text;
                if (tmp != null) shown = tmp.shownText;
                if (string.IsNullOrEmpty(shown)) continue;
                consumed.Add(g);
                return shown;
            }
            return string.Empty;
        }

        private static void ConsumeTexts(Selectable s, HashSet<Graphic> consumed)
        {
            foreach (Graphic g in s.GetComponentsInChildren<Graphic>(true))
            {
                if (g is Text || g is TMP_Text) consumed.Add(g);
            }
        }

        // A control's label, quoted after a space; nothing when it has none.
        private static string Label(string label)
        {
            return string.IsNullOrEmpty(label) ? string.Empty : " " + Quote(label);
        }

        private static string StripTags(string text)
        {
            return Regex.Replace(text ?? string.Empty, "<[^>]*>", string.Empty);
        }

        private static string Quote(string text)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in text ?? string.Empty)
            {
                if (c == '\n') sb.Append("\\n");
                else if (c == '\r') continue;
                else if (c == '"') sb.Append("\\\"");
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }

        private static string Number(float value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        // ---- paths ----

        private static Dictionary<string, int> NameCounts(Transform parent)
        {
            Dictionary<string, int> counts = new Dictionary<string, int>();
            for (int i = 0; i < parent.childCount; i++)
            {
                string name = parent.GetChild(i).name ?? string.Empty;
                int n;
                counts.TryGetValue(name, out n);
                counts[name] = n + 1;
            }
            return counts;
        }

        private static string Segment(string name, int indexAmongSameNamed, int sameNamedCount)
        {
            return sameNamedCount > 1 ? name + "[" + indexAmongSameNamed + "]" : name;
        }

        private static List<GameObject> Siblings(Transform t)
        {
            List<GameObject> result = new List<GameObject>();
            if (t.parent != null)
            {
                for (int i = 0; i < t.parent.childCount; i++) result.Add(t.parent.GetChild(i).gameObject);
            }
            else
            {
                foreach (GameObject root in Engine.RootObjects())
                {
                    if (root != null) result.Add(root);
                }
            }
            return result;
        }

        // The path of an object as Describe prints it.
        public static string PathOf(GameObject go)
        {
            if (go == null) return null;
            List<string> segments = new List<string>();
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                string name = t.name ?? string.Empty;
                int index = 0, count = 0;
                foreach (GameObject sibling in Siblings(t))
                {
                    if ((sibling.name ?? string.Empty) != name) continue;
                    if (sibling == t.gameObject) index = count;
                    count++;
                }
                segments.Add(Segment(name, index, count));
            }
            segments.Reverse();
            return string.Join("/", segments);
        }

        // The object at a path printed by Describe (or a plain path of names), or null.
        public static GameObject Find(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string[] segments = path.Split('/');
            List<GameObject> candidates = new List<GameObject>();
            foreach (GameObject root in Engine.RootObjects())
            {
                if (root != null) candidates.Add(root);
            }
            GameObject current = null;
            foreach (string segment in segments)
            {
                current = Match(candidates, segment);
                if (current == null) return null;
                candidates.Clear();
                Transform t = current.transform;
                for (int i = 0; i < t.childCount; i++) candidates.Add(t.GetChild(i).gameObject);
            }
            return current;
        }

        private static GameObject Match(List<GameObject> candidates, string segment)
        {
            Match m = s_IndexedSegment.Match(segment);
            if (m.Success)
            {
                string name = m.Groups[1].Value;
                int wanted = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                int index = 0;
                foreach (GameObject c in candidates)
                {
                    if ((c.name ?? string.Empty) != name) continue;
                    if (index == wanted) return c;
                    index++;
                }
            }
            foreach (GameObject c in candidates)
            {
                if ((c.name ?? string.Empty) == segment) return c;
            }
            return null;
        }
    }
}
