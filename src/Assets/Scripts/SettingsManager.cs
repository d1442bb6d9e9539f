/*
 * Every Get and Set rereads the whole file through Load, and Set writes every pair back, so each
 * call costs a full read. Colors are stored as four space-separated invariant-culture floats; all
 * other values go through Convert with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

// Player settings (float, int and Color), kept across runs in one plain "key=value" file.
public static class SettingsManager
{
    static string FilePath => Path.Combine(Application.persistentDataPath, "settings.txt");

    public static T Get<T>(string key, T defaultValue = default)
    {
        if (!Load().TryGetValue(key, out var text))
        {
            return defaultValue;
        }
        try
        {
            if (typeof(T) == typeof(Color))
            {
                // For example, "0.5 0.2 1 1" gives Color(0.5, 0.2, 1, 1). Fewer than four parts
                // throws IndexOutOfRangeException, which is caught and returns the default.
                var c = text.Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return (T)(object)new Color(c[0], c[1], c[2], c[3]);
            }
            // Only the three caught exception types fall back to the default; any other exception,
            // such as InvalidCastException, propagates to the caller.
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
        {
            return defaultValue;
        }
    }

    public static void Set<T>(string key, T value)
    {
        var settings = Load();
        settings[key] = value is Color c
            ? string.Join(" ", new[] { c.r, c.g, c.b, c.a }.Select(f => f.ToString(CultureInfo.InvariantCulture)))
            : Convert.ToString(value, CultureInfo.InvariantCulture);
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllLines(FilePath, settings.Select(p => p.Key + "=" + p.Value));
    }

    static Dictionary<string, string> Load()
    {
        var settings = new Dictionary<string, string>();
        if (File.Exists(FilePath))
        {
            foreach (var line in File.ReadAllLines(FilePath))
            {
                int eq = line.IndexOf('=');
                // The key ends at the first '=', so values may contain '='. Lines with no '=' or a
                // leading '=' are skipped, and a later duplicate key overwrites an earlier one.
                if (eq > 0) settings[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
        }
        return settings;
    }
}
