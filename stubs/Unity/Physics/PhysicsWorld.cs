// Stand-in for Unity's physics step: Rigidbody integration, then OnTriggerEnter/Stay/Exit and OnCollisionEnter each fixed step (layer collision matrix honoured, dynamic bodies stopped at static solids); Collision and ContactPoint.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    /// <summary>
    /// Unity's Collision also carries gameObject, rigidbody, relativeVelocity, impulse and
    /// GetContact; this stub fills only the collider and a single contact point.
    /// </summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public int contactCount => contacts.Length;
    }

    internal static class PhysicsWorld
    {
        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static Dictionary<(int, int), (Collider a, Collider b)> triggerPairs = new Dictionary<(int, int), (Collider, Collider)>();
        static Dictionary<(int, int), (Collider a, Collider b)> contactPairs = new Dictionary<(int, int), (Collider, Collider)>();

        static PhysicsWorld()
        {
            Engine.onFixedStep += Step;
            Engine.onReset += () => { triggerPairs.Clear(); contactPairs.Clear(); Physics.gravity = new Vector3(0f, -9.81f, 0f); Array.Clear(Physics.ignoredLayers); Prune(); };
        }
        internal static void Add(Collider c) => colliders.Add(c);
        internal static void Add(Rigidbody rb) => bodies.Add(rb);
        internal static List<Collider> Colliders() => colliders;
        static void Prune() { colliders.RemoveAll(c => c.destroyed); bodies.RemoveAll(b => b.destroyed); }

        sealed class Entry
        {
            public Collider c; public Shape s; public Bounds b; public Component body; public bool dynamic;
        }

        static void Step()
        {
            Prune();
            foreach (var rb in bodies.ToArray())
                if (rb.Live) rb.Step(Time.fixedDeltaTime);

            var live = new List<Entry>();
            foreach (var c in colliders)
                if (c.Query(out var s))
                {
                    var rb = c.attachedRigidbody;
                    Component body = rb != null ? rb : c as CharacterController ?? c.GetComponentInParent<CharacterController>();
                    live.Add(new Entry { c = c, s = s, b = c.box, body = body, dynamic = rb != null && !rb.isKinematic });
                }
            var triggers = new Dictionary<(int, int), (Collider, Collider)>();
            var contacts = new Dictionary<(int, int), (Collider, Collider)>();
            live.Sort((p, q) => p.b.min.x.CompareTo(q.b.min.x)); // sweep along x
            for (int i = 0; i < live.Count; i++)
            {
                var x = live[i];
                float maxX = x.b.max.x;
                for (int j = i + 1; j < live.Count && live[j].b.min.x <= maxX; j++)
                {
                    var y = live[j];
                    if ((x.body == null && y.body == null) || (object)x.body == y.body) continue;
                    bool trigger = x.c.isTrigger || y.c.isTrigger;
                    if (!trigger && !x.dynamic && !y.dynamic) continue;
                    if (Physics.GetIgnoreLayerCollision(x.c.gameObject.layer, y.c.gameObject.layer)) continue;
                    if (!x.b.Intersects(y.b) || !Shape.Overlap(x.s, y.s)) continue;
                    (trigger ? triggers : contacts)[Key(x.c, y.c)] = (x.c, y.c);
                }
            }

            var oldTriggers = triggerPairs; triggerPairs = triggers;
            var oldContacts = contactPairs; contactPairs = contacts;
            foreach (var p in triggers)
            {
                string msg = oldTriggers.ContainsKey(p.Key) ? "OnTriggerStay" : "OnTriggerEnter";
                Both(p.Value.Item1, p.Value.Item2, msg, o => o);
            }
            foreach (var p in oldTriggers)
                if (!triggers.ContainsKey(p.Key) && p.Value.a.Live && p.Value.b.Live) Both(p.Value.a, p.Value.b, "OnTriggerExit", o => o);
            foreach (var p in contacts)
            {
                var (a, b) = p.Value;
                // Only OnCollisionEnter is sent; Unity also sends OnCollisionStay and
                // OnCollisionExit.
                if (!oldContacts.ContainsKey(p.Key)) Both(a, b, "OnCollisionEnter", o => MakeCollision(o, o == b ? a : b));
                // Stop returns early when the other collider has a rigidbody. As a result, two
                // dynamic bodies get the message but neither is pushed apart, and there is no
                // bounce or friction, unlike Unity's solver.
                Stop(a, b); Stop(b, a);
            }
        }

        // The only response: a dynamic body touching a static solid loses its velocity into the surface, and this step's motion into it.
        static void Stop(Collider self, Collider other)
        {
            var rb = self.attachedRigidbody;
            if (rb == null || rb.isKinematic || other.attachedRigidbody != null || other is CharacterController) return;
            var n = MakeCollision(other, self).contacts[0].normal;
            float vn = Vector3.Dot(rb.linearVelocity, n);
            if (vn >= 0f) return;
            rb.linearVelocity -= n * vn;
            rb.transform.position -= n * (vn * Time.fixedDeltaTime);
        }

        static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        // Sends the message to the scripts on each collider's object and its rigidbody's object, disabled ones too (as Unity does).
        static void Both(Collider a, Collider b, string message, Func<Collider, object> argAbout)
        {
            Send(a, message, argAbout(b));
            Send(b, message, argAbout(a));
        }
        static void Send(Collider c, string message, object arg)
        {
            if (!c.Live) return;
            var rb = c.attachedRigidbody;
            var targets = rb != null && rb.gameObject != c.gameObject ? new[] { c.gameObject, rb.gameObject } : new[] { c.gameObject };
            foreach (var go in targets)
                foreach (var mb in go.GetComponents<MonoBehaviour>())
                    if (!mb.destroyed) Engine.Send(mb, message, arg);
        }

        static Collision MakeCollision(Collider other, Collider self)
        {
            self.TryShape(out var s); other.TryShape(out var o);
            var p = o.Closest(s.Center);
            var q = s.Closest(p);
            var point = (p + q) * 0.5f;
            return new Collision { collider = other, contacts = new[] { new ContactPoint { point = point, normal = (s.Center - point).normalized } } };
        }
    }
}
