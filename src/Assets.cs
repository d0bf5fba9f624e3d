/*
 * Loads embedded resources from the plugin assembly and turns them into Unity assets: a bone
 * bindpose table, skinned meshes, textures and materials. Binary resources are read with a
 * BinaryReader, and strings in them are a 32-bit byte count followed by that many UTF-8 bytes.
 * ReadSkinnedMesh needs the dictionary returned by ReadBindposes and a target renderer whose bones
 * array sets both the vertex bone indices and the bindpose order. MakeMaterial copies a template
 * material and pins a fixed set of shader properties and keywords. Each loader throws when its
 * resource is missing or malformed instead of returning null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BlitzEnforcer
{
    internal static class Assets
    {
        /// <summary>
        /// Names are manifest resource names used exactly as given; a missing resource becomes a
        /// FileNotFoundException here, so callers never see a null stream.
        /// </summary>
        static Stream Open(string name)
        {
            var s = typeof(Assets).Assembly.GetManifestResourceStream(name);
            if (s == null) throw new FileNotFoundException("Embedded resource missing: " + name);
            return s;
        }

        /// <summary>
        /// BinaryReader reads the count little-endian; for example a count of 4 consumes the next
        /// four bytes and decodes them as UTF-8.
        /// </summary>
        static string ReadString(BinaryReader r)
        {
            int n = r.ReadInt32();
            return System.Text.Encoding.UTF8.GetString(r.ReadBytes(n));
        }

        /// <summary>
        /// Bindpose of every bone, keyed by bone name, stored as 16 floats.
        /// </summary>
        public static Dictionary<string, Matrix4x4> ReadBindposes(string name)
        {
            using var r = new BinaryReader(Open(name));
            var map = new Dictionary<string, Matrix4x4>();
            // The layout is an entry count, then per entry a length-prefixed bone name and 16
            // floats.
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                string bone = ReadString(r);
                var m = new Matrix4x4();
                // k / 4 is the row and k % 4 the column, so the floats are row-major; k = 3 fills
                // m[0,3], which holds x translation in Unity's matrix convention.
                for (int k = 0; k < 16; k++) m[k / 4, k % 4] = r.ReadSingle();
                // A repeated bone name overwrites the earlier entry.
                map[bone] = m;
            }
            return map;
        }

        /// <param name="target">
        /// The skinned mesh this replaces. Its bones list becomes the vertex bone
        /// array, and per-vertex indices are remapped into it.
        /// </param>
        public static Mesh ReadSkinnedMesh(string name, SkinnedMeshRenderer target, Dictionary<string, Matrix4x4> bindposes)
        {
            using var r = new BinaryReader(Open(name));

            // The resource must start with the four-character tag; otherwise it throws with the
            // resource name.
            if (new string(r.ReadChars(4)) != "HKM1") throw new InvalidDataException(name);
            // The file's own bone name table; the per-vertex bone indices further on index into
            // this table, not into the target's bones.
            int meshBones = r.ReadInt32();
            string[] names = new string[meshBones];
            for (int i = 0; i < meshBones; i++) names[i] = ReadString(r);

            var bones = target.bones;
            var byName = new Dictionary<string, int>();
            // Null bone slots are skipped, and for a duplicated name the first position wins.
            for (int i = 0; i < bones.Length; i++)
                if (bones[i] && !byName.ContainsKey(bones[i].name)) byName[bones[i].name] = i;

            // map[i] is the position in target.bones of file bone i; if file bone 2 sits at
            // position 7 of target.bones, map[2] is 7. ToArray runs the lookup at once, so an
            // unknown bone throws before any vertex data is read.
            int[] map = names.Select(b =>
            {
                if (!byName.TryGetValue(b, out int i))
                    throw new System.Exception($"{name}: bone {b} not on {target.name}");
                return i;
            }).ToArray();

            // Vertex data is stored attribute by attribute: all positions, then all normals, then
            // all UVs, each block vc entries long.
            int vc = r.ReadInt32();
            var vertices = new Vector3[vc];
            var normals = new Vector3[vc];
            var uvs = new Vector2[vc];
            for (int i = 0; i < vc; i++) vertices[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            for (int i = 0; i < vc; i++) normals[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            for (int i = 0; i < vc; i++) uvs[i] = new Vector2(r.ReadSingle(), r.ReadSingle());

            // Four bone indices per vertex are read as one block before any weights, each passed
            // through map so they index target.bones; an index outside the file's bone table
            // throws.
            var remapped = new int[vc * 4];
            for (int i = 0; i < remapped.Length; i++) remapped[i] = map[r.ReadInt32()];

            // The weight block pairs with the index block by position: vertex i uses remapped[i*4]
            // to remapped[i*4+3]. Weights are stored as read, with no normalisation.
            var weights = new BoneWeight[vc];
            for (int i = 0; i < vc; i++)
            {
                float w0 = r.ReadSingle(), w1 = r.ReadSingle(), w2 = r.ReadSingle(), w3 = r.ReadSingle();
                weights[i] = new BoneWeight
                {
                    boneIndex0 = remapped[i * 4], boneIndex1 = remapped[i * 4 + 1],
                    boneIndex2 = remapped[i * 4 + 2], boneIndex3 = remapped[i * 4 + 3],
                    weight0 = w0, weight1 = w1, weight2 = w2, weight3 = w3,
                };
            }

            // Indices form a triangle list in submesh 0.
            int ic = r.ReadInt32();
            var indices = new int[ic];
            for (int i = 0; i < ic; i++) indices[i] = r.ReadInt32();

            var mesh = new Mesh { name = Path.GetFileNameWithoutExtension(name) };
            // A 16-bit index buffer cannot address more than 65535 vertices, so the format is
            // widened before SetIndices is called.
            if (vc > ushort.MaxValue) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = uvs;
            mesh.SetIndices(indices, MeshTopology.Triangles, 0);
            mesh.boneWeights = weights;

            // Mesh.bindposes pairs with the bones array order. Where no bindpose is
            // known for a bone, the bind is identity.
            mesh.bindposes = bones.Select(b => b && bindposes.TryGetValue(b.name, out var m) ? m : Matrix4x4.identity).ToArray();

            // Tangents are derived from the normals, UVs and triangles already assigned, so this
            // must come after them.
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();

            return mesh;
        }

        public static Texture2D ReadTexture(string name, bool mipmaps = true, TextureWrapMode wrap = TextureWrapMode.Clamp)
        {
            // The whole resource is copied into memory because LoadImage takes a byte array.
            using var s = Open(name);
            using var ms = new MemoryStream();
            s.CopyTo(ms);

            // The 2x2 size is a placeholder; LoadImage replaces it with the decoded image's
            // dimensions.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, mipmaps)
            {
                name = Path.GetFileNameWithoutExtension(name),
            };
            tex.LoadImage(ms.ToArray());
            tex.wrapMode = wrap;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 4;
            // After this the CPU-side copy is released, so the texture's pixels can no longer be
            // read from script.
            tex.Apply(mipmaps, makeNoLongerReadable: true);

            return tex;
        }

        /// <summary>
        /// A copy of the template material with the relevant fields pinned.
        /// </summary>
        public static Material MakeMaterial(Material template, string name, Texture2D tex, bool cutout)
        {
            // Constructing from the template copies its properties, so the shared template asset
            // is left unchanged.
            var m = new Material(template) { name = name };
            m.SetTexture("_MainTex", tex);
            m.SetColor("_Color", Color.white);

            // The template's normal and emission maps are cleared so only the given texture shows;
            // callers can re-enable emission afterwards, as the shield does.
            m.SetTexture("_NormalTex", null);
            m.SetFloat("_NormalStrength", 0f);

            m.SetColor("_EmColor", Color.black);
            m.SetTexture("_EmTex", null);
            m.SetFloat("_EmPower", 0f);

            m.SetFloat("_SpecularStrength", 0.25f);
            m.SetFloat("_SpecularExponent", 4f);

            // Each optional feature is switched off both through its float property and its shader
            // keyword.
            m.SetFloat("_FEON", 0f);
            m.DisableKeyword("FRESNEL_EMISSION");

            m.SetFloat("_LimbRemovalOn", 0f);
            m.DisableKeyword("LIMBREMOVAL");

            // The float and the keyword are kept in step; for example cutout true sets 1 and
            // enables the keyword.
            m.SetFloat("_EnableCutout", cutout ? 1f : 0f);
            if (cutout) m.EnableKeyword("CUTOUT");
            else m.DisableKeyword("CUTOUT");

            // The cull property is a float, so the enum value is cast.
            m.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Back);

            return m;
        }
    }
}
