/*
 * Mirrors log messages to an on-screen TextMeshPro panel as well as the Unity console. The static
 * Log, LogWarning and LogError methods forward to Debug and then to the most recently enabled
 * instance, which keeps the newest 20 entries. Update rebuilds the text every frame and shows the
 * text and background only within 60 seconds of the last message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.GUILayout;

public class HUDLog : MonoBehaviour
{
    private static HUDLog instance;

    public TMP_Text text;
    public RawImage bg;

    List<(LogType type, DateTime time, string message)> messages = new ();
    /// <summary>
    /// Starts far in the past so that the panel stays hidden until the first message arrives.
    /// </summary>
    float lastLog = -1000f;

    private void OnEnable()
    {
        instance = this;
    }
    private void OnDisable()
    {
        messages.Clear();
    }

    private void Update()
    {
        bool show = Time.time - lastLog < 60;
        text.enabled = show;
        bg.enabled = show;
        if (show)
        {
            text.text = "";
            foreach (var (type, time, message) in messages)
            {
                // Uses 12-hour clock hours and four fractional-second digits.
                text.text += $"[{type}][{time:hh:mm:ss.ffff}]: {message}\n";
            }
        }
    }

    public void Add(object msg, LogType type)
    {
        lastLog = Time.time;
        instance.messages.Add((type, DateTime.Now, GetString(msg)));
        // Drops the oldest entries first, keeping at most 20.
        while (messages.Count > 20)
        {
            messages.RemoveAt(0);
        }
    }

    public static void Log(object msg)
    {
        Debug.Log(msg);
        // With no enabled instance, only the console receives the message.
        instance?.Add(msg, LogType.Log);
    }
    public static void LogWarning(object msg)
    {
        Debug.LogWarning(msg);
        instance?.Add(msg, LogType.Warning);
    }
    public static void LogError(object msg)
    {
        Debug.LogError(msg);
        instance?.Add(msg, LogType.Error);
    }

    private static string GetString(object message)
    {
        if (message == null) {
            return "Null";
        }

        if (message is IFormattable formattable) {
            // Invariant culture makes 1.5f show as "1.5" whatever the system locale is.
            return formattable.ToString(null, CultureInfo.InvariantCulture);
        }

        return message.ToString();
    }
}
