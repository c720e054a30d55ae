/*
 * Stand-in for the rest of the Unity engine API the game uses: vectors, colours, Time, Application,
 * PlayerPrefs (a JSON file under persistentDataPath), Resources (text assets from the Resources folder
 * beside the program, placeholders for art, prefabs registered by the host), Random, Mathf, Debug, Input,
 * assets, attributes, and plain holders for rendering and physics components.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
        public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }
    }

    public struct Rect
    {
        public float width, height;
        public Rect(float width, float height) { this.width = width; this.height = height; }
        public Vector2 size { get { return new Vector2(width, height); } }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        public static int seed { set { rng = new System.Random(value); } }

        // The upper bound is exclusive for ints and inclusive for floats, as in Unity.
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
    }

    public static class Time
    {
        public static float deltaTime { get { return Rt.delta; } }
        public static int frameCount { get { return Rt.frame; } }
        public static float realtimeSinceStartup { get { return (float)Engine.clock.Elapsed.TotalSeconds; } }
        /// <summary>
        /// Write-only here, whereas Unity also lets game code read Time.timeScale.
        /// </summary>
        public static float timeScale { set { Rt.timeScale = value; } }
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    // Unity's values.
    public enum SystemLanguage { English = 10, Korean = 23 }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        /// <summary>
        /// Always false because there is no key input here, whereas Unity reports whether the key
        /// went down this frame.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return false; }
    }

    public static class Debug
    {
        /// <summary>
        /// Fixed at false, whereas Unity gives true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class Application
    {
        static string m_DataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PersistentData");
        static SystemLanguage m_Language = SystemLanguage.English;
        static string m_Level = "";

        /// <summary>
        /// Always Android here, whereas Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static int targetFrameRate { get; set; }

        // The setters are stand-in only: the host chooses the folder and the device language.
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(m_DataPath); return m_DataPath; }
            set { m_DataPath = value; }
        }

        public static SystemLanguage systemLanguage { get { return m_Language; } set { m_Language = value; } }

        public static string loadedLevelName { get { return m_Level; } internal set { m_Level = value; } }

        // During a frame the level loads at its end; called by the host between frames, at once.
        public static void LoadLevel(string name)
        {
            if (Engine.inFrame) Engine.pendingLevel = name;
            else Engine.LoadLevel(name);
        }

        public static void Quit()
        {
            // Only logs the call, whereas Unity closes the player (and ignores the call in the
            // editor).
            Debug.Log("Application.Quit");
        }
    }

    // Kept in persistentDataPath/PlayerPrefs.json; Save writes the file.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> prefs;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, string> Prefs
        {
            get
            {
                string file = FilePath;
                if (prefs == null || loadedFrom != file)
                {
                    prefs = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
                    loadedFrom = file;
                }
                return prefs;
            }
        }

        internal static void Forget() { prefs = null; }

        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Prefs.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetString(string key, string value) { Prefs[key] = value; }

        public static int GetInt(string key, int defaultValue)
        {
            string v;
            int i;
            // Parses whatever string is stored, so a value saved with SetString that reads as an
            // integer comes back here; Unity keeps int and string entries apart and gives the
            // default.
            return Prefs.TryGetValue(key, out v) && int.TryParse(v, out i) ? i : defaultValue;
        }

        public static void SetInt(string key, int value) { Prefs[key] = value.ToString(); }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs)); }
    }

    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        // Missing art is a blank placeholder; a prefab must be registered by the host (Engine.RegisterPrefab).
        public static Object Load(string path, Type type)
        {
            string name = Path.GetFileName(path);
            GameObject prefab;
            if (Engine.prefabs.TryGetValue(path, out prefab) && type.IsAssignableFrom(typeof(GameObject))) return prefab;
            if (type == typeof(Sprite)) return new Sprite(name);
            if (type == typeof(Texture2D)) return new Texture2D(name);
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", path);
                if (File.Exists(file)) return new TextAsset(name, File.ReadAllBytes(file));
            }
            return null;
        }

        /// <summary>
        /// Always an empty array, whereas Unity returns every asset of type T under the path.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object { return new T[0]; }
    }

    public class TextAsset : Object
    {
        byte[] m_Bytes;
        internal TextAsset(string name, byte[] bytes) { m_Name = name; m_Bytes = bytes; }
        public byte[] bytes { get { return m_Bytes; } }
        public string text { get { using (StreamReader r = new StreamReader(new MemoryStream(m_Bytes))) return r.ReadToEnd(); } }
    }

    public class Sprite : Object
    {
        internal Sprite(string name) { m_Name = name; }
        /// <summary>
        /// Fixed at 64 by 64 for every sprite, whereas Unity gives the sprite's real rectangle.
        /// </summary>
        public Rect rect { get { return new Rect(64f, 64f); } }
    }

    public class Texture2D : Object
    {
        internal Texture2D(string name) { m_Name = name; }
        /// <summary>
        /// Fixed at 64 for every texture, unlike Unity's real texture size.
        /// </summary>
        public int width { get { return 64; } }
        public int height { get { return 64; } }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName, int order) { }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns any Camera found, whereas Unity's Camera.main is the first enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main { get { return (Camera)Object.FindObjectOfType(typeof(Camera)); } }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
        public int sortingOrder;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Animator : Behaviour
    {
        public void SetTrigger(string name) { }
    }

    public class ParticleSystem : Component
    {
    }

    public class Renderer : Component
    {
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }

    public class Rigidbody2D : Component
    {
        public void AddForce(Vector2 force) { }
        public void Sleep() { }
    }

    public class Collider2D : Behaviour
    {
    }

    // No physics runs here, so no collision is ever reported.
    public class Collision2D
    {
        public GameObject gameObject { get { return null; } }
        public Collider2D collider { get { return null; } }
    }

    public static class Physics2D
    {
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) { }
    }
}
