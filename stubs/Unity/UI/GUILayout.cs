// Stand-in for Unity's IMGUI (GUI, GUILayout, GUIContent, GUILayoutOption): draws nothing; what the last OnGUI pass showed can be read back, and the host or a test can click its buttons, type into its text fields and move its sliders.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class GUIContent
    {
        public string text, tooltip;
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
    }

    public sealed class GUILayoutOption { internal GUILayoutOption() { } }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static readonly List<string> drawing = new List<string>();
        static readonly Dictionary<string, int> buttonsDrawn = new Dictionary<string, int>();
        static readonly List<(string label, int nth)> clicks = new List<(string, int)>();
        static readonly List<(string text, int nth)> typed = new List<(string, int)>();
        static readonly List<(float value, int nth)> slid = new List<(float, int)>();
        static int fieldsDrawn, slidersDrawn;

        static GUI()
        {
            Engine.onEndOfFrame += EndFrame;
            Engine.onReset += () => { drawing.Clear(); buttonsDrawn.Clear(); clicks.Clear(); typed.Clear(); slid.Clear(); fieldsDrawn = slidersDrawn = 0; shown = new string[0]; };
        }
        static void EndFrame()
        {
            shown = drawing.ToArray();
            drawing.Clear(); buttonsDrawn.Clear(); fieldsDrawn = slidersDrawn = 0;
        }

        // Stand-in only: what the last frame's OnGUI pass drew, in order: a label as its text, a button as "[text]",
        // a text field as "{text}", a slider as "<value>", a window as "# title".
        public static IReadOnlyList<string> shown { get; private set; } = new string[0];
        // Stand-in only: the next pass that draws its nth (from 0) button with this label gets true from that button, once.
        public static void Click(string label, int nth = 0) => clicks.Add((label, nth));
        // Stand-in only: the next pass that draws an nth (from 0) text field gets this text back from that field, once.
        public static void Type(string text, int nth = 0) => typed.Add((text, nth));
        // Stand-in only: the next pass that draws an nth (from 0) slider gets this value back from that slider, once.
        public static void Slide(float value, int nth = 0) => slid.Add((value, nth));

        internal static void Draw(string text) => drawing.Add(text);
        internal static bool DoButton(string text)
        {
            drawing.Add("[" + text + "]");
            buttonsDrawn.TryGetValue(text, out int n);
            buttonsDrawn[text] = n + 1;
            int i = clicks.FindIndex(c => c.label == text && c.nth == n);
            if (i < 0) return false;
            clicks.RemoveAt(i);
            return true;
        }
        internal static string DoTextField(string text)
        {
            text = Given(typed, fieldsDrawn++, text);
            drawing.Add("{" + text + "}");
            return text;
        }
        internal static float DoSlider(float value)
        {
            value = Given(slid, slidersDrawn++, value);
            drawing.Add("<" + value + ">");
            return value;
        }
        static T Given<T>(List<(T value, int nth)> given, int n, T value)
        {
            int i = given.FindIndex(g => g.nth == n);
            if (i >= 0) { value = given[i].value; given.RemoveAt(i); }
            return value;
        }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            drawing.Add("# " + text);
            func(id);
            return clientRect;
        }
        public static void DragWindow() { }
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Draw(text);
        public static void Label(GUIContent content, params GUILayoutOption[] options) => GUI.Draw(content.text);
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.DoButton(text);
        public static string TextField(string text, params GUILayoutOption[] options) => GUI.DoTextField(text);
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => GUI.DoSlider(value);
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(string style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(string style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
    }
}
