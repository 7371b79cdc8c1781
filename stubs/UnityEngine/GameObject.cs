// Stand-in for the Unity engine (stubs/UnityEngine): GameObject, a named holder of components in the scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        Transform m_Transform;
        bool m_Active = true;
        internal bool isAsset;
        internal bool keepOnLoad;

        public string tag = "Untagged";
        public int layer;

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            m_Transform = rectTransform ? new RectTransform() : new Transform();
            m_Transform.Attach(this);
            components.Add(m_Transform);
            Engine.components.Add(m_Transform);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public bool activeSelf
        {
            get { return m_Active; }
        }

        public bool activeInHierarchy
        {
            get { return m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public bool active
        {
            get { return activeInHierarchy; }
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            m_Active = value;
            if (was != activeInHierarchy)
            {
                Engine.ActiveChanged(this, !was);
            }
        }

        // Serialized state for Instantiate: the copy is made with the original's active flag.
        internal void SetActiveSilently(bool value)
        {
            m_Active = value;
        }

        public bool CompareTag(string value)
        {
            // An undefined tag just gives false here, while Unity reports an error for a tag that
            // is not defined in the project.
            return tag == value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (require.m_Type0 != null && GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            Serialization.FillDefaults(component, 0);
            components.Add(component);
            Engine.components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                if (!Application.isPlaying)
                {
                    Engine.Send(behaviour, "Reset");
                }
                else if (activeInHierarchy && Engine.InScene(this))
                {
                    Engine.Wake(behaviour);
                }
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        // Active objects in the scene only.
        public static GameObject Find(string name)
        {
            // The name must match whole, so a path with slashes finds nothing here, unlike Unity,
            // which treats such a name as a hierarchy path.
            foreach (Component c in Engine.components)
            {
                if (c is Transform t && t.name == name && Engine.InScene(t.gameObject) && t.gameObject.activeInHierarchy)
                {
                    return t.gameObject;
                }
            }
            return null;
        }
    }
}
