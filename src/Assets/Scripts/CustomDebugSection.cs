/*
 * Base class for debug panels that are listed in a static registry while enabled. Subclasses
 * override DebugOnEnable and OnSection.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CustomDebugSection : MonoBehaviour
{
    public static List<CustomDebugSection> allSections = new();
    public string sectionName;


    void OnEnable()
    {
        allSections.Add(this);
        DebugOnEnable();
    }

    public virtual void DebugOnEnable(){ }

    void OnDisable()
    {
        allSections.Remove(this);
    }
    public virtual void OnSection()
    {

    }

}
