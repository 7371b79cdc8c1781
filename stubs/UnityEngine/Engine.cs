// Stand-in for the Unity engine (stubs/UnityEngine): the host's handle on the one world — play, frames, messages,
// coroutines, destruction, scene loads and reset.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        // Every component of the scene and of the assets, in the order in which they were added.
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        internal static string pendingScene;
        internal static int frameCount;

        public static void Step(float deltaTime)
        {
            if (!Application.isPlaying)
            {
                Application.isPlaying = true;
            }
            frameCount++;
            Time.Advance(deltaTime);

            bool started = true;
            while (started)
            {
                started = false;
                foreach (MonoBehaviour b in Behaviours())
                {
                    if (!b.started && Runs(b))
                    {
                        b.started = true;
                        started = true;
                        Send(b, "Start");
                    }
                }
            }
            SendToStarted("Update");
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && c.lastFrame < frameCount && Time.m_Time >= c.resumeAt)
                {
                    Resume(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
            SendToStarted("LateUpdate");
            GUILayout.labels.Clear();
            // OnGUI is sent once per frame here, while Unity calls it several times a frame, at
            // least once for layout and once for repaint.
            SendToStarted("OnGUI");
            AudioSource.AdvanceAll(deltaTime);

            foreach (var pending in pendingDestroys.ToArray())
            {
                if (pending.Value <= Time.m_Time)
                {
                    pendingDestroys.Remove(pending);
                    DestroyNow(pending.Key);
                }
            }
            if (pendingScene != null)
            {
                LoadPendingScene();
            }
        }

        // Frames of deltaTime until that much unscaled time has passed.
        public static void Run(float seconds, float deltaTime = 1f / 60)
        {
            int frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                Step(deltaTime);
            }
        }

        public static void Reset()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is Transform t && t.parent == null && !c.destroyed)
                {
                    DestroyNow(t.gameObject);
                }
            }
            components.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            pendingScene = null;
            frameCount = 0;
            Resources.Clear();
            PlayerPrefs.Clear();
            Time.Reset();
            Cursor.Reset();
            Screen.width = 1280;
            Screen.height = 720;
            RenderSettings.ambientLight = RenderSettings.defaultAmbientLight;
            GUILayout.labels.Clear();
            Random.ResetState();
            Application.SetPlaying(false);
            SceneManager.activeScene = "Scene";
        }

        internal static bool InScene(GameObject go)
        {
            return !go.isAsset && !go.destroyed;
        }

        static bool Runs(MonoBehaviour b)
        {
            return !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy && InScene(b.gameObject);
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (Component c in components)
            {
                if (c is MonoBehaviour b)
                {
                    list.Add(b);
                }
            }
            return list;
        }

        static void SendToStarted(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.started && Runs(b))
                {
                    Send(b, message);
                }
            }
        }

        // Play starts as a scene load does: Awake, then OnEnable, for each behaviour on an active object.
        internal static void StartPlay()
        {
            foreach (MonoBehaviour b in Behaviours())
            {
                if (!b.destroyed && b.gameObject.activeInHierarchy && InScene(b.gameObject))
                {
                    Wake(b);
                }
            }
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.enableSent && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enableSent = true;
                Send(b, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour b)
        {
            if (b.enableSent)
            {
                b.enableSent = false;
                Send(b, "OnDisable");
            }
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (!Application.isPlaying || !b.awoken || !b.gameObject.activeInHierarchy || !InScene(b.gameObject))
            {
                return;
            }
            if (b.enabled)
            {
                Wake(b);
            }
            else
            {
                Sleep(b);
            }
        }

        static List<MonoBehaviour> BehavioursUnder(GameObject go)
        {
            var list = new List<MonoBehaviour>();
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour b)
                {
                    list.Add(b);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                list.AddRange(BehavioursUnder(child.gameObject));
            }
            return list;
        }

        // Activation wakes what has not woken; deactivation disables and stops coroutines.
        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (!Application.isPlaying || !InScene(go))
            {
                return;
            }
            foreach (MonoBehaviour b in BehavioursUnder(go))
            {
                if (active && b.gameObject.activeInHierarchy)
                {
                    Wake(b);
                }
                else if (!active)
                {
                    Sleep(b);
                    StopCoroutines(b);
                }
            }
        }

        static void StopCoroutines(MonoBehaviour b)
        {
            foreach (Coroutine c in coroutines)
            {
                if (ReferenceEquals(c.owner, b))
                {
                    c.done = true;
                }
            }
        }

        internal static void Resume(Coroutine c)
        {
            c.lastFrame = frameCount;
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                c.done = true;
                return;
            }
            // Only WaitForSeconds delays a coroutine here, and any other yielded value resumes it
            // on the next frame. In Unity, yielding a nested coroutine or enumerator waits until
            // that one finishes.
            var wait = c.routine.Current as WaitForSeconds;
            c.resumeAt = wait == null ? double.MinValue : Time.m_Time + wait.seconds;
        }

        // Messages are found by name, private ones included; the most derived declaration wins.
        static MethodInfo FindMessage(Type type, string message)
        {
            var key = new KeyValuePair<Type, string>(type, message);
            if (!messages.TryGetValue(key, out MethodInfo found))
            {
                for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == message && m.GetParameters().Length <= 1 && !m.IsGenericMethod)
                        {
                            found = m;
                            break;
                        }
                    }
                }
                messages[key] = found;
            }
            return found;
        }

        internal static void Send(MonoBehaviour b, string message, object arg = null)
        {
            MethodInfo m = FindMessage(b.GetType(), message);
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void SendMessage(GameObject go, string message, object arg)
        {
            // Only enabled, woken behaviours get the message here, and a missing receiver is
            // silent. Unity also delivers SendMessage to disabled behaviours, and by default it
            // logs an error when nothing receives the message.
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour b && Runs(b))
                {
                    Send(b, message, arg);
                }
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj != null)
            {
                pendingDestroys.Add(new KeyValuePair<Object, double>(obj, t > 0 ? Time.m_Time + t : double.MinValue));
            }
        }

        /// <summary>
        /// Destroying a Transform does nothing here, and no error is logged; Unity refuses to
        /// destroy a Transform and reports an error.
        /// </summary>
        static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.transform.Detach();
                List<MonoBehaviour> behaviours = BehavioursUnder(go);
                foreach (MonoBehaviour b in behaviours)
                {
                    Sleep(b);
                }
                foreach (MonoBehaviour b in behaviours)
                {
                    Forget(b);
                }
                MarkDestroyed(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour b)
                {
                    Sleep(b);
                    Forget(b);
                }
                c.gameObject.components.Remove(c);
                components.Remove(c);
                c.destroyed = true;
            }
            else if (!(obj is Component))
            {
                obj.destroyed = true;
            }
        }

        static void Forget(MonoBehaviour b)
        {
            StopCoroutines(b);
            if (b.awoken && !b.destroyed)
            {
                Send(b, "OnDestroy");
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
            {
                MarkDestroyed(child.gameObject);
            }
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                components.Remove(c);
            }
            go.destroyed = true;
        }

        static void LoadPendingScene()
        {
            string scene = pendingScene;
            pendingScene = null;
            foreach (Component c in components.ToArray())
            {
                if (c is Transform t && t.parent == null && !c.destroyed && InScene(t.gameObject) && !t.gameObject.keepOnLoad)
                {
                    DestroyNow(t.gameObject);
                }
            }
            SceneManager.activeScene = scene;
            Time.m_SinceLoad = 0;
        }

        // A prefab leaves the scene with its children.
        internal static void MakeAsset(GameObject go)
        {
            go.isAsset = true;
            foreach (Transform child in go.transform.children)
            {
                MakeAsset(child.gameObject);
            }
        }
    }
}
