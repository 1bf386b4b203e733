/*
 * Loads koi meshes and textures from embedded resources into a per-variety cache and builds
 * six-bone skinned renderers from them. Load reads a binary mesh, derives two-bone weights from
 * each vertex's z through KoiMath.BoneCoordinate, and copies the Fish1 prefab's material before
 * giving it the variety's texture. Build shares the cached mesh and material among all fish of a
 * variety. It places bones at the Pivot positions the bind poses assume, so the rest pose matches
 * the stored mesh.
 */
using System;
using System.IO;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.Rendering;

namespace WaterGardensKoi
{
    internal static class KoiAssets
    {
        internal static readonly string[] Names = { "ogon", "sanke", "kohaku", "orange", "gold" };
        /// <summary>
        /// Indexed like Names; a slot stays null until Load finishes without throwing, so a failed
        /// load is retried on the next call.
        /// </summary>
        private static readonly Data[] Cache = new Data[Names.Length];
        internal sealed class Data { internal Mesh Mesh; internal Material Material; }
        /// <summary>
        /// Bone i sits on the body axis, stepping .16 toward -z from .35: bone 0 at .35, bone 5 at
        /// -.45.
        /// </summary>
        internal static Vector3 Pivot(int index) { return new Vector3(0f, 0f, .35f - index * .16f); }
        private static Stream Open(string name) { return typeof(Plugin).Assembly.GetManifestResourceStream("Koi." + name); }

        internal static void Preload() { foreach (int index in new[] { 3, 4, 2 }) Load(index); }
        internal static Data Load(int index)
        {
            if (Cache[index] != null) return Cache[index];
            string name = Names[index]; Data data = new Data();
            using (Stream raw = Open(name + ".meshbin")) using (BinaryReader reader = new BinaryReader(raw))
            {
                if (reader.ReadInt32() != 0x57474D31) throw new InvalidDataException(name);
                int vertexCount = reader.ReadInt32(), indexCount = reader.ReadInt32();
                Vector3[] vertices = new Vector3[vertexCount], normals = new Vector3[vertexCount];
                Vector2[] uv = new Vector2[vertexCount]; int[] tris = new int[indexCount];
                BoneWeight[] weights = new BoneWeight[vertexCount];
                for (int i = 0; i < vertexCount; i++)
                {
                    vertices[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    normals[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    uv[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    // Weights blend the two bones straddling the vertex: z = .11 gives b = 1.5, so
                    // bones 1 and 2 at .5 each; z at or behind -.45 clamps to b = 5, and c is
                    // capped at 5 so bone 5 takes full weight.
                    float b = (float)KoiMath.BoneCoordinate(vertices[i].z); int a = Mathf.FloorToInt(b), c = Mathf.Min(a + 1, 5); float mix = b - a;
                    weights[i] = new BoneWeight { boneIndex0 = a, boneIndex1 = c, weight0 = 1f - mix, weight1 = mix };
                }
                for (int i = 0; i < indexCount; i++) tris[i] = reader.ReadInt32();
                Matrix4x4[] bind = new Matrix4x4[6];
                // Each bind pose is the inverse of the bone's rest transform, so a bone left at
                // Pivot(i) leaves its vertices where the file put them.
                for (int i = 0; i < 6; i++) bind[i] = Matrix4x4.TRS(Pivot(i), Quaternion.identity, Vector3.one).inverse;
                // The initializer assigns in listed order, so vertices are set before triangles
                // and bone weights, which Unity checks against the vertex count.
                data.Mesh = new Mesh { name = "Koi " + name, indexFormat = IndexFormat.UInt32, vertices = vertices, normals = normals, uv = uv, triangles = tris, boneWeights = weights, bindposes = bind }; data.Mesh.RecalculateBounds(); data.Mesh.RecalculateTangents();
            }
            GameObject fish = PrefabManager.Instance.GetPrefab("Fish1"); Renderer reference = fish ? fish.GetComponentInChildren<Renderer>(true) : null;
            if (!reference) throw new InvalidOperationException("Native Fish1 material unavailable.");
            // Copying the Fish1 material keeps its shader and settings while each variety gets its
            // own texture.
            data.Material = new Material(reference.sharedMaterial);
            using (Stream raw = Open(name + ".jpg")) using (MemoryStream memory = new MemoryStream())
            {
                raw.CopyTo(memory);
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGB24, true);
                if (!ImageConversion.LoadImage(texture, memory.ToArray(), true)) throw new InvalidDataException("Koi texture " + name);
                data.Material.mainTexture = texture; data.Material.SetColor("_Color", Color.white);
            }
            Cache[index] = data; return data;
        }

        internal static Transform[] Build(Transform parent, int variety)
        {
            Data data = Load(variety); Transform[] bones = new Transform[6];
            for (int i = 0; i < 6; i++) { bones[i] = new GameObject("body_" + i).transform; bones[i].SetParent(parent, false); bones[i].localPosition = Pivot(i); }
            SkinnedMeshRenderer renderer = parent.gameObject.AddComponent<SkinnedMeshRenderer>(); renderer.sharedMesh = data.Mesh; renderer.sharedMaterial = data.Material; renderer.bones = bones; renderer.rootBone = parent; renderer.quality = SkinQuality.Bone2; renderer.shadowCastingMode = ShadowCastingMode.Off; renderer.localBounds = new Bounds(Vector3.zero, new Vector3(1.2f, .8f, 1.3f)); renderer.updateWhenOffscreen = false;
            return bones;
        }
    }
}
