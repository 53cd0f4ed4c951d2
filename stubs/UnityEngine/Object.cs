// Stand-in for the Unity engine: objects, components, their lifecycle, coroutines and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

#pragma warning disable CS0660, CS0661
namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// Destroys at once, unlike Unity, which delays destruction until after the current Update
        /// loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) go.Kill();
            else ((Component)obj).Kill();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            ((target as GameObject) ?? ((Component)target).gameObject).keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().FirstOrDefault();
        }

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b)
        {
            return a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep;

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!components.Any(required.type.IsInstanceOfType)) AddComponent(required.type);
            }
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            Engine.Awake(component);
            return component;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        // Awake runs for each component once its object is first active in the hierarchy.
        public void SetActive(bool value)
        {
            // Only Awake is sent from here; unlike Unity, this stub never sends OnEnable or
            // OnDisable.
            activeSelf = value;
            Wake();
        }

        void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (var component in components.ToArray()) Engine.Awake(component);
            foreach (var child in transform.children.ToArray()) child.gameObject.Wake();
        }

        internal void Kill()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToArray()) child.gameObject.Kill();
            foreach (var component in components.ToArray()) component.Kill();
            destroyed = true;
            activeSelf = false;
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        internal void Kill()
        {
            if (destroyed) return;
            destroyed = true;
            gameObject.components.Remove(this);
            if (this is MonoBehaviour behaviour && behaviour.awoken) Engine.Call(behaviour, "OnDestroy");
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Quaternion localRotation = Quaternion.Euler(0f, 0f, 0f);

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        // Runs the routine to its first yield at once.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine, owner = this };
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal Func<bool> ready;
        internal int frame;
        internal bool done;
        internal Coroutine waiter;

        // Runs to the next yield. A finished coroutine resumes the one that waits on it at once.
        internal void Step()
        {
            while (!owner.destroyed && routine.MoveNext())
            {
                object current = routine.Current;
                frame = Time.frameCount;
                if (current is Coroutine inner)
                {
                    if (inner.done) continue;
                    inner.waiter = this;
                    ready = () => false;
                    return;
                }
                if (current is WaitUntil wait)
                {
                    if (wait.predicate()) continue;
                    ready = wait.predicate;
                    return;
                }
                float until = Time.time + ((current as WaitForSeconds)?.seconds ?? 0f);
                ready = () => Time.time >= until;
                return;
            }
            done = true;
            waiter?.Step();
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Fixed at one sixtieth of a second, so time advances exactly with frames, unlike Unity's
        /// measured frame times.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float time => frameCount / 60f;
    }

    // The host's side of the engine: it runs the frames.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        // One frame: Starts, Updates, coroutines, then a pending scene load.
        public static void Frame()
        {
            Time.frameCount++;
            foreach (var behaviour in Live().Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in Live().Where(b => b.started)) Call(behaviour, "Update");
            // Coroutines run whatever their owner's active state, unlike Unity, which stops them
            // when the owner's GameObject is deactivated.
            foreach (var coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && coroutine.frame < Time.frameCount && coroutine.ready()) coroutine.Step();
            }
            coroutines.RemoveAll(c => c.done || c.owner.destroyed);
            SceneManager.EndOfFrame();
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++) Frame();
        }

        // A new run: no objects, time at zero, the saved preferences read back.
        public static void Reset()
        {
            foreach (var obj in objects.ToArray()) obj.Kill();
            coroutines.Clear();
            Time.frameCount = 0;
            SceneManager.Reset();
            Application.Reset();
            Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
            Keyboard.current = new Keyboard();
            PlayerPrefs.Load();
        }

        // Each behaviour is checked when its turn comes, since an earlier one may destroy it.
        static IEnumerable<MonoBehaviour> Live()
        {
            return objects.ToArray().SelectMany(o => o.components.ToArray()).OfType<MonoBehaviour>()
                .Where(b => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy);
        }

        internal static void Awake(Component component)
        {
            if (component is MonoBehaviour behaviour && !behaviour.awoken && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
        }

        // Like Unity, finds the message by name, private or not.
        internal static void Call(MonoBehaviour behaviour, string message)
        {
            behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}
