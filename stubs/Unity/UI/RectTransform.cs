// Stand-in for UnityEngine.RectTransform and Screen: rects and positions from anchors, size and pivot as Unity lays them out.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }

        Vector2 piv = new Vector2(0.5f, 0.5f), size = new Vector2(100f, 100f), aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get => piv; set => Relayout(() => piv = value); }
        public Vector2 sizeDelta { get => size; set => Relayout(() => size = value); }

        Rect ParentRect => parentTr is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
        // Where anchoredPosition (0,0) puts the pivot, in the parent's local space.
        Vector2 AnchorRef { get { var pr = ParentRect; return pr.min + Vector2.Scale(pr.size, aMin + Vector2.Scale(aMax - aMin, piv)); } }
        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorRef;
            set { var p = AnchorRef + value; localPosition = new Vector3(p.x, p.y, localPosition.z); }
        }
        public Rect rect
        {
            get
            {
                var s = size + Vector2.Scale(ParentRect.size, aMax - aMin);
                return new Rect(-Vector2.Scale(s, piv), s);
            }
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            Relayout(() => { aMin[axis] = aMax[axis] = end ? 1f : 0f; this.size[axis] = size; });
            var p = anchoredPosition;
            p[axis] = end ? -inset - size * (1f - piv[axis]) : inset + size * piv[axis];
            anchoredPosition = p;
        }

        // Like Unity, a change of anchors, size or pivot keeps the anchoredPosition of this rect and of the rects inside it.
        void Relayout(Action change)
        {
            var kept = new List<(RectTransform rt, Vector2 pos)>();
            Collect(this, kept);
            change();
            foreach (var (rt, pos) in kept) rt.anchoredPosition = pos;
        }
        static void Collect(RectTransform rt, List<(RectTransform, Vector2)> kept)
        {
            kept.Add((rt, rt.anchoredPosition));
            foreach (var c in rt.children) if (c is RectTransform r) Collect(r, kept);
        }

        internal override void CopyLocal(Transform other)
        {
            base.CopyLocal(other);
            if (other is RectTransform r) { piv = r.piv; size = r.size; aMin = r.aMin; aMax = r.aMax; }
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here, with a fixed default size. Unity's Screen.width and height are read-only
        /// and report the real window size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}
