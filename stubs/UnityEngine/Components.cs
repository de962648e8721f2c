// Stand-in for Unity's rendering, animation, physics and asset types. They only hold their values;
// nothing is drawn. AssetBundle.LoadFromStream reads the project's plain-text placeholder format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Plain holders for Unity's renderer, animation, physics, UI and asset types.
    /// AssetBundle.LoadFromStream turns the text format into assets and GameObject trees, then
    /// fills every ChildLocator it finds. Addressables serves objects only from
    /// RoR2.GameAssets.catalog.
    /// </summary>
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class PhysicMaterial : Object { }

    public class Sprite : Object
    {
        public Texture2D texture = new Texture2D();
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Material() { }
        public Material(Material source) { name = source.name; values = new Dictionary<string, object>(source.values); }
        public Texture mainTexture { get => (Texture)Get("_MainTex"); set => values["_MainTex"] = value; }
        object Get(string key) => values.TryGetValue(key, out object v) ? v : null;
        public void SetTexture(string key, Texture t) => values[key] = t;
        public void SetFloat(string key, float f) => values[key] = f;
        public void SetColor(string key, Color c) => values[key] = c;
        public Color GetColor(string key) => Get(key) is Color c ? c : Color.white;
        public void SetVector(string key, Vector4 v) => values[key] = v;
        public void DisableKeyword(string keyword) => values.Remove("#" + keyword);
        public void SetTextureScale(string key, Vector2 s) => values[key + "_ST"] = s;
        public void SetTextureOffset(string key, Vector2 o) => values[key + "_Offset"] = o;
        public Vector2 GetTextureOffset(string key) => Get(key + "_Offset") is Vector2 v ? v : Vector2.zero;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = { new Material { name = "blank" } };
        bool instanced;
        /// <summary>As in Unity, reading the materials gives this renderer its own copies.</summary>
        public Material[] materials
        {
            // The copies keep the source material's name, whereas Unity appends " (Instance)" to
            // the name of an instanced material.
            get { if (!instanced) { instanced = true; sharedMaterials = sharedMaterials.Select(m => m ? new Material(m) : m).ToArray(); } return sharedMaterials; }
            set { instanced = true; sharedMaterials = value; }
        }
        public Material material
        {
            get => materials.FirstOrDefault();
            set => materials = new[] { value }.Concat(materials.Skip(1)).ToArray();
        }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }
    public class LineRenderer : Renderer
    {
        public float startWidth, endWidth, widthMultiplier = 1f;
        public Color startColor, endColor;
    }

    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public class ParticleSystem : Component
    {
        public float shapeAngle;
        public bool playOnAwake, loop;
        public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
        public ShapeModule shape => new ShapeModule { system = this };
        public MainModule main => new MainModule { system = this };
        public struct ShapeModule
        {
            internal ParticleSystem system;
            public float angle { get => system.shapeAngle; set => system.shapeAngle = value; }
        }
        public struct MainModule
        {
            internal ParticleSystem system;
            public bool playOnAwake { get => system.playOnAwake; set => system.playOnAwake = value; }
            public bool loop { get => system.loop; set => system.loop = value; }
            public ParticleSystemScalingMode scalingMode { get => system.scalingMode; set => system.scalingMode = value; }
        }
    }

    public class Light : Behaviour { public Color color = Color.white; }

    /// <summary>Keeps its parameters and the last state played on each layer.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly List<string> layers = new List<string>();
        public readonly Dictionary<string, string> states = new Dictionary<string, string>();
        public void SetBool(string key, bool v) => parameters[key] = v;
        public bool GetBool(string key) => parameters.TryGetValue(key, out object v) && (bool)v;
        public void SetFloat(string key, float v) => parameters[key] = v;
        public float GetFloat(string key) => parameters.TryGetValue(key, out object v) ? (float)v : 0f;
        /// <summary>
        /// An unknown layer name is added here and gets the next free index, whereas Unity returns
        /// -1 for a layer that does not exist.
        /// </summary>
        public int GetLayerIndex(string layerName)
        {
            if (!layers.Contains(layerName)) layers.Add(layerName);
            return layers.IndexOf(layerName);
        }
        public void Play(string stateName, int layer)
        {
            states[layers[layer]] = stateName;
            Engine.Report($"animation {layers[layer]}/{stateName} on {name}");
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public PhysicMaterial material, sharedMaterial;
    }
    public class BoxCollider : Collider { }
    public class SphereCollider : Collider { }
    public class CapsuleCollider : Collider { public float radius = 0.5f, height = 2f; }
    public class Rigidbody : Component { public float mass = 1f; }

    /// <summary>Reads the placeholder format: "TYPE NAME" makes an asset of that type, "object NAME
    /// Component..." a prefab whose deeper (two-space) indented lines are children, "-" making one
    /// inactive. Every ChildLocator maps all its descendants by name.</summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static Dictionary<string, Type> types;

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            var stack = new List<GameObject>();
            string key = null;
            foreach (string raw in new StreamReader(stream).ReadToEnd().Split('\n'))
            {
                string line = raw.TrimEnd();
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] words = line.Trim().Split(' ');
                if (depth == 0 && words[0] != "object")
                {
                    key = null;
                    var asset = (Object)Activator.CreateInstance(TypeOf(words[0]), true);
                    asset.name = Path.GetFileNameWithoutExtension(words[1]);
                    bundle.assets[words[1]] = asset;
                    continue;
                }
                if (depth == 0) { words = words.Skip(1).ToArray(); key = words[0]; }
                bool inactive = words[0].StartsWith("-");
                var go = new GameObject(Path.GetFileNameWithoutExtension(words[0].TrimStart('-')), false, words.Contains("RectTransform")) { active = !inactive };
                foreach (string c in words.Skip(1)) if (c != "RectTransform") go.AddComponent(TypeOf(c));
                stack.RemoveRange(depth, stack.Count - depth);
                if (depth > 0) go.transform.AttachTo(stack[depth - 1].transform);
                else bundle.assets[key] = go;
                stack.Add(go);
            }
            foreach (GameObject root in bundle.assets.Values.OfType<GameObject>())
                foreach (RoR2.ChildLocator locator in root.GetComponentsInChildren<RoR2.ChildLocator>(true))
                    locator.transformPairs = locator.gameObject.Subtree(true).Skip(1)
                        .Select(g => new RoR2.ChildLocator.NameTransformPair { name = g.name, transform = g.transform }).ToArray();
            return bundle;
        }

        static Type TypeOf(string name)
        {
            types = types ?? typeof(AssetBundle).Assembly.GetTypes().Where(t => typeof(Object).IsAssignableFrom(t))
                .GroupBy(t => t.Name.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First());
            return types.TryGetValue(name.ToLowerInvariant(), out Type t) ? t : throw new InvalidDataException("unknown type " + name);
        }

        /// <summary>
        /// A name that is not in the bundle throws KeyNotFoundException here, whereas Unity's
        /// LoadAsset returns null.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object => (T)assets[name];
        internal IEnumerable<KeyValuePair<string, Object>> All => assets;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public enum Type { Simple, Filled }
        public enum FillMethod { Horizontal, Vertical }
        public Color color = Color.white;
        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod;
        public float fillAmount = 1f;
    }
}

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key) : base("No asset at address " + key) { }
    }

    /// <summary>Serves the game's assets at the addresses the game ships them under; any other address
    /// is an error.</summary>
    public static class Addressables
    {
        /// <summary>
        /// An unknown address, or an asset that is not a T, throws here as soon as the call is
        /// made, whereas Unity's Addressables returns a handle whose operation fails.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) => new AsyncOperationHandle<T>
        {
            result = RoR2.GameAssets.catalog.TryGetValue((string)key, out Object o) && o is T t ? t : throw new InvalidKeyException(key)
        };
    }

    public struct AsyncOperationHandle<T>
    {
        internal T result;
        public T WaitForCompletion() => result;
    }
}
