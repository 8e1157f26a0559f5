// Stand-in for the game engine (UnityEngine and its modules): a plain host that lets the plug-in run; it is not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        bool destroyed;
        static readonly List<Object> destroyedThisFrame = new List<Object>();

        public virtual string name { get; set; }

        /// <summary>False for null and for a destroyed object.</summary>
        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a ? a : null, b ? b : null);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object => Copy(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Copy(original, parent, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Copy(original, null, (position, rotation));

        static T Copy<T>(T original, Transform parent, (Vector3, Quaternion)? placement) where T : Object
        {
            Object copy = original is GameObject gameObject ? GameObject.Clone(gameObject, parent, true, placement) : original.CloneObject();
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }

        /// <summary>
        /// Marks the object destroyed at once; a destroyed object or component leaves its parent,
        /// scene or object at the end of the frame, which in the stand-in comes when the engine
        /// ticks or the active scene changes.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject gameObject) gameObject.DestroyTree();
            else if (obj is Component component) component.gameObject.DestroyComponent(component);
            // The object reads as destroyed (false, and equal to null) at once, and its OnDestroy
            // has already been sent. Unity keeps the object alive until the end of the frame and
            // sends OnDestroy then.
            obj.destroyed = true;
            destroyedThisFrame.Add(obj);
        }

        internal static void EndFrame()
        {
            foreach (Object obj in destroyedThisFrame)
            {
                if (obj is GameObject gameObject) gameObject.transform.Detach();
                else if (obj is Component component) component.gameObject.components.Remove(component);
            }
            destroyedThisFrame.Clear();
        }

        internal Object CloneObject() => (Object)MemberwiseClone();
        internal void MarkDestroyed() => destroyed = true;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// No Awake or OnEnable is sent to the new object, whereas Unity sends both to a newly
        /// created ScriptableObject.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        /// <summary>The scene a root object belongs to; null for children and for prefabs.</summary>
        internal SceneData scene;
        bool active = true;
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            SceneManager.AddRoot(this);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        /// <summary>Active in a scene: its behaviours get Awake, OnEnable and OnDisable.</summary>
        internal bool live => activeInHierarchy && transform.root.gameObject.scene != null;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = Attach((Component)Activator.CreateInstance(type, true));
            if (live) component.Wake();
            return component;
        }

        Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T[] GetComponentsInChildren<T>() => Hierarchy(false).SelectMany(g => g.components.OfType<T>()).ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            if (!value) ForEachLive(c => c.Disable());
            active = value;
            if (value) ForEachLive(c => c.Wake());
        }

        /// <summary>This object and its children, leaving out inactive ones unless asked.</summary>
        internal IEnumerable<GameObject> Hierarchy(bool includeInactive)
        {
            if (!includeInactive && !active) yield break;
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject gameObject in child.gameObject.Hierarchy(includeInactive))
                    yield return gameObject;
        }

        void ForEachLive(Action<Component> action)
        {
            if (live) foreach (Component component in Hierarchy(false).SelectMany(g => g.components).ToList()) action(component);
        }

        internal void DestroyComponent(Component component)
        {
            if (live) component.Disable();
            if (component.awake) component.Send("OnDestroy");
        }

        internal void DestroyTree()
        {
            ForEachLive(c => c.Disable());
            foreach (GameObject gameObject in Hierarchy(true).ToList())
            {
                foreach (Component component in gameObject.components.ToList())
                {
                    if (component.awake) component.Send("OnDestroy");
                    component.MarkDestroyed();
                }
                gameObject.MarkDestroyed();
            }
        }

        /// <summary>
        /// Copies the object, its components (field by field, references inside the copied
        /// hierarchy pointing at the copies) and its children. A live copy then gets Awake and
        /// OnEnable; a prefab copy stays in no scene.
        /// </summary>
        internal static GameObject Clone(GameObject original, Transform parent, bool live, (Vector3, Quaternion)? placement = null)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, map);
            if (parent) copy.transform.SetParent(parent);
            if (!live) SceneManager.RemoveRoot(copy);
            if (placement.HasValue) (copy.transform.position, copy.transform.rotation) = placement.Value;
            foreach (Object component in map.Values.OfType<Component>()) CopyFields(component, map);
            if (copy.live) copy.ForEachLive(c => c.Wake());
            return copy;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.active = original.active;
            copy.layer = original.layer;
            original.transform.CopyTo(copy.transform);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component component in original.components.Skip(1))
            {
                // The copy takes every field as it is, private and unserialized ones too, whereas
                // Unity copies only serialized fields and leaves the rest at their initial values.
                Component componentCopy = copy.Attach((Component)component.CloneObject());
                componentCopy.awake = false;
                map[component] = componentCopy;
            }
            foreach (Transform child in original.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        static void CopyFields(Object copy, Dictionary<Object, Object> map)
        {
            for (Type type = copy.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(copy);
                    if (value is Delegate) field.SetValue(copy, null);
                    else if (value is Array array) field.SetValue(copy, array.Clone());
                    else if (value is IList && field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>)) field.SetValue(copy, Activator.CreateInstance(field.FieldType, value));
                    else if (value is Object obj && map.TryGetValue(obj, out Object mapped)) field.SetValue(copy, mapped);
                }
            }
        }
    }

    public class Component : Object
    {
        internal bool awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        internal void Wake()
        {
            if (!this) return;
            if (!awake)
            {
                awake = true;
                Send("Awake");
            }
            if (this && (!(this is Behaviour behaviour) || behaviour.enabled)) Send("OnEnable");
        }

        internal void Disable()
        {
            if (awake && (!(this is Behaviour behaviour) || behaviour.enabled)) Send("OnDisable");
        }

        /// <summary>Calls the engine message of that name, as the engine does, whatever its access.</summary>
        internal void Send(string message)
        {
            for (Type type = GetType(); type != typeof(Component); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                return;
            }
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        /// <summary>
        /// Each transform keeps its own rotation, not combined with its parents'. In Unity,
        /// rotation is the world rotation built from localRotation up the hierarchy.
        /// </summary>
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentTransform;
        public Transform root => parentTransform ? parentTransform.root : this;
        public int childCount => children.Count;
        public Vector3 up => rotation * Vector3.up;

        /// <summary>
        /// Only the parent's position is added; the parent's rotation and scale are not applied.
        /// Unity's world position goes through the whole parent transform.
        /// </summary>
        public Vector3 position
        {
            get => parentTransform ? parentTransform.position + localPosition : localPosition;
            set => localPosition = parentTransform ? value - parentTransform.position : value;
        }

        public Transform GetChild(int index) => children[index];

        /// <summary>Finds a descendant by a '/' separated path of names.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string name in path.Split('/'))
            {
                current = current.children.FirstOrDefault(child => child.name == name);
                if (!current) return null;
            }
            return current;
        }

        /// <summary>
        /// localPosition is kept, so the world position shifts with the new parent, whereas Unity's
        /// SetParent keeps the world position by default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            Detach();
            parentTransform = newParent;
            if (newParent) newParent.children.Add(this);
            else SceneManager.AddRoot(gameObject);
        }

        internal void Detach()
        {
            if (parentTransform) parentTransform.children.Remove(this);
            else SceneManager.RemoveRoot(gameObject);
            parentTransform = null;
        }

        internal void CopyTo(Transform copy)
        {
            copy.localPosition = localPosition;
            copy.rotation = rotation;
            copy.localScale = localScale;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 offsetMin;
        public Vector2 offsetMax;
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                if (!value && gameObject.live) Disable();
                isEnabled = value;
                if (value && awake && gameObject.live) Send("OnEnable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the coroutine to its end at once.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The whole coroutine runs before this returns: each yield goes on at once and a
            // yielded IEnumerator runs in place. Unity runs a coroutine to its first yield and
            // resumes it on later frames, so waits such as WaitForEndOfFrame take no time here.
            RunToEnd(routine);
            return new Coroutine();
        }

        public Coroutine StartCoroutine(string methodName, object value) =>
            StartCoroutine((IEnumerator)GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, new[] { value }));

        /// <summary>Nothing is ever invoked later in the stand-in, so there is nothing to cancel.</summary>
        public void CancelInvoke(string methodName) { }

        internal static void RunToEnd(IEnumerator routine)
        {
            while (routine.MoveNext())
                if (routine.Current is IEnumerator inner) RunToEnd(inner);
        }

        /// <summary>
        /// Stand-in only: one step of the engine's loop, sending the message (such as
        /// "FixedUpdate") to every live, enabled behaviour of the active scene.
        /// </summary>
        public static void Tick(string message)
        {
            EndFrame();
            foreach (MonoBehaviour behaviour in SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(g => g.Hierarchy(false))
                .SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
            {
                if (behaviour && behaviour.enabled) behaviour.Send(message);
            }
        }
    }

    public class Coroutine { }

    public class WaitForEndOfFrame { }

    public class Sprite : Object { }

    public class Texture : Object { }

    /// <summary>A renderer's material: the stand-in draws nothing, so its shader properties are not kept.</summary>
    public class Material : Object
    {
        public Texture mainTexture;
        public void SetColor(string propertyName, Color value) { }
        public void SetFloat(string propertyName, float value) { }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials;
    }

    public class Collider : Behaviour
    {
        public bool isTrigger;
    }

    public class AssetBundle : Object
    {
        /// <summary>A bundle where the file exists, null where it does not.</summary>
        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null;

        /// <summary>The stand-in reads no bundle format, so a bundle holds no assets.</summary>
        public T LoadAsset<T>(string name) where T : Object => null;
    }

    /// <summary>The game's assets by path: the stand-in has none, so each path gives one blank asset, the same each time.</summary>
    internal static class BlankAssets
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        internal static T Get<T>(string path) where T : Object
        {
            if (!assets.TryGetValue(path, out Object asset))
            {
                string name = Path.GetFileNameWithoutExtension(path);
                if (typeof(T) == typeof(GameObject))
                {
                    var prefab = new GameObject(name);
                    SceneManager.RemoveRoot(prefab);
                    asset = prefab;
                }
                else
                {
                    asset = (Object)Activator.CreateInstance(typeof(T), true);
                    asset.name = name;
                }
                assets[path] = asset;
            }
            return (T)asset;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public float sqrMagnitude => Dot(this, this);
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal)
        {
            float sqrMagnitude = planeNormal.sqrMagnitude;
            return sqrMagnitude < 1e-10f ? vector : vector - planeNormal * (Dot(vector, planeNormal) / sqrMagnitude);
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            var axis = new Vector3(rotation.x, rotation.y, rotation.z);
            return 2f * Vector3.Dot(axis, point) * axis + (rotation.w * rotation.w - axis.sqrMagnitude) * point + 2f * rotation.w * Vector3.Cross(axis, point);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

        /// <summary>Moves current toward target as a critically damped spring taking about smoothTime.</summary>
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime)
        {
            // Neither a maximum speed nor Unity's check against overshooting is applied, so the
            // result can pass the target where Unity's would stop at it.
            float omega = 2f / Max(0.0001f, smoothTime);
            float x = omega * Time.deltaTime;
            float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float change = current - target;
            float temp = (currentVelocity + omega * change) * Time.deltaTime;
            currentVelocity = (currentVelocity - omega * temp) * exp;
            return target + (change + temp) * exp;
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static Vector3 onUnitSphere
        {
            get
            {
                // The point is taken in a cube and then normalized, so directions toward the
                // cube's corners come up more often. Unity spreads its points evenly over the
                // sphere.
                var point = new Vector3((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f);
                return point.sqrMagnitude > 1e-6f ? point.normalized : Vector3.up;
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// This stays at 0.02 unless code sets it, whereas in Unity it is the time the last frame
        /// took, or fixedDeltaTime inside FixedUpdate.
        /// </summary>
        public static float deltaTime = 0.02f;
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}

namespace UnityEngine.SceneManagement
{
    internal class SceneData
    {
        public string name;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        internal SceneData data;

        public string name => data.name;
        public GameObject[] GetRootGameObjects() => data.roots.ToArray();
    }

    public static class SceneManager
    {
        static SceneData active = new SceneData { name = "" };

        public static event Events.UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene CreateScene(string sceneName) => new Scene { data = new SceneData { name = sceneName } };
        public static Scene GetActiveScene() => new Scene { data = active };

        public static bool SetActiveScene(Scene scene)
        {
            // Any scene is accepted and true is returned, with pending destructions finished
            // first, whereas Unity returns false for a scene that is not loaded.
            Object.EndFrame();
            Scene oldScene = GetActiveScene();
            active = scene.data;
            activeSceneChanged?.Invoke(oldScene, scene);
            return true;
        }

        public static void MoveGameObjectToScene(GameObject gameObject, Scene scene)
        {
            RemoveRoot(gameObject);
            gameObject.scene = scene.data;
            scene.data.roots.Add(gameObject);
        }

        /// <summary>New objects with no parent are roots of the active scene.</summary>
        internal static void AddRoot(GameObject gameObject) => MoveGameObjectToScene(gameObject, GetActiveScene());

        internal static void RemoveRoot(GameObject gameObject)
        {
            gameObject.scene?.roots.Remove(gameObject);
            gameObject.scene = null;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : Behaviour
    {
        public bool childForceExpandHeight = true;
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public static class Addressables
    {
        /// <summary>
        /// Any key gives a blank asset named after it, whereas Addressables fails to load a key
        /// that names no asset.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object => new AsyncOperationHandle<T>(BlankAssets.Get<T>(key.ToString()));
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        readonly T result;

        internal AsyncOperationHandle(T result) => this.result = result;

        /// <summary>The stand-in's loads are finished when they start.</summary>
        public T WaitForCompletion() => result;
    }
}

namespace UnityEngine.Rendering
{
    public class GraphicsSettings { }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : Behaviour
    {
        public bool isGlobal;
        public float priority;
        public float weight;
        public PostProcessProfile sharedProfile;
        /// <summary>
        /// This is a plain field, so reading it copies nothing. In the post-processing package,
        /// reading profile gives the volume its own copy of sharedProfile.
        /// </summary>
        public PostProcessProfile profile;
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.OfType<T>().FirstOrDefault();
            return outSetting;
        }
    }

    public class PostProcessEffectSettings : ScriptableObject { }

    public class ParameterOverride<T>
    {
        public bool overrideState;
        public T value;
    }

    public class FloatParameter : ParameterOverride<float> { }

    public class ColorParameter : ParameterOverride<Color> { }

    public class ColorGrading : PostProcessEffectSettings
    {
        public FloatParameter tint = new FloatParameter();
        public FloatParameter mixerBlueOutGreenIn = new FloatParameter();
        public FloatParameter contrast = new FloatParameter();
        public FloatParameter saturation = new FloatParameter();
    }
}
