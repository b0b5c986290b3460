// A stand-in for the Unity engine, which no registry serves: the members that the scripts in src/
// call, the player loop that runs their frames, and what a start needs to build a scene in code.
// It draws nothing and has no sound or particle device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3(float x, float y) : this(x, y, 0f)
        {
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0f, 1f);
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
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
        public static float Sin(float f) => MathF.Sin(f);
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed) => random = new System.Random(seed);
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Range(float min, float max) => min + (max - min) * (float)random.NextDouble();
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
    }

    public enum KeyCode
    {
        A,
        D,
        Space,
        Escape
    }

    public static class Input
    {
        static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>();

        // The key goes down in the next frame that the player loop steps.
        public static void Press(KeyCode key) => pressed.Add(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        internal static void NextFrame()
        {
            (down, pressed) = (pressed, down);
            pressed.Clear();
        }
    }

    public static class Application
    {
        public static bool hasQuit;

        public static void Quit() => hasQuit = true;
    }

    // Keeps its values in a plain text file beside the program: Save writes it, the first use loads it.
    public static class PlayerPrefs
    {
        static readonly string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        static Dictionary<string, int> values;

        static Dictionary<string, int> Values => values ??= File.Exists(path)
            ? File.ReadAllLines(path).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]))
            : new Dictionary<string, int>();

        public static int GetInt(string key) => Values.GetValueOrDefault(key);
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void DeleteAll() => Values.Clear();
        public static void Save() => File.WriteAllLines(path, Values.Select(pair => pair.Key + "=" + pair.Value));
    }

    public class HideInInspector : Attribute
    {
    }

    public class WaitForSeconds
    {
        public readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Transform
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        // There are no parents here, so an object's local position is its position.
        public Vector3 localPosition
        {
            get => position;
            set => position = value;
        }
    }

    public class GameObject
    {
        public readonly Transform transform = new Transform();
        readonly List<Component> components = new List<Component>();

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
                PlayerLoop.behaviours.Add(behaviour);
            return component;
        }

        // There is no hierarchy here, so the object's own component is the one found.
        public T GetComponentInChildren<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class Material
    {
        readonly Dictionary<string, Color> colours = new Dictionary<string, Color>();

        public void SetColor(string name, Color value) => colours[name] = value;
        public Color GetColor(string name) => colours.GetValueOrDefault(name);
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();
    }

    // Sound and particles only count how often they were played.
    public class AudioSource : Component
    {
        public float pitch = 1f;
        public int playCount;

        public void Play() => playCount++;
    }

    public class ParticleSystem : Component
    {
        public int playCount;

        public void Play() => playCount++;
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        readonly List<(IEnumerator routine, float resumeTime)> coroutines = new List<(IEnumerator, float)>();

        // Runs the coroutine up to its first yield; a WaitForSeconds holds it until that much game time has passed.
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                coroutines.Add((routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0f)));
        }

        public void StopAllCoroutines() => coroutines.Clear();

        internal void ResumeCoroutines()
        {
            foreach (var coroutine in coroutines.ToArray())
            {
                if (Time.time >= coroutine.resumeTime && coroutines.Remove(coroutine))
                    StartCoroutine(coroutine.routine);
            }
        }

        // Start and Update are private in the scripts: the engine finds them by name.
        internal void Call(string name) => GetType()
            .GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    // The engine's player loop: each Step is one frame of the given length.
    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.NextFrame();

            MonoBehaviour[] active = behaviours.Where(behaviour => behaviour.gameObject.activeSelf).ToArray();
            foreach (MonoBehaviour behaviour in active.Where(behaviour => !behaviour.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in active)
                behaviour.Call("Update");
            foreach (MonoBehaviour behaviour in active)
                behaviour.ResumeCoroutines();

            SceneManagement.SceneManager.LoadPending();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The code that builds each scene, under the scene's name, in place of the editor's scene files.
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static string activeScene;
        static string pendingScene;

        // Takes effect at the end of the frame: the old scene's objects and coroutines go, and the new one is built.
        public static void LoadScene(string sceneName) => pendingScene = sceneName;

        internal static void LoadPending()
        {
            if (pendingScene == null)
                return;
            PlayerLoop.behaviours.Clear();
            activeScene = pendingScene;
            pendingScene = null;
            scenes[activeScene]();
        }
    }
}
