/*
 * Draws an axis-aligned box as gizmo lines for scene visualization.
 */
using UnityEngine;

public class DebugHelpers
{
    /// <summary>
    /// Sorts the corners so aa holds the minimums and bb the maximums. It then draws density
    /// diagonals per axis that sweep across the box. At density 1 the divisor is clamped to 1, so
    /// only the main diagonal is drawn.
    /// </summary>
    public static void GizmoDrawSquare(Vector3 a, Vector3 b, int density, Color c)
    {
        var aa = new Vector3(
            Mathf.Min(a.x, b.x),
            Mathf.Min(a.y, b.y),
            Mathf.Min(a.z, b.z));
        var bb = new Vector3(
            Mathf.Max(a.x, b.x),
            Mathf.Max(a.y, b.y),
            Mathf.Max(a.z, b.z));

        Gizmos.color = c;

        for (int i = 0; i < density; i++)
        {
            var offset = new Vector3((bb - aa).x, 0, 0) * i / Mathf.Max(1, density - 1);
            Gizmos.DrawLine(aa + offset, bb - offset);

            offset = new Vector3(0, 0, (bb - aa).z) * i / Mathf.Max(1, density - 1);
            Gizmos.DrawLine(aa + offset, bb - offset);

            offset = new Vector3(0, (bb - aa).y, 0) * i / Mathf.Max(1, density - 1);
            Gizmos.DrawLine(aa + offset, bb - offset);
        }
        // Above density 4, the two box edges along each non-flat axis are added, one from each
        // corner.
        if (aa.x != bb.x && density > 4)
        {
            Gizmos.DrawLine(aa, new Vector3(bb.x, aa.y, aa.z));
            Gizmos.DrawLine(bb, new Vector3(aa.x, bb.y, bb.z));
        }
        if (aa.y != bb.y && density > 4)
        {
            Gizmos.DrawLine(aa, new Vector3(aa.x, bb.y, aa.z));
            Gizmos.DrawLine(bb, new Vector3(bb.x, aa.y, bb.z));
        }
        if (aa.z != bb.z && density > 4)
        {
            Gizmos.DrawLine(aa, new Vector3(aa.x, aa.y, bb.z));
            Gizmos.DrawLine(bb, new Vector3(bb.x, bb.y, aa.z));
        }
    }
}
