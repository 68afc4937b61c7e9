// Stand-in for the engine's physics (UnityEngine): colliders, layers and ray casts against mesh colliders' triangles.
using System.Collections.Generic;

namespace UnityEngine
{
    public class PhysicMaterial : Object { }

    public class Collider : Component { }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        public PhysicMaterial sharedMaterial;
        void Awake()
        {
            var f = GetComponent<MeshFilter>();
            if (sharedMesh == null && f != null) sharedMesh = f.sharedMesh;
        }
    }

    public struct LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> { ["Default"] = 0 };
        static int next = 8; // user layers start at 8
        public static int NameToLayer(string layerName)
        {
            if (!layers.TryGetValue(layerName, out int l)) layers[layerName] = l = next++;
            return l;
        }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) m |= 1 << NameToLayer(n);
            return m;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            var d = direction.normalized;
            float best = maxDistance;
            bool found = false;
            // Only MeshColliders are cast against, each by its triangles even when convex, and
            // back faces hit too, while Unity by default misses back faces of mesh colliders.
            foreach (var c in Object.FindObjectsOfType<MeshCollider>())
            {
                if (c.sharedMesh == null || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var tr = c.transform;
                var w = new Vector3[c.sharedMesh.verts.Length];
                for (int i = 0; i < w.Length; i++) w[i] = tr.TransformPoint(c.sharedMesh.verts[i]);
                foreach (var tris in c.sharedMesh.subs)
                    for (int i = 0; i + 2 < tris.Length; i += 3)
                    {
                        // Möller–Trumbore, both faces
                        Vector3 a = w[tris[i]], e1 = w[tris[i + 1]] - a, e2 = w[tris[i + 2]] - a;
                        var p = Vector3.Cross(d, e2);
                        float det = Vector3.Dot(e1, p);
                        if (Mathf.Abs(det) < 1e-9f) continue;
                        var s = origin - a;
                        float u = Vector3.Dot(s, p) / det;
                        if (u < 0f || u > 1f) continue;
                        var q = Vector3.Cross(s, e1);
                        float v = Vector3.Dot(d, q) / det, t = Vector3.Dot(e2, q) / det;
                        if (v < 0f || u + v > 1f || t < 0f || t > best) continue;
                        best = t; found = true;
                        hitInfo = new RaycastHit { point = origin + d * t };
                    }
            }
            return found;
        }

        // The stand-in casts only the sphere's centre ray.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
            => Raycast(origin, direction, out hitInfo, maxDistance, layerMask);
    }
}
