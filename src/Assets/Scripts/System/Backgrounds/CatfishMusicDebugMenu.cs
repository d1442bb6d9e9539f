/*
 * A debug panel that, one second after it is enabled, collects every AudioSource under the listed
 * objects and restores each one's volume and spatial blend from SettingsManager. It then draws a
 * play button and sliders for each source, saves any change back under the same keys, and shows
 * the current catfish cycle progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CatfishMusicDebugMenu : CustomDebugSection
{
    public List<GameObject> allAudioObjs = new List<GameObject>();
    private List<AudioSource> allSources = new List<AudioSource>();
    /// <summary>
    /// Holds a (volume key, spatial blend key) pair for each source, kept at the same index as
    /// allSources so that OnSection can save slider changes.
    /// </summary>
    private List<(string,string)> settingsKeys = new();
    
    public override void DebugOnEnable()
    {
        AsyncDebugOnEnable();
    }

    private async void AsyncDebugOnEnable()
    {
        // Collection starts one second after the section is enabled. Until it finishes, OnSection
        // draws no source rows because both lists are empty.
        await Awaitable.WaitForSecondsAsync(1);
        
        var childSources = new List<AudioSource>();
        // Both lists are cleared first, so enabling the section again does not duplicate entries.
        allSources.Clear();
        settingsKeys.Clear();
        
        foreach (var go in allAudioObjs)
        {
            if (go == null) continue;
            childSources.Clear();
            go.GetComponentsInChildren(childSources);
            foreach (var source in childSources)
            {
                allSources.Add(source);
                // Keys are built from the clip name. A source with no clip adds an empty name, so
                // all such sources share the keys debug_catfish__volume and
                // debug_catfish__spatialblend.
                var keys = ("debug_catfish_" + source.clip?.name + "_volume", "debug_catfish_" + source.clip?.name + "_spatialblend");
                settingsKeys.Add(keys);
                // The current value is passed as the default, so a key that was never set leaves
                // the source unchanged.
                source.volume = SettingsManager.Get("debug_catfish_" + source.clip?.name + "_volume", source.volume);
                source.spatialBlend = SettingsManager.Get("debug_catfish_" + source.clip?.name + "_spatialblend", source.spatialBlend);
            }
        }
    }

    public override void OnSection()
    {
        GUILayout.Label($"t={CatfishBehavior.debugT}");
        GUILayout.BeginHorizontal();
        
        // Draws three columns, each row matching an index in allSources: the name, with P marking
        // a playing source; a play button and volume slider; and a spatial blend slider.
        GUILayout.BeginVertical();
        foreach(var src in allSources)
        {
            GUILayout.Label((src.isPlaying?"P ":"  ") + src.clip?.name);
        }
        GUILayout.EndVertical();
        
        GUILayout.BeginVertical();
        for (var i = 0; i < allSources.Count; i++)
        {
            var src = allSources[i];
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("P"))
            {
                src.Play();
            }
            GUILayout.Label("vol:", GUILayout.Width(30));
            var v = GUILayout.HorizontalSlider(src.volume, 0, 1);
            // The setting is written only when the slider value actually changes, not on every GUI
            // pass.
            if (v != src.volume)
            {
                src.volume = v;
                SettingsManager.Set(settingsKeys[i].Item1, src.volume);
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.EndVertical();
        
        GUILayout.BeginVertical();
        for (var i = 0; i < allSources.Count; i++)
        {
            var src = allSources[i];
            GUILayout.BeginHorizontal();

            GUILayout.Label(new GUIContent("sp:", "spatial blend"), GUILayout.Width(30));
            var v = GUILayout.HorizontalSlider(src.spatialBlend, 0, 1);
            if (v != src.spatialBlend)
            {
                src.spatialBlend = v;
                SettingsManager.Set(settingsKeys[i].Item2, src.spatialBlend);
            }

            GUILayout.EndHorizontal();
        }
        GUILayout.EndVertical();

        GUILayout.EndHorizontal();
    }
}
