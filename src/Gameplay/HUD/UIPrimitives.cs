/*
 * Three Graphic subclasses build their own meshes in OnPopulateMesh: a circle (ring or filled
 * disc), a thick straight line and a triangular arrow head, all around the RectTransform pivot.
 * Each setter stores its value and calls SetVerticesDirty, so Unity rebuilds the mesh on the next
 * canvas update rather than at once. MeleeAimUI places these pieces and passes the line's
 * endpoints through SetPoints.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI Graphic that draws a circle outline or a filled circle.
/// </summary>
[RequireComponent(typeof(CanvasRenderer))]
public class UICircle : Graphic
{
    [SerializeField] float thickness = 2f;
    [SerializeField] bool filled = false;
    [SerializeField] int segments = 64;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        // Fewer than three segments cannot enclose an area, so the mesh stays empty.
        if (segments < 3)
            return;

        // Only the rect width sets the radius, so a non-square rect still draws a round circle.
        float radius = rectTransform.rect.width * 0.5f;

        if (filled)
        {
            // Center vertex
            vh.AddVert(Vector2.zero, color, Vector2.zero);

            // Outer vertices
            for (int i = 0; i <= segments; i++)
            {
                // The loop runs segments + 1 times so the last rim vertex repeats the first at 2π
                // and closes the fan; 64 segments give the centre plus 65 rim vertices.
                float angle = (i / (float)segments) * Mathf.PI * 2f;
                Vector2 pos = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
                vh.AddVert(pos, color, Vector2.zero);
            }

            // Triangles
            for (int i = 0; i < segments; i++)
            {
                // Fan triangle from the centre (index 0) to rim vertices i+1 and i+2; the last one
                // uses the duplicated closing vertex.
                vh.AddTriangle(0, i + 1, i + 2);
            }
        }
        else
        {
            // Outline circle
            float innerRadius = radius - thickness;

            // Each segment gets four unshared vertices forming a quad between radius and radius
            // minus thickness, so indices advance by four per segment.
            for (int i = 0; i < segments; i++)
            {
                float angle0 = (i / (float)segments) * Mathf.PI * 2f;
                float angle1 = ((i + 1) / (float)segments) * Mathf.PI * 2f;

                Vector2 outer0 = new Vector2(Mathf.Cos(angle0), Mathf.Sin(angle0)) * radius;
                Vector2 outer1 = new Vector2(Mathf.Cos(angle1), Mathf.Sin(angle1)) * radius;
                Vector2 inner0 = new Vector2(Mathf.Cos(angle0), Mathf.Sin(angle0)) * innerRadius;
                Vector2 inner1 = new Vector2(Mathf.Cos(angle1), Mathf.Sin(angle1)) * innerRadius;

                int idx = i * 4;
                vh.AddVert(outer0, color, Vector2.zero);
                vh.AddVert(outer1, color, Vector2.zero);
                vh.AddVert(inner1, color, Vector2.zero);
                vh.AddVert(inner0, color, Vector2.zero);

                vh.AddTriangle(idx, idx + 1, idx + 2);
                vh.AddTriangle(idx, idx + 2, idx + 3);
            }
        }
    }

    public void SetThickness(float newThickness)
    {
        thickness = newThickness;
        SetVerticesDirty();
    }

    public void SetFilled(bool isFilled)
    {
        filled = isFilled;
        SetVerticesDirty();
    }
}

/// <summary>
/// A UI Graphic that draws a line with arbitrary start and end points.
/// </summary>
[RequireComponent(typeof(CanvasRenderer))]
public class UILine : Graphic
{
    [SerializeField] Vector2 start = Vector2.zero;
    [SerializeField] Vector2 end = new Vector2(100, 0);
    [SerializeField] float thickness = 3f;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        // A near-zero length would normalize to a zero direction, so nothing is drawn.
        if ((end - start).sqrMagnitude < 0.001f)
            return;

        Vector2 dir = (end - start).normalized;
        // Half the thickness on each side of the centre line: from (0,0) to (100,0) with thickness
        // 3 the corners are (0,±1.5) and (100,±1.5).
        Vector2 perp = new Vector2(-dir.y, dir.x) * thickness * 0.5f;

        vh.AddVert(start - perp, color, Vector2.zero);
        vh.AddVert(start + perp, color, Vector2.zero);
        vh.AddVert(end + perp, color, Vector2.zero);
        vh.AddVert(end - perp, color, Vector2.zero);

        vh.AddTriangle(0, 1, 2);
        vh.AddTriangle(0, 2, 3);
    }

    public void SetPoints(Vector2 startPos, Vector2 endPos)
    {
        start = startPos;
        end = endPos;
        SetVerticesDirty();
    }

    public void SetThickness(float newThickness)
    {
        thickness = newThickness;
        SetVerticesDirty();
    }
}

/// <summary>
/// A simple triangle arrow head.
/// </summary>
[RequireComponent(typeof(CanvasRenderer))]
public class UIArrowHead : Graphic
{
    [SerializeField] float width = 10f;
    [SerializeField] float height = 15f;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        // The tip points along +x around the origin, so a z rotation of θ degrees aims it at angle
        // θ; the defaults give (7.5,0), (-7.5,5) and (-7.5,-5).
        Vector2 tip = new Vector2(height * 0.5f, 0);
        Vector2 left = new Vector2(-height * 0.5f, width * 0.5f);
        Vector2 right = new Vector2(-height * 0.5f, -width * 0.5f);

        vh.AddVert(tip, color, Vector2.zero);
        vh.AddVert(left, color, Vector2.zero);
        vh.AddVert(right, color, Vector2.zero);

        vh.AddTriangle(0, 1, 2);
    }

    public void SetSize(float newWidth, float newHeight)
    {
        width = newWidth;
        height = newHeight;
        SetVerticesDirty();
    }
}
