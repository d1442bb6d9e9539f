// Stand-in for UnityEngine.Rigidbody: integrates gravity and velocity each fixed step (the physics step stops it at static solids).
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        [SerializeField] float m_AngularDamping = 0.05f;
        [SerializeField] bool m_UseGravity = true;
        [SerializeField] bool m_IsKinematic;
        [SerializeField] RigidbodyConstraints m_Constraints;
        Vector3 velocity;
        Quaternion? pendingRotation;

        public Rigidbody() => PhysicsWorld.Add(this);

        /// <summary>
        /// This value is stored only. With no angular velocity, the step never reads it, so unlike
        /// in Unity it changes nothing; the rotation freeze flags likewise have no effect.
        /// </summary>
        public float angularDamping { get => m_AngularDamping; set => m_AngularDamping = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public RigidbodyConstraints constraints { get => m_Constraints; set => m_Constraints = value; }
        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;
        public Vector3 linearVelocity { get => velocity; set => velocity = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MoveRotation(Quaternion rot) => pendingRotation = rot;

        internal bool Live => !destroyed && go != null && go.activeInHierarchy && go.IsLive;

        internal void Step(float dt)
        {
            if (pendingRotation.HasValue) { transform.rotation = pendingRotation.Value; pendingRotation = null; }
            if (m_IsKinematic) return;
            var v = velocity;
            // No mass or linear damping is applied here, unlike Unity's linearDamping.
            if (m_UseGravity) v += Physics.gravity * dt;
            for (int i = 0; i < 3; i++)
                if (((int)m_Constraints & (2 << i)) != 0) v[i] = 0f;
            velocity = v;
            transform.position += v * dt;
        }
    }
}
