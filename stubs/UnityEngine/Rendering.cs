// Stand-in for the engine's rendering types (UnityEngine): textures, materials, meshes, mesh filter/renderer, camera, render settings.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { }
    /// <summary>
    /// The width and height are ignored in this stub, while Unity's constructor creates a texture
    /// of that size.
    /// </summary>
    public class Texture2D : Texture { public Texture2D(int width, int height) { } }
    public class Sprite : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>(), offsets = new Dictionary<string, Vector2>();
        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            textures = new Dictionary<string, Texture>(source.textures);
            colors = new Dictionary<string, Color>(source.colors);
            scales = new Dictionary<string, Vector2>(source.scales);
            offsets = new Dictionary<string, Vector2>(source.offsets);
        }
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var v) ? v : null;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var v) ? v : name == "_Color" ? Color.white : default;
        public void SetTextureScale(string name, Vector2 value) => scales[name] = value;
        public Vector2 GetTextureScale(string name) => scales.TryGetValue(name, out var v) ? v : new Vector2(1f, 1f);
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
    }

    public class Mesh : Object
    {
        internal Vector3[] verts = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        internal List<int[]> subs = new List<int[]> { new int[0] };
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
        public int subMeshCount
        {
            get => subs.Count;
            set { while (subs.Count < value) subs.Add(new int[0]); subs.RemoveRange(value, subs.Count - value); }
        }
        public void SetTriangles(int[] triangles, int submesh) => subs[submesh] = (int[])triangles.Clone();
        public int[] GetTriangles(int submesh) => (int[])subs[submesh].Clone();
        internal Mesh Copy() => new Mesh { name = name + " Instance", verts = verts, uvs = uvs, subs = subs.ToList() };
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        bool owned; // the filter's own instance (engine: `mesh` copies a shared mesh on first read)
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; owned = false; } }
        public Mesh mesh
        {
            get { if (!owned) { m_Mesh = m_Mesh != null ? m_Mesh.Copy() : new Mesh(); owned = true; } return m_Mesh; }
            set { m_Mesh = value; owned = true; }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials;
        Material own; // the renderer's own copy; clones do not inherit it
        public Material sharedMaterial
        {
            get => m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials == null || m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials?.Clone() ?? new Material[0]; set => m_Materials = (Material[])value.Clone(); }
        public Material material
        {
            // The copy keeps the source material's name unchanged here, while Unity names a
            // renderer's instanced material with an added " (Instance)".
            get { var s = sharedMaterial; if (own == null || s != own) sharedMaterial = own = new Material(s); return own; }
            set => sharedMaterial = value;
        }
    }
    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float farClipPlane = 1000f;
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        /// <summary>
        /// Divides by the whole screen and ignores the camera's viewport rect, which Unity's
        /// conversion takes into account, so the two agree only for a camera that covers the full
        /// screen.
        /// </summary>
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
    }

    public static class RenderSettings
    {
        public static Material skybox;
        public static Color fogColor;
        public static float fogStartDistance, fogEndDistance;
        static RenderSettings() => ResetState();
        internal static void ResetState()
        {
            skybox = null; fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogStartDistance = 0f; fogEndDistance = 300f;
        }
    }
}
