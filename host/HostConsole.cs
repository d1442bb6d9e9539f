// host/'s command language: the player's keyboard and mouse as typed commands, and `show` to read an object's state.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;

public class HostConsole
{
    readonly TextWriter output;
    public HostConsole(TextWriter output) { this.output = output; }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // Runs one command line; false ends the run.
    public bool Execute(string line)
    {
        var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts[0].StartsWith("#")) return true;
        string arg = parts.Length > 1 ? string.Join(" ", parts.Skip(1)) : "";
        try
        {
            switch (parts[0])
            {
                case "press": InputSystem.actions.FindAction(parts[1]).Press(); break;
                case "release": InputSystem.actions.FindAction(parts[1]).Release(); break;
                case "tap":
                    InputSystem.actions.FindAction(parts[1]).Press();
                    Engine.RunFrame();
                    InputSystem.actions.FindAction(parts[1]).Release();
                    Engine.RunFrame();
                    break;
                case "value":
                    var action = InputSystem.actions.FindAction(parts[1]);
                    if (parts.Length > 3) action.SetValue(new Vector2(F(parts[2]), F(parts[3])));
                    else action.SetValue(F(parts[2]));
                    break;
                case "pointer": Mouse.current.MoveTo(new Vector2(F(parts[1]), F(parts[2]))); break;
                case "frames": Engine.RunFrames(parts.Length > 1 ? int.Parse(parts[1]) : 1); break;
                case "show": Show(arg); break;
                case "quit": return false;
                default: output.WriteLine("unknown command: " + parts[0]); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
        {
            output.WriteLine("bad arguments: " + line);
        }
        return !Application.quitRequested;
    }

    void Show(string name)
    {
        var go = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
        if (go == null) { output.WriteLine("no object named " + name); return; }
        output.WriteLine($"{go.name}: active={go.activeInHierarchy} position={go.transform.position}");
        foreach (var c in go.GetComponents<Component>())
        {
            if (c is Transform) continue;
            output.WriteLine("  " + c.GetType().Name + (c is Behaviour b && !b.enabled ? " (disabled)" : ""));
            foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var v = f.GetValue(c);
                var valueProp = v?.GetType().GetProperty("Value");
                if (v != null && v.GetType().Name.StartsWith("SyncVar")) output.WriteLine($"    {f.Name} = {Format(valueProp.GetValue(v))}");
                else if (f.IsPublic) output.WriteLine($"    {f.Name} = {Format(v)}");
            }
        }
    }

    static string Format(object v)
    {
        if (v == null || v is UnityEngine.Object o && o == null) return "null";
        if (v is string s) return "\"" + s + "\"";
        if (v is UnityEngine.Object uo) return uo.name;
        if (v is ICollection col) return v.GetType().Name + "[" + col.Count + "]";
        return Convert.ToString(v, CultureInfo.InvariantCulture);
    }
}
