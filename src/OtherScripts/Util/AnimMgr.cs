/*
 * Splits a normalized time t into consecutive frame windows that the caller declares on every
 * tick. The caller calls FrameBegin with t and the total length, then calls IsInFrame once per
 * window in a fixed order with that window's duration. The first pass only records the durations
 * and start offsets. Later passes report whether each window is active, its progress subT, and
 * start and end events. The started and ended flags persist across ticks so that each event fires
 * once, and they are reset when time moves backwards.
 */
using System;
using System.Collections.Generic;
using FishNet;
using UnityEngine;
using static UnityEngine.GUILayout;

public class AnimMgr
{
    // Resultant values
    public int frames = 0; // total frame length of all animations
    public float t = 0; // [0,1]
    public float subT = 0; // [0,1] window of t for this window
    /// <summary>
    /// t scaled to frames: maxFrames 60 and t 0.5 give 30.
    /// </summary>
    public float simFrameF = 0;

    public void FrameBegin(float t, int maxFrames)
    {
        this.t = t;
        frames = 0;
        subT = 0;
        fCount = 0;
        simFrameF = maxFrames * t;
        // Picks the last window whose start is at or below simFrameF: starts [0,10,25] with
        // simFrameF 12 give frame 1.
        if (frameStarts.Count > 0)
        {
            initializing = false;
            lastFrame = frame;
            frame = 0;
            for (int i = 0; i < frameStarts.Count; i++)
            {
                if (frameStarts[i] > simFrameF)
                    break;
                frame = i;
            }
        }
        else
        {
            // No windows have been recorded yet, so this pass only records them.
            initializing = true;
        }
        if (debugLog)
        {
            // Prints the log collected during the previous tick before starting a new one.
            Debug.Log(dbgLogStr);
            dbgLogStr = $"frame={frame} lastFrame={lastFrame} simFrameF={simFrameF} t={t}\n";
        }

        // Time moved backwards, for example on a loop, so all flags are cleared and the events can
        // fire again.
        if (frame < lastFrame)
        {
            for (int i = 0; i < frameStarted.Count; i++)
            {
                frameStarted[i] = false;
                frameEnded[i] = false;
            }
        }
    }

    // State
    public List<bool> frameStarted = new();
    public List<bool> frameEnded = new();
    public List<int> frameDurations = new();
    public List<int> frameStarts = new();

    /// <summary>
    /// Position of the next IsInFrame call within this tick; FrameBegin resets it.
    /// </summary>
    public int fCount = 0;
    public bool debugLog = false;

    int lastFrame = 0;
    int frame = 0;
    string dbgLogStr;
    bool initializing;

    public bool IsInFrame(int dur) => IsInFrame(dur, out _, out _);
    public bool IsInFrame(int dur, out bool start) => IsInFrame(dur, out start, out _);
    public bool IsInFrame(int dur, out bool start, out bool end)
    {
        start = false;
        end = false;
        frames += dur;
        // Recorded only the first time this call position is seen, so a later change to dur does
        // not update the stored duration or start. The start is the sum of the earlier durations:
        // durations 10 and 15 put the third window at 25.
        if (frameStarted.Count <= fCount)
        {
            // start with open frame if previously unset - indicating previous frame time configuration
            frameStarted.Add(false);
            frameEnded.Add(false);
            frameDurations.Add(dur);
            int newStart = 0;
            for (int i = 0; i < fCount; i++)
            {
                newStart += frameDurations[i];
            }
            frameStarts.Add(newStart);
        }

        if (initializing)
        {
            return false;
        }

        int rsn = 0;
        subT = 0;
        bool inFrame = fCount == frame;
        if (inFrame)
        {
            // Progress within the active window: start 10, duration 15 and simFrameF 16 give 0.4.
            subT = Mathf.Clamp01((simFrameF - frameStarts[fCount]) / frameDurations[fCount]);
        }
        // Windows jumped over since the last tick are reported once with subT 1, so their end
        // event still fires.
        if (fCount < frame && !frameEnded[fCount])
        {
            inFrame = true;
            subT = 1;
            rsn = 1;
        }
        // After a wrap-around, windows from the old position to the end that never ended are
        // finished with subT 1.
        if (frame < lastFrame && fCount >= lastFrame && !frameEnded[fCount])
        {
            inFrame = true;
            subT = 1;
            rsn = 2;
        }

        if (inFrame)
        {
            if (!frameStarted[fCount])
            {
                frameStarted[fCount] = true;
                start = true;
            }
            // Exact equality works because subT is either clamped to 1 or set to 1 directly.
            if (subT == 1 && !frameEnded[fCount])
            {
                frameEnded[fCount] = true;
                end = true;
            }
        }

        if (debugLog)
        {
            dbgLogStr += $"fCount={fCount} inFrame={inFrame} rsn={rsn} start={start} end={end} subT={subT} \n";
        }
        fCount++;

        return inFrame;
    }
}
