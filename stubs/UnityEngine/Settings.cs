// Stand-in for the Unity engine (stubs/UnityEngine): time, application, scenes, resources, player prefs, log,
// cursor, screen, render settings, immediate-mode GUI read-backs and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static double m_Time, m_UnscaledTime, m_SinceLoad;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1;

        public static float time
        {
            get { return (float)m_Time; }
        }

        public static float unscaledTime
        {
            get { return (float)m_UnscaledTime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return (float)m_SinceLoad; }
        }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            // deltaTime is dt scaled by timeScale with no upper limit; Unity also caps it at
            // Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            m_Time += deltaTime;
            m_UnscaledTime += dt;
            m_SinceLoad += deltaTime;
        }

        internal static void Reset()
        {
            m_Time = m_UnscaledTime = m_SinceLoad = 0;
            deltaTime = unscaledDeltaTime = 0;
            timeScale = 1;
        }
    }

    public static class Application
    {
        static bool m_Playing;

        // Setting it to true starts play as a scene load does.
        public static bool isPlaying
        {
            get { return m_Playing; }
            // Unity's isPlaying has no setter; here the host sets it to begin play.
            set
            {
                bool start = value && !m_Playing;
                m_Playing = value;
                if (start)
                {
                    Engine.StartPlay();
                }
            }
        }

        internal static void SetPlaying(bool value)
        {
            m_Playing = value;
        }

        public static string dataPath
        {
            // Resolved against the process's working directory; in the Unity editor it is the
            // project's Assets folder.
            get { return Path.GetFullPath("Assets"); }
        }

        public static bool isFocused
        {
            // Always true here; Unity reports whether the player window has focus.
            get { return true; }
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }

        public TextAsset(string text)
        {
            this.text = text;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly string[] textExtensions = { ".txt", ".json", ".fnt", ".bytes", ".csv", ".xml" };

        // The host's part: an asset found under that path, as Assets/Resources would hold it.
        public static void Add(string path, Object asset)
        {
            assets[path] = asset;
            if (asset is GameObject go)
            {
                Engine.MakeAsset(go);
            }
        }

        internal static void Clear()
        {
            assets.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (assets.TryGetValue(path, out Object asset) && asset != null && systemTypeInstance.IsInstanceOfType(asset))
            {
                return asset;
            }
            string file = Application.dataPath + "/Resources/" + path;
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                foreach (string extension in textExtensions)
                {
                    if (File.Exists(file + extension))
                    {
                        return new TextAsset(File.ReadAllText(file + extension)) { name = Path.GetFileName(path) };
                    }
                }
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(AudioClip)) && File.Exists(file + ".wav"))
            {
                return AudioClip.LoadWav(file + ".wav");
            }
            return null;
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this dictionary for the life of the process; Unity stores them on
        /// disk.
        /// </summary>
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            values[key] = value;
        }

        internal static void Clear()
        {
            values.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        /// <summary>
        /// Internal here, while Unity's Debug.LogException is public.
        /// </summary>
        internal static void LogException(Exception e)
        {
            Console.Error.WriteLine("Exception: " + e);
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        // Read-back: the last texture given to SetCursor.
        public static Texture2D currentTexture { get; private set; }

        /// <summary>
        /// The hotspot and cursorMode are ignored and no real cursor changes, unlike Unity.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            currentTexture = texture;
        }

        internal static void Reset()
        {
            lockState = CursorLockMode.None;
            currentTexture = null;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here; Unity's Screen.width and Screen.height are read-only.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class RenderSettings
    {
        internal static readonly Color defaultAmbientLight = new Color(0.2f, 0.2f, 0.2f, 1f);

        public static Color ambientLight { get; set; } = defaultAmbientLight;
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
    }

    public static class GUILayout
    {
        // Read-back: the labels drawn in the last OnGUI pass.
        public static readonly List<string> labels = new List<string>();

        /// <summary>
        /// Records the text and ignores the style; Unity draws a label.
        /// </summary>
        public static void Label(string text, GUIStyle style)
        {
            labels.Add(text);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        /// <summary>
        /// Only the one-type form; Unity also has constructors taking two or three types.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; }

        internal Scene(string name)
        {
            this.name = name;
        }
    }

    public static class SceneManager
    {
        internal static string activeScene = "Scene";

        public static Scene GetActiveScene()
        {
            return new Scene(activeScene);
        }

        // At the end of the frame every object not kept by DontDestroyOnLoad goes.
        public static void LoadScene(string sceneName)
        {
            Engine.pendingScene = sceneName;
        }
    }
}
