// Stand-in for the Unity engine: the objects and their messages, transforms, math, assets,
// rendering components and UI that the plug-in calls. It draws nothing; Engine.Frame runs a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        [NonSerialized] private bool destroyed;
        [NonSerialized] private string objectName = "";
        public Object() { Live.Add(this); }
        public virtual string name { get => objectName; set => objectName = value; }
        // Unity's rule: a destroyed object equals null.
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Destroy here removes the object at once, so OnDisable and OnDestroy run before it
        /// returns. Unity defers destruction to the end of the current frame.
        /// </summary>
        public static void Destroy(Object o) => DestroyImmediate(o);
        public static void DestroyImmediate(Object o) { if (o) o.Dispose(); }
        internal virtual void Dispose() { Live.Remove(this); destroyed = true; }
        public static T Instantiate<T>(T original, Transform parent = null) where T : Object => (T)Cloner.Clone(original, parent);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        public GameObject(string name = "GameObject", params Type[] types)
        {
            this.name = name;
            transform = (Transform)AddComponent(types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in types) if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // The primitive gets a bare Collider, a MeshRenderer and a fresh Material, but no
            // MeshFilter or mesh. Unity's sphere carries a SphereCollider, a MeshFilter with the
            // sphere mesh, and the default material.
            var primitive = new GameObject(type.ToString(), typeof(Collider), typeof(MeshRenderer));
            primitive.GetComponent<Renderer>().sharedMaterial = new Material();
            return primitive;
        }
        public Component AddComponent(Type type)
        {
            // Adding a behaviour to an active object sends it Awake only. Unlike Unity, this stub
            // never sends OnEnable, here or anywhere else.
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this; components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy) behaviour.Wake();
            return component;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            void Walk(Transform node) { if (!includeInactive && !node.gameObject.activeInHierarchy) return; found.AddRange(node.gameObject.components.OfType<T>()); foreach (var child in node.children) Walk(child); }
            Walk(transform);
            return found.ToArray();
        }
        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            // Deactivating sends OnDisable even to behaviours whose enabled is false. Activating
            // only wakes behaviours that were never awoken, and sends no OnEnable. Unity skips
            // disabled behaviours and sends OnEnable on activation.
            var disabled = value ? Array.Empty<MonoBehaviour>() : GetComponentsInChildren<MonoBehaviour>();
            activeSelf = value;
            foreach (var behaviour in disabled) behaviour.Send("OnDisable");
            Engine.Wake(this);
        }
        internal override void Dispose()
        {
            transform.parent?.children.Remove(transform);
            foreach (var child in transform.children.ToArray()) child.gameObject.Dispose();
            foreach (var component in components.ToArray()) component.Dispose();
            base.Dispose();
        }
    }

    public class Component : Object
    {
        [NonSerialized] private GameObject owner;
        public GameObject gameObject { get => owner; internal set => owner = value; }
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(string type) => owner.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        internal override void Dispose() { owner.components.Remove(this); base.Dispose(); }
    }

    /// <summary>
    /// enabled is a plain field, so changing it sends no OnEnable or OnDisable, as Unity's property
    /// does.
    /// </summary>
    public class Behaviour : Component { public bool enabled = true; }

    /// <summary>Messages are the subclass's own private methods, found by name as Unity does.</summary>
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        [NonSerialized] internal bool awoken, started;
        internal void Wake() { awoken = true; Send("Awake"); }
        internal void Send(string message)
        {
            if (!Messages.TryGetValue((GetType(), message), out var method))
                for (var type = GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                    Messages[(GetType(), message)] = method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            // As in Unity, a message that throws is logged and the frame goes on.
            try { method?.Invoke(this, null); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
        }
        internal override void Dispose()
        {
            if (awoken) { if (enabled && gameObject.activeInHierarchy) Send("OnDisable"); Send("OnDestroy"); }
            base.Dispose();
        }
    }

    /// <summary>The host's part: runs frames as the engine's player loop does.</summary>
    public static class Engine
    {
        public static readonly Vector3 Gravity = new Vector3(0, -9.81f, 0);
        internal static void Wake(GameObject root) { foreach (var behaviour in root.GetComponentsInChildren<MonoBehaviour>()) if (behaviour && !behaviour.awoken) behaviour.Wake(); }
        /// <summary>Advances the clocks, runs Start and Update, then moves the rigidbodies.</summary>
        public static void Frame(float deltaTime = 1f / 30)
        {
            Time.deltaTime = deltaTime; Time.timeAsDouble += deltaTime;
            foreach (var behaviour in Object.Live.OfType<MonoBehaviour>().ToArray())
            {
                if (!behaviour || !behaviour.enabled || !behaviour.gameObject.activeInHierarchy) continue;
                if (!behaviour.started) { behaviour.started = true; behaviour.Send("Start"); }
                if (behaviour) behaviour.Send("Update");
            }
            // Bodies move once per frame, by the frame's deltaTime, after every Update, and
            // nothing collides. Unity steps physics at a fixed timestep ahead of Update.
            foreach (var body in Object.Live.OfType<Rigidbody>().ToArray()) if (body && body.gameObject.activeInHierarchy) body.Move(deltaTime);
        }
        public static void Run(float seconds) { for (float t = 0; t < seconds; t += 1f / 30) Frame(); }
    }

    /// <summary>Instantiate: copies the hierarchy, its serialized data deep, and points references into it at the copy.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent)
        {
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = Shell(source, map);
            foreach (var pair in map) if (pair.Key is Component component) CopyFields(component, pair.Value, map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            return map[original];
        }
        private static GameObject Shell(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform.GetType()) { activeSelf = false };
            map[source] = copy; map[source.transform] = copy.transform;
            foreach (var component in source.components) if (!(component is Transform)) map[component] = copy.AddComponent(component.GetType());
            foreach (var child in source.transform.children) Shell(child.gameObject, map).transform.SetParent(copy.transform, false);
            copy.activeSelf = source.activeSelf;
            return copy;
        }
        // Engine components keep all their state; game and plug-in ones their public fields.
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            bool engine = from.GetType().Namespace?.StartsWith("UnityEngine") == true || from.GetType().Namespace == "TMPro";
            for (var type = from.GetType(); type != typeof(Object) && type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsNotSerialized && (field.IsPublic || engine || !(from is Component))) field.SetValue(to, Copy(field.GetValue(from), map));
        }
        private static object Copy(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Array array) { var copy = (Array)array.Clone(); for (int i = 0; i < copy.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i); return copy; }
            var type = value?.GetType();
            // A field that holds a non-serializable class or a delegate ends up sharing the
            // original's instance. Unity does not serialize such fields, so its clone keeps the
            // value from its own initializer.
            if (type == null || !type.IsClass || !type.IsSerializable || type == typeof(string) || value is Delegate) return value;
            var clone = RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, clone, map);
            return clone;
        }
    }

    public class Transform : Component
    {
        [NonSerialized] private Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Transform parent => parentTransform;
        /// <summary>
        /// With worldPositionStays, only position and rotation are kept, not world scale. Unity
        /// also adjusts localScale to keep it.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Vector3 position = this.position; Quaternion rotation = this.rotation;
            parentTransform?.children.Remove(this);
            parentTransform = parent; parent?.children.Add(this);
            if (worldPositionStays) { this.position = position; this.rotation = rotation; }
            Engine.Wake(gameObject);
        }
        public Matrix4x4 localToWorldMatrix => parent ? parent.localToWorldMatrix * Matrix4x4.TRS(localPosition, localRotation, localScale) : Matrix4x4.TRS(localPosition, localRotation, localScale);
        public Vector3 position
        {
            get => parent ? parent.localToWorldMatrix.MultiplyPoint3x4(localPosition) : localPosition;
            set => localPosition = parent ? parent.localToWorldMatrix.inverse.MultiplyPoint3x4(value) : value;
        }
        public Quaternion rotation
        {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
    }

    /// <summary>
    /// These are plain fields: setting anchors, offsets or size moves nothing, and none is derived
    /// from the others, unlike Unity's RectTransform.
    /// </summary>
    public class RectTransform : Transform { public Vector2 pivot, anchorMin, anchorMax, anchoredPosition, sizeDelta, offsetMin, offsetMax; }

    [Serializable]
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => default;
        public static Vector2 one => new Vector2(1, 1);
        public float sqrMagnitude => x * x + y * y;
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    [Serializable]
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }
        internal N.Vector3 Numerics => new N.Vector3(x, y, z);
        public static Vector3 zero => default;
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(N.Vector3.Cross(a.Numerics, b.Numerics));
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 delta = target - current; float distance = delta.magnitude;
            return distance <= maxDistanceDelta || distance == 0 ? target : current + delta / distance * maxDistanceDelta;
        }
        public static Vector3 ClampMagnitude(Vector3 v, float maxLength) => v.sqrMagnitude > maxLength * maxLength ? v.normalized * maxLength : v;
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    [Serializable]
    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        private Quaternion(N.Quaternion q) : this(q.X, q.Y, q.Z, q.W) { }
        private N.Quaternion Numerics => new N.Quaternion(x, y, z, w);
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
        /// <summary>Applies z, then x, then y, as Unity does.</summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
        public static Quaternion Inverse(Quaternion q) => new Quaternion(N.Quaternion.Inverse(q.Numerics));
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.Numerics * b.Numerics);
        public static Vector3 operator *(Quaternion q, Vector3 v) => new Vector3(N.Vector3.Transform(v.Numerics, q.Numerics));
        public static float Angle(Quaternion a, Quaternion b) => MathF.Acos(Math.Min(Math.Abs(N.Quaternion.Dot(a.Numerics, b.Numerics)), 1)) * 2 * Mathf.Rad2Deg;
        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            return angle < 1e-3f ? to : new Quaternion(N.Quaternion.Slerp(from.Numerics, to.Numerics, Math.Min(1, maxDegreesDelta / angle)));
        }
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized, r = Vector3.Cross(upwards, f).normalized;
            if (f.sqrMagnitude == 0) return identity;
            if (r.sqrMagnitude == 0) r = Vector3.right;
            Vector3 u = Vector3.Cross(f, r);
            return new Quaternion(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, 0, 0, 0, 1)));
        }
        public Vector3 eulerAngles
        {
            get
            {
                Vector3 f = this * Vector3.forward, r = this * Vector3.right, u = this * Vector3.up;
                float Degrees(float radians) => (radians * Mathf.Rad2Deg + 360) % 360;
                return new Vector3(Degrees(MathF.Asin(Math.Clamp(-f.y, -1, 1))), Degrees(MathF.Atan2(f.x, f.z)), Degrees(MathF.Atan2(r.y, u.y)));
            }
        }
    }

    /// <summary>Unity's column-vector matrix, kept as its System.Numerics transpose.</summary>
    [Serializable]
    public struct Matrix4x4
    {
        private N.Matrix4x4 m;
        public static Matrix4x4 TRS(Vector3 t, Quaternion r, Vector3 s) => new Matrix4x4 { m = N.Matrix4x4.CreateScale(s.Numerics) * N.Matrix4x4.CreateFromQuaternion(new N.Quaternion(r.x, r.y, r.z, r.w)) * N.Matrix4x4.CreateTranslation(t.Numerics) };
        public Matrix4x4 inverse { get { N.Matrix4x4.Invert(m, out var result); return new Matrix4x4 { m = result }; } }
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4 { m = b.m * a.m };
        public Vector3 MultiplyPoint3x4(Vector3 point) => new Vector3(N.Vector3.Transform(point.Numerics, m));
    }

    public static class Mathf
    {
        public const float PI = MathF.PI, Deg2Rad = PI / 180, Rad2Deg = 180 / PI;
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Exp(float f) => MathF.Exp(f);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0, 1);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Round(float f) => MathF.Round(f);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
    }

    public static class Time
    {
        public static double timeAsDouble { get; internal set; }
        public static float time => (float)timeAsDouble;
        public static float deltaTime { get; internal set; }
    }

    [Serializable]
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color clear => new Color(0, 0, 0, 0);
    }

    [Serializable] public struct Rect { public float x, y, width, height; public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; } }
    [Serializable] public struct Bounds { public Vector3 center, size; public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; } }
    [Serializable] public struct BoneWeight { public int boneIndex0, boneIndex1; public float weight0, weight1; }
    public enum PrimitiveType { Sphere }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum SkinQuality { Auto, Bone1, Bone2, Bone4 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public sealed class Mesh : Object
    {
        public Rendering.IndexFormat indexFormat;
        /// <summary>
        /// Reading an array returns the mesh's own array, not a copy as in Unity. Nothing checks
        /// triangle indices, and assigning triangles leaves bounds unchanged; only
        /// RecalculateBounds sets bounds, whereas Unity recalculates them when triangles are
        /// assigned.
        /// </summary>
        public Vector3[] vertices = Array.Empty<Vector3>(), normals;
        public Vector2[] uv;
        public int[] triangles;
        public BoneWeight[] boneWeights;
        public Matrix4x4[] bindposes;
        public Bounds bounds;
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (var v in vertices) { min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z)); max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z)); }
            bounds = new Bounds((min + max) / 2, max - min);
        }
        /// <summary>Tangents only serve shading, and nothing here draws.</summary>
        public void RecalculateTangents() { }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Texture mainTexture;
        internal Material() { }
        public Material(Material source) { name = source.name; mainTexture = source.mainTexture; colors = new Dictionary<string, Color>(source.colors); }
        public void SetColor(string property, Color color) => colors[property] = color;
    }

    public class Texture : Object { public int width { get; protected set; } public int height { get; protected set; } }

    public sealed class Texture2D : Texture
    {
        private static Texture2D white;
        private Color[] pixels;
        /// <summary>
        /// format and mipChain are ignored, while Unity's texture keeps the format it was given.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { Resize(width, height); }
        internal void Resize(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public static Texture2D whiteTexture { get { if (!white) { white = new Texture2D(4, 4, TextureFormat.RGBA32, false); white.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray()); } return white; } }
        /// <summary>
        /// An array of any length is accepted here; Unity rejects one whose length is not width
        /// times height.
        /// </summary>
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        /// <summary>Uploads to the graphics card, which the stand-in has none of.</summary>
        public void Apply() { }
    }

    public static class ImageConversion
    {
        /// <summary>Decodes a PNG or JPEG into the texture, which takes the image's size; false on bad data.</summary>
        public static bool LoadImage(Texture2D texture, byte[] data, bool markNonReadable = false)
        {
            // markNonReadable is ignored, so the pixels stay readable; Unity frees its readable
            // copy when it is true.
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            var pixels = new Color[image.Width * image.Height];
            // Unity's rows run bottom-up.
            for (int i = 0; i < pixels.Length; i++) { int at = ((image.Height - 1 - i / image.Width) * image.Width + i % image.Width) * 4; pixels[i] = new Color(image.Data[at] / 255f, image.Data[at + 1] / 255f, image.Data[at + 2] / 255f, image.Data[at + 3] / 255f); }
            texture.Resize(image.Width, image.Height); texture.SetPixels(pixels);
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// rect and pivot are ignored, so the sprite holds only its texture, while Unity's sprite
        /// keeps both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class Font : Object { }

    public static class Resources
    {
        private static Font legacy;
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
        public static T GetBuiltinResource<T>(string path) where T : Object => path == "LegacyRuntime.ttf" ? (legacy ? legacy : legacy = new Font { name = "LegacyRuntime" }) as T : null;
    }

    /// <summary>
    /// Always reports Vulkan, whereas Unity reports the graphics device actually in use.
    /// </summary>
    public static class SystemInfo { public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Vulkan; }

    public class Renderer : Component { public bool enabled = true; public Material sharedMaterial; public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On; }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones;
        public Transform rootBone;
        public SkinQuality quality;
        public Bounds localBounds;
        public bool updateWhenOffscreen;
    }
    public class Collider : Component { }
    public class AudioSource : Behaviour { }

    public class Rigidbody : Component
    {
        public bool useGravity = true;
        public Vector3 linearVelocity, angularVelocity;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        /// <summary>
        /// angularVelocity never turns the body here, while Unity rotates a body by it.
        /// </summary>
        internal void Move(float deltaTime) { if (useGravity) linearVelocity += Engine.Gravity * deltaTime; position += linearVelocity * deltaTime; }
    }

    public sealed class ParticleSystem : Component
    {
        [NonSerialized] private bool playing;
        /// <summary>
        /// playOnAwake is stored but never acted on, so a system plays only when Play is called,
        /// and loop changes nothing. In Unity, playOnAwake starts the system by itself.
        /// </summary>
        private bool playOnAwake = true, loop = true;
        private int maxParticles = 1000;
        public bool isPlaying => playing;
        /// <summary>Each setter writes through to its system, as Unity's modules do.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public bool playOnAwake { get => system.playOnAwake; set => system.playOnAwake = value; }
            public bool loop { get => system.loop; set => system.loop = value; }
            public int maxParticles { get => system.maxParticles; set => system.maxParticles = value; }
        }
        public MainModule main => new MainModule(this);
        private ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play(bool withChildren = true) { foreach (var system in Systems(withChildren)) system.playing = true; }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { foreach (var system in Systems(withChildren)) system.playing = false; }
        /// <summary>
        /// No particles exist, so IsAlive turns false as soon as Stop runs. In Unity, after
        /// StopEmitting it stays true until the particles already emitted have died.
        /// </summary>
        public bool IsAlive(bool withChildren = true) => Systems(withChildren).Any(system => system.playing);
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
    public enum ShadowCastingMode { Off, On }
    public enum GraphicsDeviceType { Null = 4, Vulkan = 21 }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (var call in calls.ToArray()) call(); }
    }
    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { public Color color = Color.white; public RectTransform rectTransform => (RectTransform)transform; }
    public class Image : Graphic { }
    public class Selectable : MonoBehaviour { public Graphic targetGraphic; }
    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }
    public class Slider : Selectable
    {
        public class SliderEvent : Events.UnityEvent<float> { }
        private float current;
        /// <summary>
        /// Changing minValue, maxValue or wholeNumbers leaves the current value as it is, while
        /// Unity's setters clamp and round it again.
        /// </summary>
        public float minValue, maxValue = 1;
        public bool wholeNumbers;
        public SliderEvent onValueChanged { get; } = new SliderEvent();
        /// <summary>Clamped, and rounded for whole numbers; a change calls onValueChanged.</summary>
        public float value
        {
            get => current;
            set { float next = Mathf.Clamp(wholeNumbers ? Mathf.Round(value) : value, minValue, maxValue); if (next == current) return; current = next; onValueChanged.Invoke(next); }
        }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Center }
    public class TMP_FontAsset : UnityEngine.Object
    {
        public UnityEngine.Font sourceFontFile { get; private set; }
        public static TMP_FontAsset CreateFontAsset(UnityEngine.Font font) => font ? new TMP_FontAsset { sourceFontFile = font, name = font.name + " SDF" } : null;
    }
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36;
        public TextAlignmentOptions alignment;
    }
    public class TextMeshProUGUI : TMP_Text { }
}
