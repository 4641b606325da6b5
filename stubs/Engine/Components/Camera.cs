// Stand-in for the Unity engine: Camera. Renders nothing; the screen/world mapping is the plain pinhole (or orthographic)
// projection of the camera's transform onto Screen's size, looking down its local +Z.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        // The first enabled camera tagged MainCamera.
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        // Normalized viewport rect on the screen.
        public Rect rect { get => m_Rect; set => m_Rect = value; }
        public int pixelWidth => Mathf.RoundToInt(m_Rect.width * Screen.width);
        public int pixelHeight => Mathf.RoundToInt(m_Rect.height * Screen.height);
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        // Half extents of the view at distance z in front of the camera.
        Vector2 HalfExtents(float z)
        {
            float h = m_Orthographic ? m_OrthographicSize : z * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtents(local.z);
            float nx = half.x == 0 ? 0 : local.x / half.x, ny = half.y == 0 ? 0 : local.y / half.y;
            return new Vector3(m_Rect.x * Screen.width + (nx + 1f) * 0.5f * pixelWidth,
                               m_Rect.y * Screen.height + (ny + 1f) * 0.5f * pixelHeight, local.z);
        }

        // z of the screen point is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float nx = pixelWidth == 0 ? 0 : (position.x - m_Rect.x * Screen.width) / pixelWidth * 2f - 1f;
            float ny = pixelHeight == 0 ? 0 : (position.y - m_Rect.y * Screen.height) / pixelHeight * 2f - 1f;
            Vector2 half = HalfExtents(position.z);
            return transform.position + transform.rotation * new Vector3(nx * half.x, ny * half.y, position.z);
        }

        // The ray starts on the near plane.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            Vector3 direction = m_Orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
            return new Ray(origin, direction);
        }

        public Ray ViewportPointToRay(Vector3 position) =>
            ScreenPointToRay(new Vector3(m_Rect.x * Screen.width + position.x * pixelWidth, m_Rect.y * Screen.height + position.y * pixelHeight, position.z));
    }
}
