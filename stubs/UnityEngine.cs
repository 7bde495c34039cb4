// A plain stand-in for the Unity engine: only the members that src/ and example/ call, and a player
// loop that runs a frame per call. No rendering, physics or input: example/ delivers the user's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        public string name;

        public static GameObject Instantiate(GameObject original) => Instantiate(original, null);

        /// <summary>Copies the transform, the active state and each component's public fields.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent) {
            // Only this object is cloned, not its children, whereas Unity's Instantiate copies the
            // whole hierarchy.
            GameObject clone = new GameObject(original.name + "(Clone)");
            Transform t = clone.transform, o = original.transform;
            (t.parent, t.localPosition, t.localEulerAngles, t.localScale) = (parent, o.localPosition, o.localEulerAngles, o.localScale);
            clone.SetActive(original.activeSelf);
            foreach (Component c in original.GetComponents<Component>().Skip(1)) {
                Component copy = clone.AddComponent(c.GetType());
                foreach (FieldInfo f in c.GetType().GetFields()) f.SetValue(copy, f.GetValue(c));
            }
            return clone;
        }

        /// <summary>
        /// Removal happens at once, so the object is gone for the rest of the frame; Unity only
        /// marks it and destroys it after the current update loop.
        /// </summary>
        public static void Destroy(GameObject obj) => objects.RemoveAll(g => g.transform.IsUnder(obj.transform));

        public static Object[] FindObjectsOfType(Type type, bool includeInactive) =>
            objects.Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g.GetComponents<Component>()).Where(type.IsInstanceOfType).ToArray();
    }

    public class GameObject : Object {
        private readonly List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<RectTransform>();
            objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public static GameObject Find(string name) => objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T[] GetComponentsInChildren<T>() =>
            objects.Where(g => g.activeInHierarchy && g.transform.IsUnder(transform)).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component {
        public Transform parent;
        public Vector3 localPosition, localEulerAngles, localScale = new Vector3(1, 1, 1);

        public void Translate(float x, float y, float z) =>
            localPosition = new Vector3(localPosition.x + x, localPosition.y + y, localPosition.z + z);
        internal bool IsUnder(Transform t) => this == t || (parent != null && parent.IsUnder(t));
    }

    public class RectTransform : Transform { }

    public class MonoBehaviour : Component {
        internal bool started;

        public void StartCoroutine(IEnumerator routine) {
            Stack<IEnumerator> stack = new Stack<IEnumerator>(new[] { routine });
            if (PlayerLoop.Step(stack)) PlayerLoop.coroutines.Add(stack);
        }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => StartCoroutine(Invoking(methodName, Time.time + time, repeatRate));

        private IEnumerator Invoking(string method, float due, float rate) {
            do {
                while (Time.time < due) yield return null;
                Call(method);
                due += rate;
            } while (rate > 0);
        }

        internal void Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    /// <summary>A frame: Start once, then Update, for each active object's behaviours; then coroutines and invokes.</summary>
    public static class PlayerLoop {
        internal static readonly List<Stack<IEnumerator>> coroutines = new List<Stack<IEnumerator>>();

        public static void RunFrame(float seconds) {
            Time.deltaTime = seconds;
            Time.time += seconds;
            // Objects made during the frame are run in it too.
            HashSet<GameObject> run = new HashSet<GameObject>();
            GameObject[] batch;
            while ((batch = Object.objects.Where(run.Add).ToArray()).Length > 0) {
                foreach (GameObject go in batch) {
                    foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>()) {
                        if (!go.activeInHierarchy || !Object.objects.Contains(go)) break;
                        if (!b.started) {
                            b.started = true;
                            b.Call("Start");
                        }
                        b.Call("Update");
                    }
                }
            }
            // A scene loaded on the way stops what the list held.
            foreach (Stack<IEnumerator> c in coroutines.ToArray()) {
                if (coroutines.Contains(c) && !Step(c)) coroutines.Remove(c);
            }
        }

        /// <summary>To the next yield, nested IEnumerators run to their end; false when done.</summary>
        internal static bool Step(Stack<IEnumerator> stack) {
            while (stack.Count > 0) {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) stack.Pop();
                else if (top.Current is IEnumerator nested) stack.Push(nested);
                else return true;
            }
            return false;
        }
    }

    public class Camera : Component { }

    public class Sprite { }

    public class Renderer : Component {
        public Material material { get; } = new Material();
    }

    public class Material {
        public Texture2D mainTexture;
    }

    public class Texture2D {
        private readonly Color[] pixels;
        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height) => (this.width, this.height, pixels) = (width, height, new Color[width * height]);
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        public void Apply() { } // nothing to upload to
    }

    /// <summary>
    /// Colours here have no alpha, while Unity's Color has an a channel, which is 1 for these
    /// constants.
    /// </summary>
    public struct Color {
        public float r, g, b;

        public Color(float r, float g, float b) => (this.r, this.g, this.b) = (r, g, b);
        public static Color white => new Color(1, 1, 1);
        public static Color blue => new Color(0, 0, 1);
        public static Color green => new Color(0, 1, 0);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f);
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) =>
            new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t));
    }

    public static class Mathf {
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a * (1 - Clamp01(t)) + b * Clamp01(t);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Log10(float f) => (float)Math.Log10(f);
    }

    public static class Random {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// NextDouble stays below 1, so this never returns maxInclusive itself, whereas Unity's
        /// float Range can.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Time {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Application {
        public static void Quit() => Environment.Exit(0);
    }
}

namespace UnityEngine.UI {
    public class Slider : Component {
        public float value;
    }
}

namespace TMPro {
    public class TextMeshProUGUI : UnityEngine.Component {
        public string text;
    }
}

namespace UnityEngine.SceneManagement {
    public struct Scene {
        public int buildIndex;
    }

    public static class SceneManager {
        /// <summary>The host registers the builder of each scene under its build index.</summary>
        public static readonly Dictionary<int, Action> Scenes = new Dictionary<int, Action>();
        private static Scene active;

        public static Scene GetActiveScene() => active;

        /// <summary>Destroys every object, stops coroutines and invokes, and builds the scene.</summary>
        public static void LoadScene(int sceneBuildIndex) {
            // The new scene is built during this call, straight after clearing; Unity's LoadScene
            // finishes loading only in the next frame.
            Object.objects.Clear();
            PlayerLoop.coroutines.Clear();
            active.buildIndex = sceneBuildIndex;
            Scenes[sceneBuildIndex]();
        }
    }
}

namespace UnityEngine.EventSystems {
    public interface IPointerClickHandler {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IDropHandler {
        void OnDrop(PointerEventData eventData);
    }

    public class PointerEventData {
        public GameObject pointerDrag;
    }
}
