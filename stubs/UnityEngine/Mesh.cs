// Stand-in for Unity's engine (UnityEngine): only what this project calls.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // Channels are kept as arrays that are never changed in place: setters store a copy,
    // getters hand out a copy, and an absent channel is held as null and read as empty.
    public class Mesh : Object
    {
        Vector3[] vertexData, normalData;
        Vector4[] tangentData;
        Vector4[][] uvData = new Vector4[4][];
        Color[] colorData;
        BoneWeight[] boneWeightData;
        Matrix4x4[] bindposeData;
        List<int[]> subMeshes = new List<int[]> { new int[0] };

        static T[] Get<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
        static T[] Set<T>(T[] a) => a == null || a.Length == 0 ? null : (T[])a.Clone();

        public Vector3[] vertices { get => Get(vertexData); set => vertexData = Set(value); }
        public Vector3[] normals { get => Get(normalData); set => normalData = Set(value); }
        public Vector4[] tangents { get => Get(tangentData); set => tangentData = Set(value); }
        public Color[] colors { get => Get(colorData); set => colorData = Set(value); }
        public BoneWeight[] boneWeights { get => Get(boneWeightData); set => boneWeightData = Set(value); }
        public Matrix4x4[] bindposes { get => Get(bindposeData); set => bindposeData = Set(value); }
        public Vector2[] uv { get => GetUV2D(0); set => SetUV2D(0, value); }
        public Vector2[] uv2 { get => GetUV2D(1); set => SetUV2D(1, value); }
        public Vector2[] uv3 { get => GetUV2D(2); set => SetUV2D(2, value); }
        public Vector2[] uv4 { get => GetUV2D(3); set => SetUV2D(3, value); }

        Vector2[] GetUV2D(int channel) => (uvData[channel] ?? new Vector4[0]).Select(v => (Vector2)v).ToArray();
        void SetUV2D(int channel, Vector2[] value) => uvData[channel] = Set(value?.Select(v => (Vector4)v).ToArray());

        public void GetUVs(int channel, List<Vector4> list) { list.Clear(); list.AddRange(Get(uvData[channel])); }
        public void SetUVs(int channel, List<Vector4> list) => uvData[channel] = Set(list?.ToArray());

        public int vertexCount => vertexData?.Length ?? 0;

        public int[] triangles { get => subMeshes.SelectMany(s => s).ToArray(); set => subMeshes = new List<int[]> { Get(value) }; }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
                if (subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        public int[] GetTriangles(int submesh) => Get(subMeshes[submesh]);
        public void SetTriangles(int[] indices, int submesh) => subMeshes[submesh] = Get(indices);

        public void Clear()
        {
            vertexData = normalData = null;
            tangentData = null;
            uvData = new Vector4[4][];
            colorData = null;
            boneWeightData = null;
            bindposeData = null;
            subMeshes = new List<int[]> { new int[0] };
        }

        // Each vertex gets the normalised sum of the unnormalised face normals of its triangles.
        public void RecalculateNormals()
        {
            Vector3[] v = vertices, n = new Vector3[v.Length];
            int[] t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 face = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]);
                n[t[i]] += face; n[t[i + 1]] += face; n[t[i + 2]] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i].Normalize();
            normals = n;
        }

        // Bounds are read by nothing here, so the stand-in keeps nothing for them.
        public void RecalculateBounds() { }

        public bool isReadable { get; private set; } = true;

        // There is no GPU copy to upload to; the stand-in only keeps whether reading stays allowed.
        public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) isReadable = false; }

        // The channel arrays are never changed in place, so copying the containers makes a deep copy.
        protected override Object Clone()
        {
            Mesh m = (Mesh)base.Clone();
            m.uvData = (Vector4[][])uvData.Clone();
            m.subMeshes = new List<int[]>(subMeshes);
            return m;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        Material[] materials = new Material[0];
        public Material[] sharedMaterials { get => (Material[])materials?.Clone(); set => materials = (Material[])value?.Clone(); }
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1, 1, 0, 0);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Collider : Component { }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        // Nearest front-face hit on sharedMesh as placed by this collider's transform
        // (Moeller-Trumbore); faces turned away from the ray, or edge-on to it, are skipped.
        public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            if (sharedMesh == null) return false;
            Vector3 dir = ray.direction.normalized, o = ray.origin;
            Vector3[] v = sharedMesh.vertices.Select(p => transform.TransformPoint(p)).ToArray();
            int[] t = sharedMesh.triangles;
            bool found = false;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 v0 = v[t[i]], e1 = v[t[i + 1]] - v0, e2 = v[t[i + 2]] - v0, n = Vector3.Cross(e1, e2);
                if (Vector3.Dot(n, dir) >= 0) continue;
                Vector3 p = Vector3.Cross(dir, e2), s = o - v0, q = Vector3.Cross(s, e1);
                float inv = 1f / Vector3.Dot(e1, p), a = Vector3.Dot(s, p) * inv, b = Vector3.Dot(dir, q) * inv, d = Vector3.Dot(e2, q) * inv;
                if (a < 0 || b < 0 || a + b > 1 || d < 0 || d > maxDistance || (found && d >= hit.distance)) continue;
                hit = new RaycastHit { distance = d };
                found = true;
            }
            return found;
        }
    }
}
