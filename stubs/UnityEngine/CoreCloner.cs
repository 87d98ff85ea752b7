// Stand-in for Unity's engine (UnityEngine): the copying behind Object.Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly object Skip = new object();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Tuple<Vector3, Quaternion> placement)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                var copy = (Object)Create(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneTree(source, map, pairs);
            root.name = source.name + "(Clone)";
            root.SetActiveSilently(false);
            foreach (var pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            if (!(source.transform.parent is null))
            {
                root.transform.localPosition = source.transform.position;
                root.transform.localRotation = source.transform.rotation;
            }
            if (!(parent is null))
            {
                root.transform.SetParent(parent, worldSpace);
            }
            if (placement != null)
            {
                root.transform.position = placement.Item1;
                root.transform.rotation = placement.Item2;
            }
            foreach (var pair in pairs)
            {
                EngineLoop.Added(pair.Value);
            }
            if (source.activeSelf)
            {
                root.SetActive(true);
            }
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.SetActiveSilently(source.activeSelf);
            map[source] = go;
            if (source.transform.GetType() != typeof(Transform))
            {
                go.AddComponent(source.transform.GetType());
                CopyFields(source.transform, go.transform, map);
            }
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            map[source.transform] = go.transform;
            foreach (Component component in source.ComponentList)
            {
                if (component is Transform)
                {
                    continue;
                }
                var copy = (Component)Create(component.GetType());
                copy.Attach(go);
                map[component] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(component, copy));
            }
            foreach (Transform child in source.transform.Children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map, pairs);
                childCopy.transform.SetParent(go.transform, false);
            }
            return go;
        }

        private static object Create(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        private static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        // The fields of the project's types that Unity serialises.
        private static bool IsSerialized(FieldInfo field) =>
            !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false) && (field.IsPublic || field.IsDefined(typeof(SerializeField), false));

        // What Unity's serialiser gives a new component of the project's: empty arrays and lists,
        // and new events and [Serializable] objects, where the field is still null.
        internal static void FillSerialized(object target, int depth = 0)
        {
            for (Type t = target.GetType(); t != null && !IsEngineType(t) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(AllInstance))
                {
                    if (!IsSerialized(field) || field.GetValue(target) != null)
                    {
                        continue;
                    }
                    Type type = field.FieldType;
                    if (type.IsArray)
                    {
                        field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                    }
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        field.SetValue(target, Activator.CreateInstance(type));
                    }
                    else if (depth < 3 && !type.IsAbstract && !type.IsValueType && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                             && (typeof(Events.UnityEventBase).IsAssignableFrom(type) || (type.IsDefined(typeof(SerializableAttribute), false) && !type.Assembly.FullName.StartsWith("System")))
                             && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        // Nested objects are filled only while depth is below 3 here, so null
                        // fields deeper down stay null. Unity's serializer fills them down to its
                        // depth limit of 10.
                        object value = Activator.CreateInstance(type);
                        FillSerialized(value, depth + 1);
                        field.SetValue(target, value);
                    }
                }
            }
        }

        // Engine-side types: every field. The project's types: what Unity would serialise.
        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform))
                {
                    break;
                }
                bool engine = IsEngineType(t);
                foreach (FieldInfo field in t.GetFields(AllInstance))
                {
                    if (!engine && !IsSerialized(field))
                    {
                        continue;
                    }
                    object value = CopyValue(field.GetValue(source), field.FieldType, map, engine, depth);
                    if (!ReferenceEquals(value, Skip))
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, bool engine, int depth)
        {
            if (value == null || value is string || value is Type || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            }
            if (value is Delegate || depth > 7)
            {
                // Values more than seven levels down are left as the target already has them, and
                // each array, list or [Serializable] object adds a level. Unity's serializer goes
                // ten levels deep.
                return Skip;
            }
            Type type = value.GetType();
            if (value is Array array)
            {
                Type element = type.GetElementType();
                if (typeof(Delegate).IsAssignableFrom(element))
                {
                    return Array.CreateInstance(element, 0);
                }
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item = CopyValue(array.GetValue(i), element, map, engine, depth + 1);
                    copy.SetValue(ReferenceEquals(item, Skip) ? null : item, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                if (!typeof(Delegate).IsAssignableFrom(element))
                {
                    foreach (object item in (IList)value)
                    {
                        object itemCopy = CopyValue(item, element, map, engine, depth + 1);
                        copy.Add(ReferenceEquals(itemCopy, Skip) ? null : itemCopy);
                    }
                }
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsValueType && (IsEngineType(type) || !type.Assembly.FullName.StartsWith("System")))
            {
                object copy = Create(type);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            // Every struct is copied whole here, including project structs without [Serializable],
            // which Unity's serializer leaves at their default in the clone.
            if (type.IsValueType)
            {
                return value;
            }
            return engine ? value : Skip;
        }
    }
}
