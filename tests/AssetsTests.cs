using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BlitzEnforcer.Tests
{
    /// <summary>
    /// The rules that turn real art into a skinned mesh, over two files in data/:
    /// bones.bin holds bindposes for "a" (floats 1 to 16), "b" (17 to 32) and "a" again (101 to 116);
    /// mesh.hkm names bones "b" and "a", and holds two vertices (1,2,3) and (4,5,6), normals (0,0,1) and
    /// (0,1,0), UVs (0,0.5) and (1,0.25), bone indices 0,1,0,1 and 1,1,0,0, weights 0.1,0.2,0.3,0.4 and
    /// 0.5,0.25,0.125,0.125, and the triangle 0,1,0.
    /// </summary>
    public class AssetsTests
    {
        private static SkinnedMeshRenderer Rig(params string[] bones)
        {
            var r = new GameObject("Rig").AddComponent<SkinnedMeshRenderer>();
            r.bones = bones.Select(b => b == null ? null : new GameObject(b).transform).ToArray();
            return r;
        }

        [Fact]
        public void ReadBindposesFillsRowsAndKeepsLastRepeat()
        {
            Matrix4x4 a = Assets.ReadBindposes("bones.bin")["a"];

            Assert.Equal(new[] { 101f, 102f, 105f, 106f }, new[] { a[0, 0], a[0, 1], a[1, 0], a[1, 1] });
        }

        [Fact]
        public void ReadSkinnedMeshRejectsBadMagicAndUnknownBone()
        {
            var bindposes = Assets.ReadBindposes("bones.bin");

            Assert.Throws<InvalidDataException>(() => Assets.ReadSkinnedMesh("bones.bin", Rig("a", "b"), bindposes));
            var e = Assert.Throws<System.Exception>(() => Assets.ReadSkinnedMesh("mesh.hkm", Rig("b"), bindposes));
            Assert.Contains("bone a not on Rig", e.Message);
        }

        [Fact]
        public void ReadSkinnedMeshRemapsBonesAndKeepsData()
        {
            // A null slot is skipped and the first "a" keeps its slot, so file bones b, a become 2, 0.
            Mesh mesh = Assets.ReadSkinnedMesh("mesh.hkm", Rig("a", null, "b", "a", "c"), Assets.ReadBindposes("bones.bin"));

            Assert.Equal(new[] { 2, 0, 2, 0, 0, 0, 2, 2 }, mesh.boneWeights.SelectMany(w => new[] { w.boneIndex0, w.boneIndex1, w.boneIndex2, w.boneIndex3 }));
            Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.25f, 0.125f, 0.125f }, mesh.boneWeights.SelectMany(w => new[] { w.weight0, w.weight1, w.weight2, w.weight3 }));
            // Bindposes follow the target's bones: identity for the null slot and for "c", which has none.
            Assert.Equal(new[] { 101f, 1f, 17f, 101f, 1f }, mesh.bindposes.Select(m => m[0, 0]));
            Assert.Equal(new[] { new Vector3(1, 2, 3), new Vector3(4, 5, 6) }, mesh.vertices);
            Assert.Equal(new[] { new Vector3(0, 0, 1), new Vector3(0, 1, 0) }, mesh.normals);
            Assert.Equal(new[] { new Vector2(0, 0.5f), new Vector2(1, 0.25f) }, mesh.uv);
            Assert.Equal(new[] { 0, 1, 0 }, mesh.GetIndices(0));
        }
    }
}
