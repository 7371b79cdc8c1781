// Stand-in for the Unity engine (stubs/UnityEngine): the serializer's part — the defaults that it fills in and
// the copy that Instantiate makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Serialization
    {
        /// <summary>
        /// Nested serializable classes are followed at most this deep here; Unity's serializer
        /// stops at 10 levels.
        /// </summary>
        const int MaxDepth = 7;

        // Public or [SerializeField] instance fields without [NonSerialized], of a type the serializer keeps.
        internal static List<FieldInfo> Fields(Type type)
        {
            var fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Keeps(f.FieldType))
                    {
                        fields.Add(f);
                    }
                }
            }
            return fields;
        }

        static bool Keeps(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsElement(t.GetGenericArguments()[0]);
            }
            if (t.IsValueType)
            {
                return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
            }
            return IsSerializableClass(t);
        }

        static bool IsElement(Type t)
        {
            return !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && Keeps(t);
        }

        static bool IsSerializableClass(Type t)
        {
            return t == typeof(Gradient) || (t.IsClass && !t.IsAbstract && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t)
                && t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace != "System" && !(t.Namespace ?? "").StartsWith("System."));
        }

        static object Create(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        // The serializer never leaves these null: strings are "", arrays and lists empty, classes new.
        internal static void FillDefaults(object target, int depth)
        {
            if (depth > MaxDepth)
            {
                return;
            }
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string))
                    {
                        f.SetValue(target, "");
                    }
                    else if (t.IsArray)
                    {
                        f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                    }
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        f.SetValue(target, Create(t));
                    }
                    else if (IsSerializableClass(t))
                    {
                        value = Create(t);
                        f.SetValue(target, value);
                    }
                }
                if (value != null && IsSerializableClass(t))
                {
                    FillDefaults(value, depth + 1);
                }
            }
        }

        // A reference into the copied hierarchy points at its copy; arrays, lists and classes are copied.
        internal static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object copy) ? copy : o;
            }
            Type t = value.GetType();
            if (value is Array array)
            {
                Array result = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    result.SetValue(Copy(array.GetValue(i), map, depth), i);
                }
                return result;
            }
            if (value is IList list && t.IsGenericType)
            {
                var result = (IList)Create(t);
                foreach (object item in list)
                {
                    result.Add(Copy(item, map, depth));
                }
                return result;
            }
            if (IsSerializableClass(t) && depth < MaxDepth)
            {
                object result = Create(t);
                CopyFields(value, result, map, depth + 1);
                return result;
            }
            return value;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                f.SetValue(to, Copy(f.GetValue(from), map, depth));
            }
        }
    }

    static class Cloner
    {
        // A deep copy of the GameObject hierarchy; the clone wakes at once during play.
        internal static Object Instantiate(Object original, Transform parent, bool withParent)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // Unity can also clone other Objects such as materials or ScriptableObjects; this
                // stub throws for anything that is neither a GameObject nor a component.
                throw new NotSupportedException("The stand-in instantiates GameObjects and components only.");
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneHierarchy(source, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    Serialization.CopyFields(c, pair.Value, map, 0);
                }
            }
            clone.name = source.name + "(Clone)";
            if (withParent)
            {
                clone.transform.SetParent(parent, false);
            }
            else
            {
                clone.transform.localPosition = source.transform.position;
                clone.transform.localRotation = source.transform.rotation;
            }
            if (Application.isPlaying && clone.activeInHierarchy)
            {
                Engine.ActiveChanged(clone, true);
            }
            return map[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform);
            go.tag = source.tag;
            go.layer = source.layer;
            go.SetActiveSilently(source.activeSelf);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (!(c is Transform))
                {
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.Attach(go);
                    go.components.Add(copy);
                    Engine.components.Add(copy);
                    map[c] = copy;
                }
            }
            foreach (Transform child in source.transform.children)
            {
                CloneHierarchy(child.gameObject, map).transform.SetParent(go.transform, false);
            }
            return go;
        }
    }
}
