// Stand-in for Unity's engine: colliders, layers and raycasts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component { }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        // Added through AddComponent: takes the MeshFilter's mesh and joins the scene's colliders.
        internal override void OnAdded()
        {
            sharedMesh = GetComponent<MeshFilter>()?.sharedMesh;
            Physics.colliders.Add(this);
        }

        internal override void MarkDestroyed()
        {
            base.MarkDestroyed();
            Physics.colliders.Remove(this);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public struct LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5,
        };

        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        // A name not yet known takes the next free layer from 8 and keeps it.
        public static int NameToLayer(string layerName)
        {
            // Unity returns -1 for a layer name not defined in the project; here any name gets a
            // layer, so GetMask sets a bit for it where Unity would not.
            if (!layers.TryGetValue(layerName, out int layer))
            {
                layer = 8;
                while (layers.ContainsValue(layer)) layer++;
                layers[layerName] = layer;
            }
            return layer;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) mask |= 1 << NameToLayer(n);
            return mask;
        }
    }

    public static class Physics
    {
        internal static readonly List<MeshCollider> colliders = new List<MeshCollider>();
        const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        // Nearest hit on either face of any triangle of the active MeshColliders in the mask.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            direction.Normalize();
            hitInfo = default;
            float best = maxDistance;
            bool found = false;
            // Only MeshColliders can be hit, since they are the only colliders added to this list.
            foreach (var c in colliders)
            {
                var go = c.gameObject;
                var mesh = c.sharedMesh;
                if (mesh == null || (layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
                var t = go.transform;
                if (!HitsBox(origin, direction, WorldBounds(mesh.bounds, t), best)) continue;

                var world = new Vector3[mesh.verts.Length];
                for (int i = 0; i < world.Length; i++) world[i] = t.TransformPoint(mesh.verts[i]);
                var tris = mesh.tris;
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    // Both windings count here, while Unity's raycasts skip mesh back faces by
                    // default.
                    if (HitTriangle(origin, direction, world[tris[i]], world[tris[i + 1]], world[tris[i + 2]], out float d) && d <= best)
                    {
                        best = d;
                        found = true;
                        hitInfo = new RaycastHit { point = origin + direction * d, distance = d, collider = c };
                    }
                }
            }
            return found;
        }

        static Bounds WorldBounds(Bounds local, Transform t)
        {
            Vector3 min = local.min, max = local.max;
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
            return Bounds.FromPoints(corners, t.TransformPoint);
        }

        static bool HitsBox(Vector3 o, Vector3 d, Bounds b, float maxDistance)
        {
            const float pad = 0.01f;
            Vector3 min = b.min, max = b.max;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            float tmin = 0f, tmax = maxDistance;
            for (int a = 0; a < 3; a++)
            {
                float l = lo[a] - pad, h = hi[a] + pad;
                if (Math.Abs(ds[a]) < 1e-12f)
                {
                    if (os[a] < l || os[a] > h) return false;
                    continue;
                }
                float t1 = (l - os[a]) / ds[a], t2 = (h - os[a]) / ds[a];
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
                if (tmin > tmax) return false;
            }
            return true;
        }

        // Möller–Trumbore in double, with a small tolerance so a ray down a shared edge hits.
        static bool HitTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float distance)
        {
            distance = 0f;
            const double eps = 1e-6;
            double e1x = b.x - a.x, e1y = b.y - a.y, e1z = b.z - a.z;
            double e2x = c.x - a.x, e2y = c.y - a.y, e2z = c.z - a.z;
            double px = d.y * e2z - d.z * e2y, py = d.z * e2x - d.x * e2z, pz = d.x * e2y - d.y * e2x;
            double det = e1x * px + e1y * py + e1z * pz;
            if (Math.Abs(det) < 1e-12) return false;
            double inv = 1.0 / det;
            double sx = o.x - a.x, sy = o.y - a.y, sz = o.z - a.z;
            double u = (sx * px + sy * py + sz * pz) * inv;
            if (u < -eps || u > 1 + eps) return false;
            double qx = sy * e1z - sz * e1y, qy = sz * e1x - sx * e1z, qz = sx * e1y - sy * e1x;
            double v = (d.x * qx + d.y * qy + d.z * qz) * inv;
            if (v < -eps || u + v > 1 + eps) return false;
            double t = (e2x * qx + e2y * qy + e2z * qz) * inv;
            if (t < 0) return false;
            distance = (float)t;
            return true;
        }
    }
}
