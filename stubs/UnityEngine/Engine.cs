// A stand-in for Unity, not Unity: the frame loop, input, console and gizmo output that src/
// relies on, and the few calls with which a host (the example, the tests) drives the scene.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static double time;
        private static int frame;
        private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static IReadOnlyList<GameObject> Scene => objects;

        public static void Clear()
        {
            objects.Clear();
            coroutines.Clear();
            started.Clear();
            touching.Clear();
            time = 0;
            frame = 0;
            Hold();
        }

        // The keys held from the next frame on; each of them is pressed anew on that frame.
        public static void Hold(params KeyCode[] keys)
        {
            Input.held = new HashSet<KeyCode>(keys);
            Input.pressed = new HashSet<KeyCode>(keys);
        }

        // Sets a component's field by name, as Unity's inspector does.
        public static void Set(Component component, string field, object value)
        {
            FieldInfo info = component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info == null) throw new MissingFieldException(component.GetType().Name, field);
            info.SetValue(component, value);
        }

        // Draws every behaviour's gizmos, as the scene view does with everything selected.
        public static void DrawGizmos()
        {
            foreach (MonoBehaviour behaviour in Active<MonoBehaviour>())
            {
                Send(behaviour, "OnDrawGizmos");
                Send(behaviour, "OnDrawGizmosSelected");
            }
        }

        public static void Step(float deltaTime)
        {
            frame++;
            time += deltaTime;
            Time.deltaTime = deltaTime;
            Input.down = Input.pressed;
            Input.pressed = new HashSet<KeyCode>();

            foreach (MonoBehaviour behaviour in Active<MonoBehaviour>())
            {
                if (behaviour.enabled && started.Add(behaviour)) Send(behaviour, "Start");
            }
            foreach (Rigidbody2D body in Active<Rigidbody2D>())
            {
                // Bodies move once per Step by velocity times deltaTime, with no gravity and no
                // collision response. This is unlike a dynamic Rigidbody2D in Unity, which falls
                // under gravity and is stopped by solid colliders.
                body.transform.position += (Vector3)(body.linearVelocity * deltaTime);
            }
            CheckTriggers();
            foreach (MonoBehaviour behaviour in Active<MonoBehaviour>())
            {
                if (behaviour.enabled && started.Contains(behaviour)) Send(behaviour, "Update");
            }
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (!coroutine.done && coroutine.frame < frame && time + 1e-5 >= coroutine.resumeAt) Advance(coroutine);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (MonoBehaviour behaviour in Active<MonoBehaviour>())
            {
                if (behaviour.enabled && started.Contains(behaviour)) Send(behaviour, "LateUpdate");
            }
            foreach (GameObject gone in objects.Where(o => o.destroyAt <= time + 1e-5).ToList())
            {
                objects.Remove(gone);
                coroutines.RemoveAll(c => c.owner.gameObject == gone);
            }
        }

        // Runs a coroutine to its next yield: null resumes next frame, WaitForSeconds once its time is up.
        internal static void Advance(Coroutine coroutine)
        {
            coroutine.frame = frame;
            bool more = false;
            Run(() => more = coroutine.routine.MoveNext());
            if (!more)
            {
                coroutine.done = true;
                return;
            }
            coroutine.resumeAt = time + (coroutine.routine.Current is WaitForSeconds wait ? wait.seconds : 0);
        }

        internal static List<Collider2D> Colliders() =>
            Active<Collider2D>().Where(c => c.enabled).ToList();

        // The components of type T on the active objects, as they stand when called.
        private static List<T> Active<T>() =>
            objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<T>()).ToList();

        // Two colliders, at least one a trigger, get OnTriggerEnter2D when they begin to overlap and
        // OnTriggerExit2D when they stop.
        private static void CheckTriggers()
        {
            List<Collider2D> all = Colliders();
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    // Unlike Unity, where a trigger message needs a Rigidbody2D on one of the two
                    // objects, this check needs no body at all.
                    if (all[i].gameObject != all[j].gameObject && (all[i].isTrigger || all[j].isTrigger) && all[i].Overlaps(all[j]))
                    {
                        now.Add((all[i], all[j]));
                    }
                }
            }
            foreach ((Collider2D a, Collider2D b) in now.Where(p => !touching.Contains(p)).ToList())
            {
                Contact(a, b, "OnTriggerEnter2D");
            }
            foreach ((Collider2D a, Collider2D b) in touching.Where(p => !now.Contains(p)).ToList())
            {
                Contact(a, b, "OnTriggerExit2D");
            }
            touching = now;
        }

        private static void Contact(Collider2D a, Collider2D b, string message)
        {
            foreach (MonoBehaviour behaviour in a.gameObject.components.OfType<MonoBehaviour>().ToList()) Send(behaviour, message, b);
            foreach (MonoBehaviour behaviour in b.gameObject.components.OfType<MonoBehaviour>().ToList()) Send(behaviour, message, a);
        }

        // Messages are the scripts' own methods, found by name; an exception is logged and the frame goes on.
        private static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null) Run(() => method.Invoke(behaviour, args));
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Exception cause = e is TargetInvocationException ? e.InnerException : e;
                Debug.LogError(cause.GetType().Name + ": " + cause.Message);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public enum KeyCode
    {
        /// <summary>
        /// The members start at 0, so default(KeyCode) is Space here, while in Unity it is None.
        /// </summary>
        Space,
        KeypadEnter,
        E,
        UpArrow,
        DownArrow,
        LeftArrow,
        RightArrow
    }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    // There is no renderer: each draw is one console line with its shape, place, size and colour.
    public static class Gizmos
    {
        public static Color color = new Color(1, 1, 1, 1);

        public static void DrawCube(Vector3 center, Vector3 size) => Draw("cube at " + center + " size " + size);

        public static void DrawSphere(Vector3 center, float radius) => Draw("sphere at " + center + " radius " + radius.ToString(CultureInfo.InvariantCulture));

        public static void DrawWireSphere(Vector3 center, float radius) => Draw("wire sphere at " + center + " radius " + radius.ToString(CultureInfo.InvariantCulture));

        public static void DrawLine(Vector3 from, Vector3 to) => Draw("line from " + from + " to " + to);

        private static void Draw(string shape) => Console.WriteLine("Gizmo " + shape + " " + color);
    }
}
