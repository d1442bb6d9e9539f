using System.Collections.Generic;
using TMPro;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.SceneManagement;
#endif

[ExecuteAlways]
public class AutoApplyPrefabChanges : MonoBehaviour
{
    float? changeDetected;
    Dictionary<string, string> strToLastVal = new();
}
