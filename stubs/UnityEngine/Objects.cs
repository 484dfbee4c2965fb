// A stand-in for the Unity engine, not Unity itself: GameObjects, components, MonoBehaviour's
// messages and coroutines, and the frame loop that the host runs (Host).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject
    {
        public string name;
        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Host.objects.Add(this);
        }

        public Transform transform => GetComponent<Transform>();
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag: in Unity, deactivating an object also stops the coroutines of its
        /// MonoBehaviours, while here they stay listed and resume once the object is active again.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal IEnumerable<Component> Components => components;
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>The object itself first, then its children, depth first.</summary>
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            if (found != null) return found;
            // Inactive children are searched too, unlike Unity, whose GetComponentInChildren skips
            // inactive objects by default.
            foreach (Transform child in transform.children)
            {
                found = child.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Transform : Component
    {
        /// <summary>
        /// A plain field that ignores the parent: in Unity, position is the world position, so
        /// moving a parent moves its children, which does not happen here.
        /// </summary>
        public Vector3 position;
        public Transform parent { get; private set; }
        internal readonly List<Transform> children = new List<Transform>();

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        private readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Runs the routine at once up to its first yield.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine) => coroutines.Remove(coroutine);

        public void StopAllCoroutines() => coroutines.Clear();

        /// <summary>Start and Update are private methods found by name, as Unity finds them.</summary>
        internal void Send(string message)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            method?.Invoke(this, null);
        }

        internal void ResumeCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutines.Contains(coroutine) && coroutine.Due)
                {
                    coroutine.Step();
                }
                if (coroutine.finished) coroutines.Remove(coroutine);
            }
        }
    }

    public sealed class Coroutine
    {
        private readonly IEnumerator routine;
        private int steppedFrame;
        private double resumeTime;
        internal bool finished;

        internal Coroutine(IEnumerator routine) => this.routine = routine;

        /// <summary>`yield return null` waits for the next frame; WaitForSeconds until its time has passed.</summary>
        internal bool Due => steppedFrame < Host.frame && Host.time + 1e-6 >= resumeTime;

        internal void Step()
        {
            steppedFrame = Host.frame;
            finished = !routine.MoveNext();
            resumeTime = routine.Current is WaitForSeconds wait ? Host.time + wait.seconds : 0;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    /// <summary>Not in Unity: the host's side of this stand-in, which runs the frames.</summary>
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static int frame;
        internal static double time;

        public static IReadOnlyList<GameObject> Objects => objects;

        /// <summary>The scene that SceneManager.LoadScene last asked for, or null.</summary>
        public static string LoadedScene { get; internal set; }

        /// <summary>Empties the scene, the clock, the input and PlayerPrefs, for a new run.</summary>
        public static void Reset()
        {
            objects.Clear();
            frame = 0;
            time = 0;
            LoadedScene = null;
            Input.Reset();
            PlayerPrefs.DeleteAll();
        }

        /// <summary>One frame: Start once on new components, Update, then the coroutines that are due.</summary>
        public static void Frame(float deltaTime)
        {
            frame++;
            time += deltaTime;
            Time.deltaTime = deltaTime;
            foreach (MonoBehaviour behaviour in ActiveBehaviours().Where(b => !b.started && b.gameObject.activeInHierarchy))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            // Only Start and Update are sent here, while Unity also calls Awake, OnEnable and
            // other messages and skips Update on disabled behaviours.
            foreach (MonoBehaviour behaviour in ActiveBehaviours().Where(b => b.started))
            {
                behaviour.Send("Update");
            }
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
            {
                behaviour.ResumeCoroutines();
            }
            Input.EndFrame();
        }

        private static List<MonoBehaviour> ActiveBehaviours() =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.Components.OfType<MonoBehaviour>()).ToList();
    }
}
