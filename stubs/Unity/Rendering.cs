// Stand-in for the Unity engine's rendering, audio, animation and physics components: values are kept,
// nothing is drawn or played, and physics is not solved (bodies and colliders hold their values).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum ForceMode { Force, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum SimulationMode { FixedUpdate, Update, Script }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();
        /// <summary>
        /// When no active camera is tagged MainCamera this falls back to any active camera, whereas
        /// Unity returns null.
        /// </summary>
        public static Camera main => cameras.FirstOrDefault(c => c && c.isActiveAndEnabled && c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault(c => c && c.isActiveAndEnabled);
        public static Camera[] allCameras => cameras.Where(c => c && c.isActiveAndEnabled).ToArray();
        void Awake() => cameras.Add(this);
        void OnDestroy() => cameras.Remove(this);

        public int cullingMask { get; set; } = -1;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float aspect { get; set; } = 16f / 9f;
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var local = transform.InverseTransformPoint(p);
            float scale = orthographic ? Screen.height / (2f * orthographicSize) : Screen.height / (2f * Math.Max(0.01f, local.z) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad));
            return new Vector3(Screen.width / 2f + local.x * scale, Screen.height / 2f + local.y * scale, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            float z = Math.Max(0.01f, s.z);
            float scale = orthographic ? Screen.height / (2f * orthographicSize) : Screen.height / (2f * z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad));
            return transform.TransformPoint(new Vector3((s.x - Screen.width / 2f) / scale, (s.y - Screen.height / 2f) / scale, s.z));
        }
        public Ray ScreenPointToRay(Vector3 s)
        {
            var far = ScreenToWorldPoint(new Vector3(s.x, s.y, 1f));
            return orthographic ? new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, 0f)), transform.forward) : new Ray(transform.position, far - transform.position);
        }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component { }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name) { if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1; return id; }
        /// <summary>
        /// Any name yields a new Shader here, unlike Unity, which returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Texture : Object
    {
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color32[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; pixels = new Color32[width * height]; }
        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
        public void Apply() { }
    }

    public sealed class RenderTexture : Texture { public RenderTexture(int w, int h, int depth) { width = w; height = h; } }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture?.name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly Dictionary<int, object> idProps = new Dictionary<int, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; CopyPropertiesFromMaterial(source); name = source.name; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public int renderQueue { get; set; } = 2000;
        public void CopyPropertiesFromMaterial(Material m) { foreach (var p in m.props) props[p.Key] = p.Value; foreach (var p in m.idProps) idProps[p.Key] = p.Value; }
        /// <summary>
        /// The answer does not depend on the shader: _Color and _MainTex always count, and other
        /// names count only once set. Unity asks the material's shader.
        /// </summary>
        public bool HasProperty(string name) => props.ContainsKey(name) || name == "_Color" || name == "_MainTex";
        public bool HasProperty(int id) => idProps.ContainsKey(id);
        public float GetFloat(string name) => props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public float GetFloat(int id) => idProps.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void SetFloat(string name, float v) => props[name] = v;
        public void SetFloat(int id, float v) => idProps[id] = v;
        public int GetInt(string name) => props.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetInt(string name, int v) => props[name] = v;
        public Color GetColor(string name) => props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public Color GetColor(int id) => idProps.TryGetValue(id, out var v) && v is Color c ? c : Color.white;
        public void SetColor(string name, Color c) => props[name] = c;
        public void SetColor(int id, Color c) => idProps[id] = c;
        public Texture GetTexture(string name) => props.TryGetValue(name, out var v) ? v as Texture : null;
        public void SetTexture(string name, Texture t) => props[name] = t;
        public Vector2 GetTextureOffset(int id) => idProps.TryGetValue(id, out var v) && v is Vector2 o ? o : Vector2.zero;
        public Vector2 GetTextureOffset(string name) => props.TryGetValue(name + "_ST", out var v) && v is Vector2 o ? o : Vector2.zero;
        public void SetTextureOffset(int id, Vector2 o) => idProps[id] = o;
        public void SetTextureOffset(string name, Vector2 o) => props[name + "_ST"] = o;
    }

    public class Renderer : Component
    {
        Material mat;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => mat; set => mat = value; }
        /// <summary>
        /// Reading material hands back the shared instance itself, unlike Unity, which first gives
        /// the renderer its own copy of the shared material.
        /// </summary>
        public Material material { get => mat ??= new Material((Shader)null); set => mat = value; }
        /// <summary>
        /// Only one material is kept, so the array always has one element, whereas Unity keeps
        /// every material slot.
        /// </summary>
        public Material[] materials { get => new[] { material }; set => mat = value.FirstOrDefault(); }
        public int sortingOrder { get; set; }
        /// <summary>
        /// The box is the object's position sized by its lossy scale, not the mesh or sprite bounds
        /// that Unity reports.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }
    public sealed class MeshRenderer : Renderer { }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPositions(Vector3[] positions) { points = (Vector3[])positions.Clone(); }
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Play(bool withChildren) => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Stop(bool withChildren) => isPlaying = false;
        public void Stop(bool withChildren, ParticleSystemStopBehavior behavior) => isPlaying = false;
        public void Clear() { }
    }

    public sealed class Animator : Behaviour
    {
        /// <summary>The last state asked for (nothing is animated).</summary>
        public string CurrentState { get; private set; }
        public float speed { get; set; } = 1f;
        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => CurrentState = stateName;
        public void CrossFade(string stateName, float duration) => CurrentState = stateName;
        public void CrossFadeInFixedTime(string stateName, float duration) => CurrentState = stateName;
        public void CrossFadeInFixedTime(string stateName, float duration, int layer) => CurrentState = stateName;
        public void SetFloat(string name, float v) { }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = lengthSamples / (float)Math.Max(1, frequency) };
    }

    /// <summary>Keeps its values; a clip "plays" for its length on the frame clock, and nothing is heard.</summary>
    public sealed class AudioSource : Behaviour
    {
        float playingUntil = -1f;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float time { get; set; }
        /// <summary>The clips played, for tests to read (stand-in only).</summary>
        public readonly List<AudioClip> Played = new List<AudioClip>();
        public bool isPlaying => clip != null && (loop ? playingUntil >= 0f : Time.time < playingUntil);
        public void Play() { if (clip == null) return; Played.Add(clip); playingUntil = Time.time + clip.length / Math.Max(0.01f, Math.Abs(pitch)); }
        public void Stop() => playingUntil = -1f;
        public void Pause() => playingUntil = -1f;
        public void PlayOneShot(AudioClip c) => PlayOneShot(c, 1f);
        public void PlayOneShot(AudioClip c, float volumeScale) { if (c != null) Played.Add(c); }
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 velocity { get => linearVelocity; set => linearVelocity = value; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            // Velocity changes at once, and nothing ever moves the body because Simulate does
            // nothing. Unity applies the force at the next physics step and integrates position.
            linearVelocity += mode == ForceMode.Impulse ? force / mass : mode == ForceMode.VelocityChange ? force : force * Time.fixedDeltaTime / (mode == ForceMode.Acceleration ? 1f : mass);
        }
        public void Sleep() { linearVelocity = Vector3.zero; angularVelocity = Vector3.zero; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
    }
    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// Only the x scale sizes the sphere, whereas Unity scales the radius by the largest
        /// absolute axis.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * 2f * radius * transform.lossyScale.x);
    }

    public class Collision
    {
        public Collider collider { get; set; }
        public Vector3 relativeVelocity { get; set; }
        public GameObject gameObject => collider?.gameObject;
        public Transform transform => collider?.transform;
    }

    /// <summary>No physics is solved: queries answer from the colliders' bounds, Simulate does nothing.</summary>
    public static class Physics
    {
        public static SimulationMode simulationMode { get; set; }
        /// <summary>
        /// Does nothing here, unlike Unity, where it advances the physics world by the step.
        /// </summary>
        public static void Simulate(float step) { }
        public static void SyncTransforms() { }
        public static Collider[] OverlapSphere(Vector3 position, float radius)
            => Object.FindObjectsByType<Collider>(FindObjectsSortMode.None)
                     .Where(c => c.enabled && (Vector3.Max(c.bounds.min, Vector3.Min(position, c.bounds.max)) - position).sqrMagnitude <= radius * radius).ToArray();
        /// <summary>
        /// The layer mask is ignored, as in the other overloads that take one; Unity keeps only
        /// colliders on the masked layers.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) => OverlapSphere(position, radius);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity) => SphereCast(ray, 0f, out hit, maxDistance);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) => Raycast(ray, out hit, maxDistance);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity) => Raycast(new Ray(origin, direction), out hit, maxDistance);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hit, float maxDistance = float.PositiveInfinity)
        {
            hit = default;
            float best = maxDistance;
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                // Triggers are always skipped here, whereas by default Unity's queries hit them.
                if (!c.enabled || c.isTrigger) continue;
                var b = c.bounds; b.extents += Vector3.one * radius;
                if (!IntersectRay(b, ray, out float d) || d > best) continue;
                best = d;
                // The normal always faces back along the ray, rather than being the surface normal
                // that Unity gives.
                hit = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d), normal = -ray.direction };
            }
            return hit.collider != null;
        }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hit, float maxDistance, int layerMask) => SphereCast(ray, radius, out hit, maxDistance);

        static bool IntersectRay(Bounds b, Ray r, out float dist)
        {
            // Because tmin starts at zero, a ray that starts inside a box hits it at distance 0,
            // whereas Unity does not report colliders that contain the ray's origin.
            float tmin = 0f, tmax = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float o = r.origin[i], d = r.direction[i], lo = b.min[i], hi = b.max[i];
                if (Math.Abs(d) < 1e-8f) { if (o < lo || o > hi) { dist = 0; return false; } continue; }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                tmin = Math.Max(tmin, Math.Min(t1, t2)); tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            dist = tmin;
            return tmax >= tmin;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 a, Vector3 b) { }
    }

    public sealed class GUIStyleState { public Color textColor { get; set; } }
    public sealed class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; alignment = other.alignment; wordWrap = other.wordWrap; normal = new GUIStyleState { textColor = other.normal.textColor }; }
        public int fontSize { get; set; } = 12;
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public Vector2 CalcSize(GUIContent content) => new Vector2((content.text?.Length ?? 0) * fontSize * 0.6f, fontSize * 1.2f);
    }
    public sealed class GUIContent { public string text; public GUIContent(string text) => this.text = text; }
    public sealed class GUISkin { public GUIStyle box { get; set; } = new GUIStyle(); public GUIStyle label { get; set; } = new GUIStyle(); }
    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static void Box(Rect r, string text) { }
        public static void Box(Rect r, string text, GUIStyle style) { }
        public static void Label(Rect r, string text) { }
        public static void Label(Rect r, string text, GUIStyle style) { }
    }
    public static class GUIUtility { public static string systemCopyBuffer { get; set; } = ""; }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Any name is accepted and true is returned, whereas Unity returns false for a parameter
        /// the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
