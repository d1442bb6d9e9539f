// Stand-in for UnityEngine.Animator and VFX's VisualEffect: they keep the parameters and the state set on them; the Animator poses its bones back to rest each frame before LateUpdate.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        readonly string state;
        internal AnimatorStateInfo(string state) => this.state = state;
        public bool IsName(string name) => state == name;
    }

    public class Animator : Behaviour
    {
        public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed = 1f;
        public string stateName = "Idle";
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(stateName);
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters[name] = false;
        public void SetFloat(string name, float value) => parameters[name] = value;

        // Unity's animation pass writes the bones after Update, so what scripts did to them last LateUpdate is gone; here the pose is
        // the one they had at the first frame.
        List<(Transform t, Vector3 p, Quaternion r, Vector3 s)> pose;
        void Update()
        {
            if (pose == null)
            {
                pose = new List<(Transform, Vector3, Quaternion, Vector3)>();
                foreach (var t in GetComponentsInChildren<Transform>(true))
                    if (t != transform) pose.Add((t, t.localPosition, t.localRotation, t.localScale));
            }
            foreach (var (t, p, r, s) in pose)
                if (t != null) { t.localPosition = p; t.localRotation = r; t.localScale = s; }
        }
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        public int playCount;
        public void Play() => playCount++;
    }
}
