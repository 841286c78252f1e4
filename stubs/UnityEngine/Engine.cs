// Stands in for Unity: the scene's objects and components, behaviours, coroutines and the frame
// loop that drives them. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class GameObject
    {
        public string name;
        public Transform transform;
        bool active = true;
        readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) { active = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            // Unlike Unity, which calls Awake and OnEnable at this point, this stub calls neither;
            // Start still waits for the next frame, as in Unity.
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.behaviours.Add(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // As in Unity, only objects active in the hierarchy are found.
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public class Component
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Transform parent { get; private set; }
        public void SetParent(Transform parent) { this.parent = parent; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine();
            coroutine.stack.Push(routine);
            if (coroutine.MoveOn())
            {
                Engine.coroutines.Add(coroutine);
            }
            return coroutine;
        }
    }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

        // Runs up to the next yield that waits; false once the coroutine has ended.
        internal bool MoveOn()
        {
            try
            {
                while (stack.Count > 0)
                {
                    // As in Unity, a yielded IEnumerator runs nested, but a yielded Coroutine is
                    // not one here, so it waits a single frame rather than until that coroutine
                    // ends, as it would in Unity; WaitForEndOfFrame likewise just waits for the
                    // next frame.
                    IEnumerator top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                    }
                    else if (top.Current is IEnumerator nested)
                    {
                        stack.Push(nested);
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
                stack.Clear();
            }
            return false;
        }
    }

    public class YieldInstruction { }

    public class WaitForEndOfFrame : YieldInstruction { }

    // Yielded, it is run as a nested coroutine that waits a frame at a time while keepWaiting.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float waitUntil;
        public WaitForSecondsRealtime(float time) { waitUntil = Time.time + time; }
        public override bool keepWaiting => Time.time < waitUntil;
    }

    public static class Application
    {
        public static string streamingAssetsPath => System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static void LoadLevel(int index) { Engine.LoadLevel(index); }
    }

    // The host's side of the stand-in: the scenes it can load and the frame loop.
    public static class Engine
    {
        public static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static bool inFrame;
        static int levelToLoad = -1;

        public static void LoadLevel(int index)
        {
            if (inFrame)
            {
                levelToLoad = index;
                return;
            }
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                Call(behaviour, "OnDestroy");
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            scenes[index]();
        }

        public static void Step()
        {
            inFrame = true;
            MonoBehaviour[] frame = behaviours.Where(b => b.enabled && b.gameObject.activeInHierarchy).ToArray();
            foreach (MonoBehaviour behaviour in frame.Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in frame)
            {
                Call(behaviour, "Update");
            }
            // Unlike Unity, which stops a behaviour's coroutines when its object is deactivated or
            // destroyed, coroutines here run on until they end or a level loads.
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.MoveOn())
                {
                    coroutines.Remove(coroutine);
                }
            }
            inFrame = false;
            if (levelToLoad >= 0)
            {
                int index = levelToLoad;
                levelToLoad = -1;
                LoadLevel(index);
            }
        }

        // About 60 frames a second, for ever.
        public static void Run()
        {
            while (true)
            {
                Step();
                Thread.Sleep(16);
            }
        }

        static void Call(MonoBehaviour behaviour, string method)
        {
            try
            {
                // A Start declared as returning IEnumerator is invoked, but its iterator is
                // dropped, so its body never runs; Unity runs such a Start as a coroutine.
                behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }
}
