// Stand-in for the Unity engine (UnityEngine), which can't run here: not Unity, only the members that
// the game's scripts call, with enough behaviour that they run as they do in Unity. The host part calls
// PlayerLoop.Frame() once a frame: game time moves Time.deltaTime, each behaviour gets Start before its
// first Update, then Update, then the coroutines resume whose wait is over.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        internal bool destroyed;

        public virtual string name { get; set; }

        // A destroyed Object compares equal to null, as in Unity.
        public static bool operator ==(Object left, Object right) {
            bool leftNull = (object)left == null || left.destroyed;
            bool rightNull = (object)right == null || right.destroyed;
            if (leftNull || rightNull) {
                return leftNull && rightNull;
            }
            return (object)left == (object)right;
        }

        public static bool operator !=(Object left, Object right) {
            return !(left == right);
        }

        public override bool Equals(object other) {
            return this == other as Object;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        // Immediate here, where Unity waits for the end of the frame.
        public static void Destroy(Object obj) {
            if (obj == null) {
                return;
            }
            GameObject gameObject = obj as GameObject;
            if (gameObject != null) {
                foreach (Component component in gameObject.components.ToArray()) {
                    Destroy(component);
                }
            }
            if (obj is MonoBehaviour) {
                PlayerLoop.Send((MonoBehaviour)obj, "OnDestroy");
            }
            obj.destroyed = true;
        }

        // Copies a GameObject with its components, as a prefab is instantiated.
        public static Object Instantiate(Object original) {
            GameObject source = (GameObject)original;
            GameObject copy = new GameObject(source.name + "(Clone)");
            foreach (Component component in source.components) {
                if (!(component is Transform)) {
                    copy.Add((Component)component.MemberwiseClone());
                }
            }
            return copy;
        }

        public static void DontDestroyOnLoad(Object target) {
        }
    }

    public class GameObject : Object {
        internal List<Component> components = new List<Component>();

        public Transform transform { get; private set; }

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new() {
            return (T)Add(new T());
        }

        internal Component Add(Component component) {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour) {
                PlayerLoop.Add((MonoBehaviour)component);
            }
            return component;
        }

        public T GetComponent<T>() where T : Component {
            foreach (Component component in components) {
                if (component is T && component != null) {
                    return (T)component;
                }
            }
            return null;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }

        public Transform transform {
            get { return gameObject.transform; }
        }

        public override string name {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }
    }

    public class Transform : Component {
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = Vector3.one;
        public Transform parent;
    }

    public struct Vector3 {
        public float x, y, z;

        public static readonly Vector3 zero = new Vector3();
        public static readonly Vector3 one = new Vector3 { x = 1, y = 1, z = 1 };
    }

    public class MonoBehaviour : Component {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) {
            Coroutine coroutine = new Coroutine(this, routine);
            PlayerLoop.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }

    public class WaitForSeconds {
        internal float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    // Runs to its first yield when started, then resumes once a frame after what it yielded is over:
    // null or a number (the next frame), WaitForSeconds (game time), a Coroutine (its end), an
    // IEnumerator (run nested, to its end) or a WWW (when done).
    public class Coroutine {
        internal MonoBehaviour owner;
        internal bool done;
        private IEnumerator routine;
        private object wait;
        private double until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool ready {
            get {
                if (wait is Coroutine) {
                    return ((Coroutine)wait).done;
                }
                if (wait is WWW) {
                    return ((WWW)wait).isDone;
                }
                return PlayerLoop.time >= until;
            }
        }

        internal void Step() {
            // As in Unity, an exception is logged and ends the coroutine.
            try {
                done = !routine.MoveNext();
            } catch (Exception e) {
                Console.Error.WriteLine(e);
                done = true;
            }
            if (done) {
                return;
            }
            wait = routine.Current;
            if (wait is IEnumerator) {
                wait = owner.StartCoroutine((IEnumerator)wait);
            }
            until = wait is WaitForSeconds ? PlayerLoop.time + ((WaitForSeconds)wait).seconds : 0;
        }
    }

    public static class PlayerLoop {
        internal static double time;
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        private static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        internal static void Add(MonoBehaviour behaviour) {
            behaviour.started = false;
            behaviours.Add(behaviour);
            Send(behaviour, "Awake");
        }

        // Calls a message method (Awake, Start, Update, OnDestroy) that the behaviour declares.
        internal static void Send(MonoBehaviour behaviour, string message) {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null) {
                return;
            }
            try {
                method.Invoke(behaviour, null);
            } catch (TargetInvocationException e) {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        // What is started during a frame first resumes in the next one.
        public static void Frame() {
            time += Time.deltaTime;
            Coroutine[] resuming = coroutines.ToArray();
            foreach (MonoBehaviour behaviour in behaviours.ToArray()) {
                if (behaviour != null && !behaviour.started) {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
                if (behaviour != null) {
                    Send(behaviour, "Update");
                }
            }
            foreach (Coroutine coroutine in resuming) {
                if (!coroutine.done && coroutine.owner != null && coroutine.ready) {
                    coroutine.Step();
                }
            }
            behaviours.RemoveAll(behaviour => behaviour == null);
            coroutines.RemoveAll(coroutine => coroutine.done || coroutine.owner == null);
        }
    }

    public static class Time {
        public static readonly float deltaTime = 0.05f;
    }

    public static class Application {
        public static int targetFrameRate;
        // Set by the host: the data folder (Unity's Assets) that holds Resources/ and StreamingAssets/.
        public static string dataPath;
        public static string persistentDataPath;

        public static string streamingAssetsPath {
            get { return dataPath + "/StreamingAssets"; }
        }
    }

    public static class Screen {
        public static int sleepTimeout;
    }

    public static class SleepTimeout {
        public const int NeverSleep = -1;
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }
    }

    // Kept in memory only.
    public static class PlayerPrefs {
        private static Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key) {
            int value;
            ints.TryGetValue(key, out value);
            return value;
        }

        public static void SetInt(string key, int value) {
            ints[key] = value;
        }
    }
}
