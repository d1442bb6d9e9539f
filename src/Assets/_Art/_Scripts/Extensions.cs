/*
 * Extension helpers on GameObject, Transform, vectors and colours used across the project. They
 * cover recursive layer assignment, picking or replacing vector components, easing, per-object
 * material cloning and the distance from the mouse to a UI rect. GetClonedChildMaterials works in
 * static scratch lists, so the list it returns is overwritten by its next call.
 */
using System;
using System.Collections.Generic;
using FishNet.Component.Spawning;
using UnityEngine;

public static class Extensions
{
    public static void RecursivelySetNoRadar(this GameObject go)
    {
        // Only objects still on the default layer 0 are moved to layer 7.
        RecursivelySetLayer(go, 7, onlyIfDefault: true);
    }
    public static void RecursivelySetLayer(this GameObject go, int layer, bool onlyIfDefault = false)
    {
        // With onlyIfDefault, an object on another layer also stops the recursion, so its children
        // keep their layers even if they are on 0.
        if (onlyIfDefault && go.layer != 0)
        {
            return;
        }

        go.layer = layer;

        for (int i = 0; i < go.transform.childCount; i++)
        {
            GameObject childObj = go.transform.GetChild(i).gameObject;
            if (childObj == null)
            {
                continue;
            }
            childObj.RecursivelySetLayer(layer, onlyIfDefault);
        }
    }
    /// <summary>
    /// Scratch lists reused by GetClonedChildMaterials to avoid allocating on every call; the
    /// returned list is tmpChildMats itself.
    /// </summary>
    static List<Renderer> tmpChildRenderers = new();
    static List<Material> tmpChildMats = new();
    static List<Material> tmpChildRendererMats = new();

    public static Vector2 XY(this Vector3 vec)
    {
        return new Vector2(vec.x, vec.y);
    }
    public static Vector2 XZ(this Vector3 vec)
    {
        return new Vector2(vec.x, vec.z);
    }
    public static Vector3 WithX(this Vector3 vec, float x)
    {
        return new Vector3(x, vec.y, vec.z);
    }
    public static Vector3 WithY(this Vector3 vec, float y)
    {
        return new Vector3(vec.x, y, vec.z);
    }
    public static Vector3 WithZ(this Vector3 vec, float z)
    {
        return new Vector3(vec.x, vec.y, z);
    }
    public static void WithUX(this Transform t, float x)
    { // Given a target lossyScale position, apply inverse parent scale
        // For example, with a parent lossyScale.x of 2 and a target of 4, localPosition.x becomes
        // 2.
        t.localPosition = WithX(t.localPosition, x / t.parent.lossyScale.x);
    }
    public static void WithUY(this Transform t, float y)
    { // Given a target lossyScale position, apply inverse parent scale
        t.localPosition = WithY(t.localPosition, y / t.parent.lossyScale.y);
    }
    public static void WithUZ(this Transform t, float z)
    { // Given a target lossyScale position, apply inverse parent scale
        t.localPosition = WithZ(t.localPosition, z / t.parent.lossyScale.z);
    }
    public static Vector3 RGB(this Color c)
    {
        return new Vector3(c.r, c.g, c.b);
    }
    public static float Lerp(float a, float b, float t)
    {
        return a + (b - a) * t;
    }

    /// <summary>
    /// Gives each renderer under go its own material instances. Shared materials whose name lacks
    /// "(Clone)" are replaced; Instantiate appends that suffix, so materials already cloned are
    /// kept. The array is written back only when something changed, and every non-null material is
    /// collected into the returned list.
    /// </summary>
    public static List<Material> GetClonedChildMaterials(this GameObject go)
    {
        tmpChildRenderers.Clear();
        tmpChildMats.Clear();
        go.GetComponentsInChildren(tmpChildRenderers);
        foreach (var rend in tmpChildRenderers)
        {
            if (rend == null)
            {
                continue;
            }
            rend.GetSharedMaterials(tmpChildRendererMats);
            bool changed = false;
            for (int i = 0; i < tmpChildRendererMats.Count; i++)
            {
                var mat = tmpChildRendererMats[i];
                if (mat == null)
                {
                    continue;
                }
                if (!mat.name.Contains("(Clone)"))
                {
                    tmpChildRendererMats[i] = mat = UnityEngine.Object.Instantiate(tmpChildRendererMats[i]);
                    changed = true;
                }
                tmpChildMats.Add(mat);
            }
            if (changed)
            {
                rend.SetSharedMaterials(tmpChildRendererMats);
            }
            tmpChildRendererMats.Clear();
        }
        return tmpChildMats;
    }

    public static Color WithA(this Color c, float a)
    {
        return new Color(c.r, c.g, c.b, a);
    }

    public static float EaseInOut(this float x)
    {
        // Quadratic ease in and out: 0.25 gives 2*0.0625 = 0.125, and 0.75 gives 1-(0.5)^2/2 =
        // 0.875.
        return x < 0.5f ? 2f * x * x : 1f - Mathf.Pow(-2f * x + 2f, 2f) / 2f;
    }

    public static float MouseDist(this Transform t)
    {
        // The cast throws InvalidCastException when the transform is not a RectTransform.
        return MouseDist((RectTransform)t);
    }
    /// <summary>
    /// Signed distance from MouseFix.pos to the rect in screen space: the maximum edge difference,
    /// which is negative inside and positive outside. The rect is built from the world position
    /// minus the pivot share of the scaled size. For x 0..100, y 0..50 and the mouse at (120,25):
    /// max(-120,-25,20,-25) = 20.
    /// </summary>
    public static float MouseDist(this RectTransform rt)
    {
        Vector2 pos = MouseFix.pos;
        Vector2 size = Vector2.Scale(rt.rect.size, (Vector2)rt.lossyScale);
        var rect = new Rect(
            (Vector2)rt.position - size * rt.pivot,
            size
        );
        return Mathf.Max(rect.xMin - pos.x, rect.yMin - pos.y, pos.x - rect.xMax, pos.y - rect.yMax);
    }
}
