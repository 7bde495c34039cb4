// The host's part: builds the game's one scene, registers it as scene 0 with the engine stand-in,
// loads it, runs a frame, then delivers the user's input, a command a line, with a frame after each.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program {

    /// <summary>
    /// One frame is a thirtieth of a second of game time, and wait turns seconds into frames with
    /// it, so wait 2 runs 60 frames.
    /// </summary>
    const float Frame = 1f / 30;

    public static void Main() {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null) {
            Execute(line);
        }
    }

    /// <summary>
    /// The builder must be registered before LoadScene(0), which clears every object and coroutine
    /// and then looks it up under 0, so calling Start again gives a fresh set of objects. The frame
    /// that follows runs Start on the active objects' behaviours before any command arrives.
    /// </summary>
    public static void Start() {
        SceneManager.Scenes[0] = BuildScene;
        SceneManager.LoadScene(0);
        PlayerLoop.RunFrame(Frame);
    }

    /// <summary>
    /// Objects are made in this order, and FindAll returns them in it, so Nth counts in it too:
    /// "Order 0" in a command is the object named "Order 1".
    /// </summary>
    static void BuildScene() {
        GameObject camera = Make("Main Camera", null, typeof(MoveTo));
        GameObject model = Make("Planet Model", null);
        GameObject planet = Make("Planet Template", null, typeof(Planet), typeof(Draggable), typeof(Renderer));
        GameObject asteroid = Make("Asteroid Template", null, typeof(Draggable));
        Asteroid a = asteroid.AddComponent<Asteroid>();
        (a.ice, a.rock) = (0.3f, 0.1f);
        PlanetModel pm = model.AddComponent<PlanetModel>();
        (pm.RenderCamera, pm.PlanetTemplate, pm.AsteroidTemplate) = (camera.AddComponent<Camera>(), planet, asteroid);
        // PopulationCounter finds PlanetModel on this same object with GetComponent, and
        // PropertyDetails reaches PlanetProperties through it.
        model.AddComponent<PlanetProperties>();
        model.AddComponent<PopulationCounter>();
        Make("Main Menu Canvas", null);
        Make("Inventory Panel", null);
        GameObject orders = Make("Orders Panel", null);
        // Order 1 asks for at least 30 % water and 10 % air, and Order 2 for 50 %, 15 % and 5 %
        // life. As the panel's children, they count as inactive whenever the panel is.
        AddOrder(Make("Order 1", orders), 0.3f, 0.1f, 0);
        AddOrder(Make("Order 2", orders), 0.5f, 0.15f, 0.05f);
        GameObject properties = Make("Property Panel", null, typeof(MoveTo));
        Make("Name Label", properties, typeof(TextMeshProUGUI));
        Make("Details Template", properties, typeof(PropertyDetails), typeof(TextMeshProUGUI));
        GameObject details = Make("Details Panel", null, typeof(MoveTo));
        Make("Tilt Slider", details, typeof(Slider));
        // The tests expect slider value 2.5 to give an orbit near 316, which is 10 to the 2.5, so
        // on that scale this 2 stands for 100, a planet's starting orbit.
        Make("Orbit Slider", details).AddComponent<Slider>().value = 2;
        GameObject help = Make("Help Panel", null, typeof(MoveTo));
        Make("Help Title Label", help, typeof(TextMeshProUGUI));
        Make("Details Label", help, typeof(TextMeshProUGUI));
        Make("Population Label", null, typeof(TextMeshProUGUI));
        Make("Message Label", null, typeof(TextMeshProUGUI));
    }

    static GameObject Make(string name, GameObject parent, params Type[] components) {
        GameObject go = new GameObject(name);
        go.transform.parent = parent?.transform;
        foreach (Type type in components) {
            go.AddComponent(type);
        }
        return go;
    }

    static void AddOrder(GameObject go, float water, float air, float life) {
        Order order = go.AddComponent<Order>();
        (order.Water, order.Air, order.Life) = (water, air, life);
        go.AddComponent<Draggable>().TargetOnly = true;
        go.AddComponent<TextMeshProUGUI>();
    }

    /// <summary>The game's KIND components, in the order made, the two templates left out.</summary>
    public static Component[] FindAll(string kind) =>
        Object.FindObjectsOfType(typeof(Program).Assembly.GetType(kind), true).Cast<Component>()
            .Where(c => c.gameObject.name != "Planet Template" && c.gameObject.name != "Asteroid Template").ToArray();

    static Component Nth(string kind, string n) => FindAll(kind)[int.Parse(n)];

    /// <summary>
    /// Words are split on single spaces: "call Kind.Method arg", "slide Object Name value", "click
    /// Kind n", "drag Kind n Kind n" (the first is dropped on the second), "wait seconds" and
    /// "show". An exception skips the rest of the command, including its frame, and only its
    /// message is printed.
    /// </summary>
    public static void Execute(string line) {
        string[] w = line.Split(' ');
        try {
            switch (w[0]) {
                case "call":
                    // Everything after the method, joined again with spaces, is one argument, so
                    // "call PlanetProperties.SetAxialTilt Tilt Slider" passes "Tilt Slider".
                    string[] target = w[1].Split('.');
                    Call(FindAll(target[0])[0], target[1], string.Join(" ", w.Skip(2)));
                    break;
                case "slide":
                    GameObject.Find(string.Join(" ", w[1..^1])).GetComponent<Slider>().value = Number(w[^1]);
                    break;
                case "click":
                    Nth(w[1], w[2]).GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData());
                    break;
                case "drag":
                    Nth(w[3], w[4]).GetComponent<IDropHandler>().OnDrop(new PointerEventData { pointerDrag = Nth(w[1], w[2]).gameObject });
                    break;
                case "wait":
                    // Seconds are rounded to whole frames: wait 1 gives 30, and anything under
                    // half a frame gives none, though the frame after the switch still runs.
                    for (int i = 0; i < Math.Round(Number(w[1]) / Frame); i++) {
                        PlayerLoop.RunFrame(Frame);
                    }
                    break;
                case "show":
                    Show();
                    break;
                default:
                    throw new ArgumentException("Unknown command: " + line);
            }
            // Each successful command gets one more frame, so objects it made get their Start, and
            // running moves take a step, before the next command.
            PlayerLoop.RunFrame(Frame);
        } catch (Exception e) {
            Console.WriteLine(e.Message);
        }
    }

    /// <summary>A button press: ARG becomes the parameter's type, a GameObject by its name.</summary>
    static void Call(Component c, string method, string arg) {
        // Overloads are told apart only by parameter count: none for an empty argument and one
        // otherwise. First throws when nothing matches, and Execute reports that.
        MethodInfo m = c.GetType().GetMethods().First(x => x.Name == method && x.GetParameters().Length == (arg == "" ? 0 : 1));
        Type type = arg == "" ? null : m.GetParameters()[0].ParameterType;
        // A GameObject argument is the active object of that name. Any other type is converted
        // with the invariant culture, so "false" becomes a bool and "2.5" a float.
        object[] args = type == null ? null : new[] { type == typeof(GameObject) ? GameObject.Find(arg) : Convert.ChangeType(arg, type, CultureInfo.InvariantCulture) };
        // DoNotWrapExceptions lets the method's own exception reach Execute, so its message is
        // printed rather than a TargetInvocationException's.
        m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    /// <summary>
    /// This gives up to two decimals with '.' as the separator in any locale: 316.2278 prints as
    /// 316.23, and 2.0 prints as 2.
    /// </summary>
    static string Format(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);
    static string Format(Vector3 v) => "(" + Format(v.x) + ", " + Format(v.y) + ", " + Format(v.z) + ")";

    /// <summary>A line for each active object, indented by depth, as the inspector shows it.</summary>
    static void Show() {
        foreach (Transform t in Object.FindObjectsOfType(typeof(Transform), false)) {
            string line = t.gameObject.name + " " + Format(t.localPosition) + " " + Format(t.localEulerAngles);
            for (Transform p = t.parent; p != null; p = p.parent) {
                line = "  " + line;
            }
            foreach (Component c in t.gameObject.GetComponents<Component>()) {
                if (c is TextMeshProUGUI text) {
                    line += " \"" + text.text + "\"";
                } else if (c is Slider slider) {
                    line += " value=" + Format(slider.value);
                } else if (c is Renderer r && r.material.mainTexture is Texture2D tex) {
                    Color[] pixels = Enumerable.Range(0, tex.width * tex.height).Select(i => tex.GetPixel(i % tex.width, i / tex.width)).ToArray();
                    line += " " + tex.width + "x" + tex.height + " mean=" + Format(new Vector3(pixels.Average(p => p.r), pixels.Average(p => p.g), pixels.Average(p => p.b)));
                }
                // Components in the global namespace, the game's own, also list the float, bool
                // and string public instance fields and properties declared on their class, with
                // property getters run for the values. For example, an Asteroid with ice 0.3 and
                // rock 0.1 adds ice=0.3 rock=0.1.
                if (c.GetType().Namespace == null) {
                    foreach (MemberInfo m in c.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
                        object v = m is FieldInfo f ? f.GetValue(c) : m is PropertyInfo p ? p.GetValue(c) : null;
                        if (v is float || v is bool || v is string) {
                            line += " " + m.Name + "=" + (v is float x ? Format(x) : v);
                        }
                    }
                }
            }
            Console.WriteLine(line);
        }
    }
}
