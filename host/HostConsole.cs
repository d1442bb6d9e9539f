// host/'s command language: the player's keyboard and mouse as typed commands, and `show` to read an object's state.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Steamworks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;

public class HostConsole
{
    /// <summary>
    /// Destination for every line this console prints: the unknown-command and bad-arguments
    /// messages from Execute and the object dumps from Show.
    /// </summary>
    readonly TextWriter output;
    public HostConsole(TextWriter output) { this.output = output; }

    /// <summary>
    /// Parses with the invariant culture, so "0.5" reads the same on any machine locale; text that
    /// is not a number throws FormatException, which Execute catches and reports as bad arguments.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // Runs one command line; false ends the run.
    public bool Execute(string line)
    {
        // Extra spaces are dropped, so "  tap   Jump " gives the words "tap" and "Jump".
        var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines whose first word starts with "#" do nothing and return true, so
        // the run goes on.
        if (parts.Length == 0 || parts[0].StartsWith("#")) return true;
        // Everything after the command word, rejoined with single spaces: "click Start Game 2"
        // gives arg "Start Game 2". Names with spaces reach Click and Show this way.
        string arg = parts.Length > 1 ? string.Join(" ", parts.Skip(1)) : "";
        try
        {
            // A missing argument makes parts[1] or parts[2] throw IndexOutOfRangeException, which
            // the catch below turns into a "bad arguments" line.
            switch (parts[0])
            {
                case "press": InputSystem.actions.FindAction(parts[1]).Press(); break;
                case "release": InputSystem.actions.FindAction(parts[1]).Release(); break;
                // The action is held down for one frame and up for the next, so code reading it
                // sees a press and then a release.
                case "tap":
                    InputSystem.actions.FindAction(parts[1]).Press();
                    Engine.RunFrame();
                    InputSystem.actions.FindAction(parts[1]).Release();
                    Engine.RunFrame();
                    break;
                case "value":
                    var action = InputSystem.actions.FindAction(parts[1]);
                    // Four or more words set a Vector2 from the third and fourth words; otherwise
                    // the third word is set as a single float.
                    if (parts.Length > 3) action.SetValue(new Vector2(F(parts[2]), F(parts[3])));
                    else action.SetValue(F(parts[2]));
                    break;
                case "pointer": Mouse.current.MoveTo(new Vector2(F(parts[1]), F(parts[2]))); break;
                case "click":
                    // With at least three words and a last word that parses as an int, that word
                    // is the index and the rest is the name. "click Start Game 2" clicks "Start
                    // Game" with nth 2, and "click Slot 3" clicks "Slot" with nth 3. A name whose
                    // last word is a number can therefore only be clicked with an explicit index
                    // after it.
                    if (parts.Length > 2 && int.TryParse(parts[^1], out int nth)) Click(arg[..arg.LastIndexOf(' ')], nth);
                    else Click(arg);
                    break;
                // The optional third word is an index and defaults to 0. A non-numeric index
                // throws FormatException and is reported as bad arguments.
                case "type": GUI.Type(parts[1], parts.Length > 2 ? int.Parse(parts[2]) : 0); break;
                case "slide": GUI.Slide(F(parts[1]), parts.Length > 2 ? int.Parse(parts[2]) : 0); break;
                case "steam-friend": SteamFriends.AddFriend(parts[1], 480, parts[2]); break;
                case "steam-join": Callback<GameRichPresenceJoinRequested_t>.Raise(new GameRichPresenceJoinRequested_t { m_rgchConnect = parts[1] }); break;
                // With no count, one frame runs.
                case "frames": Engine.RunFrames(parts.Length > 1 ? int.Parse(parts[1]) : 1); break;
                case "show": Show(arg); break;
                // Returns at once, before the quit-request check below.
                case "quit": return false;
                default: output.WriteLine("unknown command: " + parts[0]); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
        {
            output.WriteLine("bad arguments: " + line);
        }
        // After each handled command, including an unknown one, the run ends only if the
        // application has asked to quit.
        return !Application.quitRequested;
    }

    // Points at the named on-screen button and taps Select; the nth IMGUI button of a label is clicked in the next OnGUI pass.
    public static void Click(string name, int nth = 0)
    {
        // The first RectTransform whose GameObject name matches exactly. Only active objects are
        // searched, because the inactive-objects flag that Show passes is not given here.
        var rt = UnityEngine.Object.FindObjectsByType<RectTransform>(FindObjectsSortMode.None).FirstOrDefault(r => r.name == name);
        // With no uGUI element of that name, the click goes to the IMGUI side, and one frame runs
        // so the next OnGUI pass can act on it.
        if (rt == null)
        {
            GUI.Click(name, nth);
            Engine.RunFrame();
            return;
        }
        // World-space size of the rect: its local rect size scaled by the accumulated scale.
        var size = Vector2.Scale(rt.rect.size, rt.lossyScale);
        // The position is the pivot point, so the pointer is moved by size × (0.5 − pivot) to
        // reach the centre. With pivot (0,0) and a size of (160,60), the pointer lands 80 right
        // and 30 up from the position.
        Mouse.current.MoveTo((Vector2)rt.position + Vector2.Scale(size, new Vector2(0.5f, 0.5f) - rt.pivot));
        // A press frame and then a release frame, the same sequence the tap command uses.
        InputSystem.actions.FindAction("Select").Press();
        Engine.RunFrame();
        InputSystem.actions.FindAction("Select").Release();
        Engine.RunFrame();
    }

    /// <summary>
    /// Prints one object by name: its active state, position and rotation, then each component with
    /// selected values and fields.
    /// </summary>
    void Show(string name)
    {
        // "GUI" is a reserved name that lists GUI.shown instead of looking for an object.
        if (name == "GUI") { output.WriteLine("GUI: " + string.Join(" ", GUI.shown)); return; }
        // Inactive objects are included here, unlike in Click, so hidden menus and canvases can
        // still be inspected.
        var go = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
        if (go == null) { output.WriteLine("no object named " + name); return; }
        output.WriteLine($"{go.name}: active={go.activeInHierarchy} position={go.transform.position} rotation={go.transform.eulerAngles}");
        foreach (var c in go.GetComponents<Component>())
        {
            // A plain Transform is skipped because position and rotation are already printed, but
            // a RectTransform is kept so its rect can be shown.
            if (c is Transform && !(c is RectTransform)) continue;
            output.WriteLine("  " + c.GetType().Name + (c is Behaviour b && !b.enabled ? " (disabled)" : ""));
            if (c is TMPro.TMP_Text text) output.WriteLine("    text = " + Format(text.text));
            if (c is AudioSource audio) output.WriteLine("    isPlaying = " + audio.isPlaying);
            if (c is RectTransform rt) output.WriteLine($"    rect = {rt.rect}");
            // Private fields are read as well. A field whose value's type name starts with
            // "SyncVar" is printed through its Value property, whether public or not. Any other
            // field is printed only if it is public and not a delegate.
            foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var v = f.GetValue(c);
                var valueProp = v?.GetType().GetProperty("Value");
                if (v != null && v.GetType().Name.StartsWith("SyncVar")) output.WriteLine($"    {f.Name} = {Format(valueProp.GetValue(v))}");
                else if (f.IsPublic && !typeof(Delegate).IsAssignableFrom(f.FieldType)) output.WriteLine($"    {f.Name} = {Format(v)}");
            }
        }
    }

    /// <summary>
    /// Renders a value as one short line. The depth argument bounds nesting: at depth 2 and deeper,
    /// collections show only their count and other objects use Convert.ToString.
    /// </summary>
    static string Format(object v, int depth = 0)
    {
        // A destroyed Unity object compares equal to null, so it prints as "null" rather than by
        // name.
        if (v == null || v is UnityEngine.Object o && o == null) return "null";
        // Strings are handled before the IEnumerable case, so they print quoted and are not listed
        // as characters.
        if (v is string s) return "\"" + s + "\"";
        if (v is UnityEngine.Object uo) return uo.name;
        if (v is IEnumerable items)
        {
            var all = items.Cast<object>().ToList();
            // At most 12 elements are shown. A list of 20 at depth 0 prints the first 12 and then
            // ", ... 20 in all"; at depth 2 or more it prints "[20]".
            return depth > 1 ? $"[{all.Count}]" : "[" + string.Join(", ", all.Take(12).Select(x => Format(x, depth + 1))) + (all.Count > 12 ? $", ... {all.Count} in all" : "") + "]";
        }
        var type = v.GetType();
        // Primitives, enums, types with their own ToString, and anything at depth above 1 use
        // ToString under the invariant culture. Other types are expanded to their public instance
        // fields, with each field formatted one level deeper.
        if (type.IsPrimitive || type.IsEnum || type.GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object) || depth > 1)
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        return "{" + string.Join(", ", type.GetFields(BindingFlags.Instance | BindingFlags.Public).Select(f => f.Name + "=" + Format(f.GetValue(v), depth + 1))) + "}";
    }
}
