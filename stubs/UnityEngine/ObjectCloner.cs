// Stand-in for the Unity engine's Instantiate: clones GameObject hierarchies and assets, copying their state
// and filling their serialized fields as the engine's serializer does (also for new assets).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Clones objects as the engine's Instantiate does. Components are created fresh (constructors run); scripts
    /// (any assembly but this one) get their serialized fields copied (public or [SerializeField], not
    /// [NonSerialized] nor readonly, of a type the serializer takes), the engine's own components all their
    /// fields but [NonSerialized] ones. References to objects inside the cloned hierarchy are pointed at the
    /// clones; arrays, lists, dictionaries, hash sets, structs and [Serializable] classes are copied deeply.
    /// A clone (like a new asset) then has its serialized fields left null filled, as deserializing fills them.
    /// </summary>
    internal static class ObjectCloner
    {
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private const int MaxDepth = 10;

        private static readonly Dictionary<Type, FieldInfo[]> CopiedFields = new Dictionary<Type, FieldInfo[]>();

        private static readonly Dictionary<Type, bool> PlainStructs = new Dictionary<Type, bool>();

        /// <summary>Clones <paramref name="original"/>; a GameObject clone is placed, then woken when active.</summary>
        internal static Object Clone(Object original, Transform parent, bool placeInWorld, Vector3 position, Quaternion rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                Object asset = (Object)ObjectCloner.NewInstance(original.GetType());
                map[original] = asset;
                ObjectCloner.CopyFields(original, asset, map, 0);
                asset.name = original.name + "(Clone)";
                return asset;
            }

            GameObject cloneRoot = ObjectCloner.CloneHierarchy(sourceRoot, null, map);
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component source)
                {
                    ObjectCloner.CopyComponent(source, (Component)pair.Value, map);
                }
            }

            cloneRoot.name = sourceRoot.name + "(Clone)";
            Transform cloneTransform = cloneRoot.transform;
            if (parent != null)
            {
                cloneTransform.SetParent(parent, false);
            }
            else if (!placeInWorld)
            {
                cloneTransform.SetPositionAndRotation(sourceRoot.transform.position, sourceRoot.transform.rotation);
            }

            if (placeInWorld)
            {
                cloneTransform.SetPositionAndRotation(position, rotation);
            }

            cloneRoot.OnEnteredWorld();
            return (Object)map[original];
        }

        /// <summary>Calls OnAfterDeserialize on the components of <paramref name="gameObject"/>, as loading a scene or prefab does.</summary>
        internal static void AfterDeserialize(GameObject gameObject)
        {
            foreach (Component component in gameObject.ComponentList.ToArray())
            {
                if (component is ISerializationCallbackReceiver receiver)
                {
                    EngineLoop.Guard(receiver.OnAfterDeserialize);
                }
            }
        }

        /// <summary>
        /// Gives every serialized field of script or asset <paramref name="target"/> left null (strings, arrays,
        /// lists, [Serializable] classes, and those inside them and inside its structs and elements) an empty
        /// value, as the engine's serializer does when it deserializes a script or asset, or creates an asset.
        /// </summary>
        internal static void Fill(object target, int depth = 0)
        {
            foreach (FieldInfo field in ObjectCloner.FieldsToCopy(target.GetType()))
            {
                if (!ObjectCloner.IsEngineSide(field.DeclaringType) && ObjectCloner.IsFilled(field.FieldType))
                {
                    field.SetValue(target, ObjectCloner.Filled(field.GetValue(target), field.FieldType, depth + 1));
                }
            }
        }

        private static object Filled(object value, Type type, int depth)
        {
            if (depth > ObjectCloner.MaxDepth)
            {
                return value;
            }

            value = value ?? (type == typeof(string) ? string.Empty : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : ObjectCloner.NewInstance(type));
            Type elementType = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (elementType != null && ObjectCloner.IsFilled(elementType))
            {
                IList items = (IList)value;
                for (int index = 0; index < items.Count; index++)
                {
                    items[index] = ObjectCloner.Filled(items[index], elementType, depth + 1);
                }
            }
            else if (elementType == null && type != typeof(string) && !ObjectCloner.IsEngineSide(type))
            {
                ObjectCloner.Fill(value, depth);
            }

            return value;
        }

        private static bool IsFilled(Type type)
        {
            return !type.IsPrimitive && !type.IsEnum && !typeof(Object).IsAssignableFrom(type) && !(type.IsValueType && ObjectCloner.IsEngineSide(type));
        }

        private static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject clone = new GameObject(source.name, source.transform.GetType(), false);
            clone.SetActiveState(source.activeSelf);
            clone.tag = source.tag;
            clone.layer = source.layer;
            map[source] = clone;
            map[source.transform] = clone.transform;
            if (parent != null)
            {
                clone.transform.SetParent(parent, false);
            }

            foreach (Component component in source.ComponentList)
            {
                if (!(component is Transform))
                {
                    Component cloneComponent = (Component)ObjectCloner.NewInstance(component.GetType());
                    clone.AttachComponent(cloneComponent);
                    map[component] = cloneComponent;
                }
            }

            foreach (Transform child in source.transform.Children)
            {
                ObjectCloner.CloneHierarchy(child.gameObject, clone.transform, map);
            }

            return clone;
        }

        private static void CopyComponent(Component source, Component clone, Dictionary<object, object> map)
        {
            if (source is Transform sourceTransform)
            {
                Transform cloneTransform = (Transform)clone;
                cloneTransform.localPosition = sourceTransform.localPosition;
                cloneTransform.localRotation = sourceTransform.localRotation;
                cloneTransform.localScale = sourceTransform.localScale;
            }
            else if (source is Behaviour sourceBehaviour)
            {
                ((Behaviour)clone).SetEnabledState(sourceBehaviour.enabled);
            }

            ObjectCloner.CopyFields(source, clone, map, 0);
        }

        private static void CopyFields(object source, object clone, Dictionary<object, object> map, int depth)
        {
            if (source is ISerializationCallbackReceiver sourceReceiver)
            {
                EngineLoop.Guard(sourceReceiver.OnBeforeSerialize);
            }

            foreach (FieldInfo field in ObjectCloner.FieldsToCopy(source.GetType()))
            {
                field.SetValue(clone, ObjectCloner.CopyValue(field.GetValue(source), map, depth + 1));
            }

            ObjectCloner.Fill(clone, depth);

            if (clone is ISerializationCallbackReceiver cloneReceiver)
            {
                EngineLoop.Guard(cloneReceiver.OnAfterDeserialize);
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null || value is string)
            {
                return value;
            }

            if (map.TryGetValue(value, out object mapped))
            {
                return mapped;
            }

            Type type = value.GetType();
            if (value is Object || type.IsPrimitive || type.IsEnum || depth > ObjectCloner.MaxDepth)
            {
                return value;
            }

            if (value is Delegate callback)
            {
                Delegate result = null;
                foreach (Delegate part in callback.GetInvocationList())
                {
                    bool retarget = part.Target is Object && map.ContainsKey(part.Target);
                    result = Delegate.Combine(result, retarget ? Delegate.CreateDelegate(part.GetType(), map[part.Target], part.Method) : part);
                }

                return result;
            }

            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                if (array.Rank == 1 && !ObjectCloner.IsPlain(type.GetElementType()))
                {
                    for (int index = 0; index < array.Length; index++)
                    {
                        copy.SetValue(ObjectCloner.CopyValue(array.GetValue(index), map, depth + 1), index);
                    }
                }

                return copy;
            }

            if (type.IsGenericType && (value is IList || value is IDictionary || type.GetGenericTypeDefinition() == typeof(HashSet<>)))
            {
                return ObjectCloner.CopyCollection(value, type, map, depth);
            }

            if (type.IsValueType)
            {
                if (ObjectCloner.IsPlain(type))
                {
                    return value;
                }

                object boxed = RuntimeHelpers.GetUninitializedObject(type);
                ObjectCloner.CopyFields(value, boxed, map, depth);
                return boxed;
            }

            if (ObjectCloner.IsMarkedSerializable(type) && (type.Namespace == null || !type.Namespace.StartsWith("System")))
            {
                object copy = ObjectCloner.NewInstance(type);
                ObjectCloner.CopyFields(value, copy, map, depth);
                return copy;
            }

            return value;
        }

        private static object CopyCollection(object value, Type type, Dictionary<object, object> map, int depth)
        {
            object copy = Activator.CreateInstance(type);
            if (value is IDictionary dictionary)
            {
                IDictionary target = (IDictionary)copy;
                foreach (DictionaryEntry entry in dictionary)
                {
                    target.Add(ObjectCloner.CopyValue(entry.Key, map, depth + 1), ObjectCloner.CopyValue(entry.Value, map, depth + 1));
                }
            }
            else if (value is IList list)
            {
                IList target = (IList)copy;
                foreach (object item in list)
                {
                    target.Add(ObjectCloner.CopyValue(item, map, depth + 1));
                }
            }
            else
            {
                MethodInfo add = type.GetMethod("Add");
                foreach (object item in (IEnumerable)value)
                {
                    add.Invoke(copy, new[] { ObjectCloner.CopyValue(item, map, depth + 1) });
                }
            }

            return copy;
        }

        private static IEnumerable<FieldInfo> FieldsToCopy(Type type)
        {
            if (ObjectCloner.CopiedFields.TryGetValue(type, out FieldInfo[] cached))
            {
                return cached;
            }

            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type current = type; current != null && !ObjectCloner.IsEngineBase(current); current = current.BaseType)
            {
                bool engineSide = ObjectCloner.IsEngineSide(current);
                foreach (FieldInfo field in current.GetFields(ObjectCloner.FieldFlags))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }

                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                    if (engineSide || (serialized && !field.IsInitOnly && ObjectCloner.IsSerializableType(field.FieldType)))
                    {
                        fields.Add(field);
                    }
                }
            }

            FieldInfo[] result = fields.ToArray();
            ObjectCloner.CopiedFields[type] = result;
            return result;
        }

        private static bool IsEngineBase(Type type)
        {
            return type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)
                || type == typeof(Transform) || type == typeof(ScriptableObject) || type == typeof(object) || type == typeof(ValueType);
        }

        private static bool IsEngineSide(Type type)
        {
            return type.Assembly == typeof(Object).Assembly;
        }

        /// <summary>The engine's serializer rules, simplified: what a script field may hold to be serialized.</summary>
        private static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }

            // Only rank 1 arrays pass, but an element type that is itself a rank 1 array or a
            // List<> passes in turn, so fields such as int[][] or List<List<int>> count as
            // serialized in this stub and get copied and filled, while Unity serializes no nested
            // container types and leaves such fields out.
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && ObjectCloner.IsSerializableType(type.GetElementType());
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return ObjectCloner.IsSerializableType(type.GetGenericArguments()[0]);
            }

            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract || (type.Namespace != null && type.Namespace.StartsWith("System")))
            {
                return false;
            }

            return ObjectCloner.IsMarkedSerializable(type) || (type.IsValueType && ObjectCloner.IsEngineSide(type));
        }

        private static bool IsMarkedSerializable(Type type)
        {
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsPlain(Type type)
        {
            if (type.IsPrimitive || type.IsEnum)
            {
                return true;
            }

            if (!type.IsValueType)
            {
                return false;
            }

            if (ObjectCloner.PlainStructs.TryGetValue(type, out bool plain))
            {
                return plain;
            }

            ObjectCloner.PlainStructs[type] = false;
            plain = true;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                plain &= ObjectCloner.IsPlain(field.FieldType);
            }

            ObjectCloner.PlainStructs[type] = plain;
            return plain;
        }

        private static object NewInstance(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
