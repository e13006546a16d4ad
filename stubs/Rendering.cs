// Stand-in for the Unity engine: materials, meshes, textures, renderers, lights, camera, fog, particles and animation. Plain holders, written from the game's callers; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox = 0,
        Flat = 3
    }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// Any name gives a shader, created and cached on first use, while Unity returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader shader) || shader == null)
            {
                shader = new Shader { name = name };
                shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        private readonly Shader shader;

        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        // "_Color" and "_BaseColor" are the one main colour, as URP maps them.
        private static string Key(string name) => name == "_Color" ? "_BaseColor" : name;

        public Color color
        {
            get => GetColor("_BaseColor");
            set => SetColor("_BaseColor", value);
        }

        /// <summary>
        /// Only the main colour and properties set earlier count here, while Unity answers from the
        /// shader's declared properties, so unset ones report false here.
        /// </summary>
        public bool HasProperty(string name)
        {
            string key = Key(name);
            return key == "_BaseColor" || colors.ContainsKey(key) || floats.ContainsKey(key) || textures.ContainsKey(key);
        }

        public void SetColor(string name, Color value) => colors[Key(name)] = value;

        public Color GetColor(string name)
        {
            string key = Key(name);
            if (colors.TryGetValue(key, out Color c)) return c;
            return key == "_BaseColor" ? Color.white : default(Color);
        }

        public void SetFloat(string name, float value) => floats[Key(name)] = value;

        public void SetInt(string name, int value) => floats[Key(name)] = value;

        public void SetTexture(string name, Texture value) => textures[Key(name)] = value;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color value) => colors[name] = value;

        public void Clear() => colors.Clear();
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// All arguments are ignored, so the sprite holds no texture, rect or pivot, unlike
        /// Unity's.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { name = "" };
        }
    }

    public class Font : Object
    {
    }

    public class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0];

        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }

        public Mesh()
        {
            name = "";
        }

        // Setting the vertices recomputes the bounds from them.
        public Vector3[] vertices
        {
            get => verts;
            set
            {
                verts = value ?? new Vector3[0];
                if (verts.Length == 0)
                {
                    bounds = default(Bounds);
                    return;
                }
                Vector3 min = verts[0], max = verts[0];
                foreach (Vector3 v in verts)
                {
                    min = Vector3.Min(min, v);
                    max = Vector3.Max(max, v);
                }
                bounds = new Bounds((min + max) * 0.5f, max - min);
            }
        }

        // Normals are not kept: nothing here shades.
        public void RecalculateNormals()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        private Material shared;
        internal MaterialPropertyBlock propertyBlock;

        public Material sharedMaterial
        {
            get => shared;
            set => shared = value;
        }

        // Unity hands out a per-renderer copy here; the stand-in hands out the shared one.
        public Material material
        {
            get
            {
                if (shared == null) shared = new Material(null);
                return shared;
            }
            set => shared = value;
        }

        // The values are copied in, as Unity does, so the caller may reuse its block.
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            propertyBlock = new MaterialPropertyBlock();
            foreach (var pair in properties.colors) propertyBlock.colors[pair.Key] = pair.Value;
        }

        // World bounds of the MeshFilter's mesh: its local box's 8 corners through the transform.
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = filter.sharedMesh.bounds;
                Vector3 min = Vector3.zero, max = Vector3.zero;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = local.center + Vector3.Scale(local.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    Vector3 world = transform.TransformPoint(corner);
                    min = i == 0 ? world : Vector3.Min(min, world);
                    max = i == 0 ? world : Vector3.Max(max, world);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public enum LightType
    {
        Directional = 1,
        Point = 2
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; }

        // The first enabled Camera on a live, active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.All)
                {
                    if (!go.activeInHierarchy || !go.CompareTag("MainCamera")) continue;
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }
    }

    public enum FogMode
    {
        Linear = 1,
        ExponentialSquared = 3
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Rendering.AmbientMode ambientMode { get; set; } = Rendering.AmbientMode.Skybox;
        public static Color ambientLight { get; set; }
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Cone = 4,
        Circle = 10
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1
    }

    public enum ParticleSystemRenderMode
    {
        Billboard = 0,
        Mesh = 4
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    // Modules are classes held by the system, so `var main = ps.main; main.duration = 1f;` sticks.
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            private float constantMin;
            private float constantMax;
            private AnimationCurve curve;
            private float curveMultiplier;

            public MinMaxCurve(float constant)
            {
                constantMin = constantMax = constant;
                curve = null;
                curveMultiplier = 0f;
            }

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
                curve = null;
                curveMultiplier = 0f;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                constantMin = constantMax = 0f;
                this.curve = curve;
                curveMultiplier = multiplier;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            private Color colorMin;
            private Color colorMax;
            private Gradient gradient;

            public MinMaxGradient(Color color)
            {
                colorMin = colorMax = color;
                gradient = null;
            }

            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                colorMin = colorMax = Color.white;
                this.gradient = gradient;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);

            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            private float time;
            private MinMaxCurve count;

            public Burst(float time, short count)
            {
                this.time = time;
                this.count = count;
            }
        }

        public class MainModule
        {
            public float duration = 5f;
            public bool loop = true;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxGradient startColor = Color.white;
            public MinMaxCurve gravityModifier = 0f;
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
            public int maxParticles = 1000;
        }

        public class EmissionModule
        {
            private Burst[] bursts = new Burst[0];

            public MinMaxCurve rateOverTime = 10f;

            public void SetBursts(Burst[] bursts) => this.bursts = (Burst[])bursts.Clone();
        }

        public class ShapeModule
        {
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f;
            public float angle = 25f;
            public Vector3 rotation;
        }

        public class ColorOverLifetimeModule
        {
            public bool enabled;
            public MinMaxGradient color = Color.white;
        }

        public class SizeOverLifetimeModule
        {
            public bool enabled;
            public MinMaxCurve size = 1f;
        }

        public class RotationOverLifetimeModule
        {
            public bool enabled;
            public MinMaxCurve z = 0f;
        }

        public class NoiseModule
        {
            public bool enabled;
            public MinMaxCurve strength = 1f;
            public float frequency = 0.5f;
            public MinMaxCurve scrollSpeed = 0f;
            public bool damping = true;
        }

        private MainModule mainModule = new MainModule();
        private EmissionModule emissionModule = new EmissionModule();
        private ShapeModule shapeModule = new ShapeModule();
        private ColorOverLifetimeModule colorModule = new ColorOverLifetimeModule();
        private SizeOverLifetimeModule sizeModule = new SizeOverLifetimeModule();
        private RotationOverLifetimeModule rotationModule = new RotationOverLifetimeModule();
        private NoiseModule noiseModule = new NoiseModule();

        public MainModule main => mainModule;
        public EmissionModule emission => emissionModule;
        public ShapeModule shape => shapeModule;
        public ColorOverLifetimeModule colorOverLifetime => colorModule;
        public SizeOverLifetimeModule sizeOverLifetime => sizeModule;
        public RotationOverLifetimeModule rotationOverLifetime => rotationModule;
        public NoiseModule noise => noiseModule;

        internal override void OnAdded()
        {
            if (gameObject.GetComponent<ParticleSystemRenderer>() == null) gameObject.AddComponent<ParticleSystemRenderer>();
        }

        // Nothing is simulated: playing and stopping change nothing here.
        // Plays from the start, as Unity's play-on-awake does; nothing is simulated.
        internal bool playing = true;

        public void Play(bool withChildren = true)
        {
            playing = true;
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            playing = false;
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public Mesh mesh { get; set; }
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
    }

    public class Animation : Behaviour
    {
        /// <summary>
        /// Always reports success and plays nothing, while Unity's Play returns false when there is
        /// no default clip to play.
        /// </summary>
        public bool Play() => true;
    }
}
