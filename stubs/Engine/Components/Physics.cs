// Stand-in for the Unity engine: colliders, CharacterJoint, Physics and RaycastHit. There is no physics world:
// casts hit nothing.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] float m_Radius = 0.5f;
        public float radius { get => m_Radius; set => m_Radius = value; }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class CharacterJoint : Component { }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        /// <summary>
        /// Gives the hit collider's transform; Unity gives the transform of the hit collider's
        /// rigidbody when it has one, and the collider's own otherwise.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            return false;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => new RaycastHit[0];
    }
}
