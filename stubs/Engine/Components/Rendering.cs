// Stand-in for the Unity engine: renderers, Material (a property table), Mesh (real arrays), MeshFilter, Texture2D (real
// pixels), Sprite, Font, ParticleSystem and StaticBatchingUtility. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<string, object> m_props = new Dictionary<string, object>();
        internal Renderer m_owner;  // the renderer whose own instance this is

        internal Material() { }
        public Material(Material source)
        {
            name = source.name;
            m_props = new Dictionary<string, object>(source.Props);
        }

        Dictionary<string, object> Props => m_props ??= new Dictionary<string, object>();

        // No shader is known, so a material has exactly the properties that were given a value.
        public bool HasProperty(string name) => Props.ContainsKey(name);

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        // An unset colour reads as white (a neutral tint); an unset float as 0.
        public Color GetColor(string name) => Props.TryGetValue(name, out object v) && v is Color c ? c : Color.white;
        public void SetColor(string name, Color value) => Props[name] = value;
        public float GetFloat(string name) => Props.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetFloat(string name, float value) => Props[name] = value;
        public Vector4 GetVector(string name) => Props.TryGetValue(name, out object v) && v is Vector4 x ? x : Vector4.zero;
        public void SetVector(string name, Vector4 value) => Props[name] = value;
        public Texture GetTexture(string name) => Props.TryGetValue(name, out object v) ? v as Texture : null;
        public void SetTexture(string name, Texture value) => Props[name] = value;
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] int m_SortingOrder;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value ?? "Default"; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        public Material sharedMaterial
        {
            get => m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials == null || m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => m_Materials == null ? new Material[0] : (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // As in Unity, reading material gives this renderer its own copies of its materials (made once; a renderer
        // copied by Instantiate makes its own again). Without any material a blank one is made.
        public Material material
        {
            get
            {
                if (m_Materials == null || m_Materials.Length == 0) m_Materials = new Material[] { new Material { name = "Default-Material", m_owner = this } };
                for (int i = 0; i < m_Materials.Length; i++)
                    if (m_Materials[i] != null && m_Materials[i].m_owner != this)
                        m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)", m_owner = this };
                return m_Materials[0];
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
    }

    public class TrailRenderer : Renderer
    {
        // There are no trail points to remove.
        public void Clear() { }
    }

    public class ParticleSystem : Component
    {
        [SerializeField] Color m_StartColor = Color.white;
        [NonSerialized] bool m_playing;

        public Color startColor { get => m_StartColor; set => m_StartColor = value; }
        public bool isPlaying => m_playing;
        public void Play() => m_playing = true;
        public void Stop() => m_playing = false;
    }

    public sealed class Mesh : Object
    {
        [SerializeField] Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] int[] m_Triangles = new int[0];
        [SerializeField] Vector2[] m_UV = new Vector2[0];
        [SerializeField] Vector3[] m_Normals = new Vector3[0];
        internal MeshFilter m_owner;  // the filter whose own instance this is

        public Mesh() { }
        internal Mesh(Mesh source)
        {
            name = source.name;
            m_Vertices = source.vertices; m_Triangles = source.triangles; m_UV = source.uv; m_Normals = source.normals;
        }

        // As in Unity, the arrays are copied in and out.
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public int[] triangles { get => (int[])m_Triangles.Clone(); set => m_Triangles = value == null ? new int[0] : (int[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }

        // Each vertex normal is the normalized sum of the (area-weighted) normals of the triangles using it.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

        // As in Unity, reading mesh gives this filter its own copy of the shared mesh (made once); a mesh assigned
        // through mesh becomes the filter's own.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) m_Mesh = new Mesh { m_owner = this };
                else if (m_Mesh.m_owner != this) m_Mesh = new Mesh(m_Mesh) { name = m_Mesh.name + " Instance", m_owner = this };
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                if (value != null) value.m_owner = this;
            }
        }
    }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width => 0;
        public virtual int height => 0;
    }

    public class Texture2D : Texture
    {
        readonly int m_width, m_height;
        Color[] m_pixels;

        // A blank placeholder (art loaded from Resources) is 1x1.
        internal Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            m_width = width;
            m_height = height;
            this.format = format;
            m_pixels = new Color[width * height];
        }

        public override int width => m_width;
        public override int height => m_height;
        public TextureFormat format { get; }

        // Coordinates outside the texture are clamped to its edge.
        public Color GetPixel(int x, int y) => m_pixels.Length == 0 ? Color.clear : m_pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_width && y < m_height) m_pixels[y * m_width + x] = color;
        }
        public Color[] GetPixels() => (Color[])m_pixels.Clone();
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < m_pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_pixels, m_pixels.Length);
        }
        // Nothing is uploaded to a GPU.
        public void Apply() { }

        int Index(int x, int y) => Mathf.Clamp(y, 0, m_height - 1) * m_width + Mathf.Clamp(x, 0, m_width - 1);
    }

    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Vector4 m_Border;

        internal Sprite() { }

        // A blank sprite covers a blank texture of its own.
        public Texture2D texture => m_Texture ??= new Texture2D { name = name };
        public Rect textureRect => new Rect(0, 0, texture.width, texture.height);
        // Left, bottom, right, top border sizes in pixels.
        public Vector4 border => m_Border;
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public static class StaticBatchingUtility
    {
        // Nothing is drawn, so there is nothing to batch.
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }
}
