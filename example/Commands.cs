// The typed commands of the host example (one a line): show, click, type, toggle, select, slide,
// key, dpi, hover, drag, wait <ms>, quit. An object is named by its name or the end of its path.
using System;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace VRWARE.Cloud.Example
{
    /// <summary>
    /// Static command runner for a scripted session: Run takes one typed line, acts on the live UI
    /// through Find and PointerInput, and tells the caller how long to pause before the next line.
    /// </summary>
    public static class Commands
    {
        // Runs one command; returns how long to wait before the next one (ms).
        public static int Run(string line)
        {
            // The split count of 3 keeps everything after the second word in one piece, so "type
            // SearchInput hello world" gives rest "hello world" with its inner space.
            var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            // A blank or whitespace-only line does nothing and asks for no pause.
            if (parts.Length == 0) return 0;
            // arg stays null when only the verb is given, and Find turns that into an
            // ArgumentException that the catch below prints.
            string arg = parts.Length > 1 ? parts[1] : null, rest = parts.Length > 2 ? parts[2] : "";
            // Every failure ends here as a printed message and a zero wait, so one bad line never
            // stops the run. Failures include a missing component (GetComponent returning null), a
            // bad number or an unknown key name.
            try
            {
                switch (parts[0])
                {
                    case "show": Show(); break;
                    case "click": PointerInput.Click(Find(arg)); break;
                    case "type": Find(arg).GetComponent<TMP_InputField>().text = rest; break;
                    case "toggle":
                        var toggle = Find(arg).GetComponent<Toggle>();
                        // With no state word, the toggle is clicked through the pointer path like
                        // a user would. "on" sets isOn true, and any other word sets it false.
                        if (rest == "") PointerInput.Click(toggle.gameObject); else toggle.isOn = rest == "on";
                        break;
                    case "select":
                        var dropdown = Find(arg).GetComponent<TMP_Dropdown>();
                        // A number picks the option by index. Otherwise the option whose text
                        // matches exactly is chosen, and FindIndex gives -1 when none does.
                        dropdown.value = int.TryParse(rest, out var index) ? index : dropdown.options.FindIndex(o => o.text == rest);
                        break;
                    // Invariant culture, so "0.5" parses the same whatever the machine's locale.
                    case "slide": Find(arg).GetComponent<Slider>().value = float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture); break;
                    // Key names are matched without case, so "key f5" presses Key.F5.
                    case "key": Keyboard.Press((Key)Enum.Parse(typeof(Key), arg, true)); break;
                    case "dpi": Screen.dpi = float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture); break;   // as a move to another monitor
                    case "hover": PointerInput.Hover(Find(arg), Delta(rest)); break;
                    case "drag": PointerInput.Drag(Find(arg), Delta(rest)); break;
                    // The only command with a non-zero wait. "wait 500" returns 500, and a
                    // non-number is caught and returns 0.
                    case "wait": return int.Parse(arg);
                    case "quit": Application.Quit(); break;
                    default: Console.WriteLine($"unknown command: {parts[0]}"); break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{parts[0]}: {ex.Message}");
            }
            return 0;
        }

        // "dx [dy]" in pixels
        private static Vector2 Delta(string text)
        {
            // "12 -4" gives (12, -4), "12" gives (12, 0), and an empty string gives (0, 0).
            var d = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new Vector2(d.Length > 0 ? d[0] : 0, d.Length > 1 ? d[1] : 0);
        }

        /// <summary>
        /// Recurses to the root, so a title under Canvas/AppView prints as "Canvas/AppView/Title".
        /// </summary>
        private static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        /// <summary>
        /// FindObjectsOfTypeAll also returns inactive objects, so only those active in the
        /// hierarchy are kept.
        /// </summary>
        private static GameObject[] ActiveObjects() =>
            Resources.FindObjectsOfTypeAll<GameObject>().Where(go => go.activeInHierarchy).ToArray();

        private static GameObject Find(string name)
        {
            if (name == null) throw new ArgumentException("no object named");
            // name#n picks the n-th of several objects with the same name (pooled list items)
            int hash = name.LastIndexOf('#'), nth = 1;
            // A '#' at index 0 is not taken as a suffix. When the part after '#' is not a number,
            // TryParse leaves nth at 0, so it is reset to 1 and the name is kept whole.
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out nth)) name = name.Substring(0, hash); else nth = 1;
            // An exact name match wins. Only when none exists is the name tried as a path ending.
            var named = ActiveObjects().Where(go => go.name == name).ToArray();
            // The leading "/" makes the match fall on whole path segments: "List/Item" matches
            // "Canvas/List/Item" but not "Canvas/MyList/Item".
            if (named.Length == 0) named = ActiveObjects().Where(go => ("/" + PathOf(go.transform)).EndsWith("/" + name)).ToArray();
            return named.Length >= nth ? named[nth - 1] : throw new ArgumentException($"no active object '{name}'");
        }

        private static bool Clickable(GameObject go)
        {
            // An object counts as clickable only if it has a click handler or EventTrigger, is
            // interactable when it is a Selectable, and can be reached by the pointer.
            if (!go.GetComponents<Component>().Any(c => c is IPointerClickHandler || c is EventTrigger)) return false;
            var selectable = go.GetComponent<Selectable>();
            if (selectable != null && !selectable.IsInteractable()) return false;
            return PointerInput.CanReach(go);
        }

        /// <summary>
        /// Alpha is dropped, so only the RGB channels are printed.
        /// </summary>
        private static string Hex(Color32 c) => $"#{c.r:X2}{c.g:X2}{c.b:X2}";

        // Prints the active objects with their texts, values, scale, palette colours and rotation, and whether they can be clicked.
        private static void Show()
        {
            var output = new StringBuilder();
            foreach (var go in ActiveObjects())
            {
                var line = new StringBuilder();
                var text = go.GetComponent<TMP_Text>();
                // Newlines are escaped so each object's report stays on one output line.
                if (text != null && !string.IsNullOrEmpty(text.text)) line.Append($" \"{text.text.Replace("\n", "\\n")}\"");
                var toggle = go.GetComponent<Toggle>();
                if (toggle != null) line.Append(toggle.isOn ? " [on]" : " [off]");
                var slider = go.GetComponent<Slider>();
                if (slider != null) line.Append($" [slider {slider.value:0.##}]");
                var input = go.GetComponent<TMP_InputField>();
                if (input != null) line.Append($" [input \"{input.text}\"]");
                var dropdown = go.GetComponent<TMP_Dropdown>();
                if (dropdown != null) line.Append($" [select {dropdown.value}: {string.Join(", ", dropdown.options.Select(o => o.text))}]");
                var canvas = go.GetComponent<Canvas>();
                if (canvas != null) line.Append($" [scale {canvas.scaleFactor:0.###}]");
                if (go.GetComponents<Component>().Any(c => c.GetType().Namespace?.Contains("uPalette") == true))   // a palette component sets its colour
                    line.Append(text != null ? $" [underlay {Hex(text.fontSharedMaterial.GetColor("_UnderlayColor"))}]" : $" [colour {Hex(go.GetComponent<Graphic>().color)}]");
                var e = go.transform.localEulerAngles;
                // Euler angles come back in 0..360, so values above 180 are shifted down: 350
                // prints as -10.
                var angles = new[] { e.x, e.y, e.z }.Select(a => Math.Round(a > 180 ? a - 360 : a, 1)).ToArray();
                if (angles.Any(a => a != 0)) line.Append($" [rotation {string.Join(" ", angles)}]");
                if (Clickable(go)) line.Append(" [click]");
                // Objects with nothing to report are left out, and only their paths would have
                // been printed.
                if (line.Length > 0) output.AppendLine(PathOf(go.transform) + line);
            }
            Console.Write(output.Length > 0 ? output.ToString() : "(nothing to show)\n");
        }
    }
}
