// Stand-in for the Unity engine: a plain object model with just the members that the plug-in,
// the example and the tests call. Nothing renders; meshes, textures and materials keep their data.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        // The engine's truth test; here an object is never destroyed, so it is "not null".
        public static implicit operator bool(Object o) => o != null;
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // As in the engine, a new component's Awake runs before AddComponent returns.
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Only the new parent's list changes here, so a transform reparented twice is listed under
        /// both parents, and a null parent throws; Unity moves the transform out of its old parent,
        /// and a null parent makes it a root.
        /// </summary>
        public void SetParent(Transform parent) => parent.children.Add(this);

        /// <summary>
        /// Only direct children are matched here, by exact name, whereas Unity's Find also follows
        /// a path split by slashes.
        /// </summary>
        public Transform Find(string n) => children.Find(c => c.name == n);
    }

    public class Renderer : Component
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones;
    }

    public class Mesh : Object
    {
        private int[] indices = new int[0];

        public Rendering.IndexFormat indexFormat;
        public Vector3[] vertices;
        public Vector3[] normals;
        public Vector2[] uv;
        public BoneWeight[] boneWeights;
        public Matrix4x4[] bindposes;

        // One submesh is all the plug-in writes.
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => this.indices = indices;

        /// <summary>
        /// The submesh argument is ignored and the last array set is returned, unlike Unity, which
        /// keeps indices per submesh.
        /// </summary>
        public int[] GetIndices(int submesh) => indices;

        /// <summary>
        /// Empty here, unlike Unity, which computes tangents from the positions, normals and UVs.
        /// </summary>
        public void RecalculateTangents()
        {
        }

        /// <summary>
        /// Empty here, unlike Unity, which recomputes the mesh's bounding box from its vertices.
        /// </summary>
        public void RecalculateBounds()
        {
        }
    }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public unsafe struct Matrix4x4
    {
        // A fixed buffer keeps the struct's value semantics and makes new Matrix4x4() all zeros.
        private fixed float m[16];

        public float this[int row, int column]
        {
            get => m[row * 4 + column];
            set => m[row * 4 + column] = value;
        }

        public static Matrix4x4 identity
        {
            get
            {
                var i = new Matrix4x4();
                for (int k = 0; k < 4; k++) i[k, k] = 1f;
                return i;
            }
        }
    }

    public record struct Vector2(float x, float y);

    public record struct Vector3(float x, float y, float z);

    public record struct Color(float r, float g, float b, float a = 1f)
    {
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
    }

    public record struct Color32(byte r, byte g, byte b, byte a);

    public enum TextureFormat { RGBA32 }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum FilterMode { Trilinear }

    public enum MeshTopology { Triangles }

    public class Texture2D : Object
    {
        private Color32[] pixels;

        /// <summary>
        /// Format and mipChain are ignored and no pixels are allocated here; Unity uses both to set
        /// up the texture's storage.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }
        public int height { get; private set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
        public int anisoLevel;

        // Decoded images resize the texture; bytes that are no image leave it as it was.
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (System.Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            byte[] d = image.Data;
            pixels = Enumerable.Range(0, width * height).Select(i => new Color32(d[i * 4], d[i * 4 + 1], d[i * 4 + 2], d[i * 4 + 3])).ToArray();
            return true;
        }

        public void SetPixels32(Color32[] colors) => pixels = colors;

        // Nothing is uploaded to a GPU here.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }

    public class Material : Object
    {
        // Every property and keyword is kept by name, so a copy takes all of them.
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
        }

        public void SetTexture(string name, Texture2D value) => properties[name] = value;
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public Texture2D GetTexture(string name) => properties.TryGetValue(name, out var v) ? (Texture2D)v : null;
        public float GetFloat(string name) => properties.TryGetValue(name, out var v) ? (float)v : 0f;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Sprite : Object
    {
        public Texture2D texture;
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }

    public enum CullMode { Back = 2 }

    public enum ShadowCastingMode { On }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        // The game's assets by key, filled as the game loads its content.
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key) =>
            new AsyncOperationHandle<T>(Assets.TryGetValue(key, out var a) && a is T t ? t : default);
    }

    // Loads here finish at once, so the handle just holds the result.
    public readonly struct AsyncOperationHandle<T>
    {
        private readonly T result;

        public AsyncOperationHandle(T result) => this.result = result;

        public T WaitForCompletion() => result;
    }
}
