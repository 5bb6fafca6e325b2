namespace MelbeTiaGames.Tools.SaveGame
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text.Json;
    using System.Text.Json.Nodes;
    using System.Text.Json.Serialization;
    using UnityEngine;

    /// <summary>
    /// Writes an object's serialized fields as JSON and reads them back over an object, by the
    /// engine's serialization rules: public or [SerializeField] fields, neither [NonSerialized]
    /// nor readonly, holding numbers, bools, enums, strings, one-dimensional arrays and lists, the
    /// engine's value types, or [Serializable] classes and structs (ten levels deep at most).
    /// References to engine objects are not written; the object read into keeps its own.
    /// <see cref="ISerializationCallbackReceiver"/> is called before writing and after reading,
    /// on the object and on every nested object.
    /// </summary>
    public static class SaveGameSerializer
    {
        /// <summary>
        /// Each nested object adds one level, while list and array items stay on their container's
        /// level. A source field is at depth 1, and a field of its object is at 2. Values past 10
        /// are written as null and left as they are when read, which also ends reference cycles.
        /// </summary>
        private const int MaxDepth = 10;

        /// <summary>
        /// DeclaredOnly because SerializedFields walks each base type itself. That way private base
        /// fields are found and no field is listed twice.
        /// </summary>
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Named float literals let NaN and infinities be written and read instead of throwing.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            WriteIndented = true,
        };

        /// <summary>
        /// Filled on the first use of each type and never cleared.
        /// </summary>
        private static readonly Dictionary<Type, List<FieldInfo>> FieldsByType = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>
        /// The serialized fields of <paramref name="source"/> as JSON.
        /// </summary>
        public static string ToJson(object source)
        {
            return SaveGameSerializer.WriteObject(source, 0).ToJsonString(SaveGameSerializer.Options);
        }

        /// <summary>
        /// Sets the serialized fields of <paramref name="target"/> found in <paramref name="json"/>
        /// (from <see cref="ToJson"/>); fields missing from it keep their values.
        /// </summary>
        public static void FromJsonOverwrite(string json, object target)
        {
            // Throws if json does not hold a JSON object.
            SaveGameSerializer.ReadObject(JsonNode.Parse(json).AsObject(), target, 0);
        }

        private static JsonObject WriteObject(object source, int depth)
        {
            if (source is ISerializationCallbackReceiver receiver)
            {
                // Called before the fields are read, so the object can copy state into its
                // serialized fields first.
                receiver.OnBeforeSerialize();
            }

            var json = new JsonObject();
            foreach (FieldInfo field in SaveGameSerializer.SerializedFields(source.GetType()))
            {
                json[field.Name] = SaveGameSerializer.WriteValue(field.GetValue(source), field.FieldType, depth + 1);
            }

            return json;
        }

        private static JsonNode WriteValue(object value, Type type, int depth)
        {
            // Null stands both for a null value and for a value past MaxDepth.
            if (value == null || depth > SaveGameSerializer.MaxDepth)
            {
                return null;
            }

            if (SaveGameSerializer.IsPlain(type))
            {
                // Enums are written as their numbers, since no enum converter is given.
                return JsonSerializer.SerializeToNode(value, type, SaveGameSerializer.Options);
            }

            if (SaveGameSerializer.IsSequence(type))
            {
                var array = new JsonArray();
                Type elementType = SaveGameSerializer.ElementType(type);
                foreach (object item in (IList)value)
                {
                    array.Add(SaveGameSerializer.WriteValue(item, elementType, depth));
                }

                return array;
            }

            return SaveGameSerializer.WriteObject(value, depth);
        }

        private static void ReadObject(JsonObject json, object target, int depth)
        {
            foreach (FieldInfo field in SaveGameSerializer.SerializedFields(target.GetType()))
            {
                if (json.TryGetPropertyValue(field.Name, out JsonNode node))
                {
                    // The current value is passed in so a nested object is filled in place,
                    // keeping fields that are never written, such as engine references.
                    field.SetValue(target, SaveGameSerializer.ReadValue(node, field.FieldType, field.GetValue(target), depth + 1));
                }
            }

            if (target is ISerializationCallbackReceiver receiver)
            {
                // Called only after every field found in the JSON is set.
                receiver.OnAfterDeserialize();
            }
        }

        private static object ReadValue(JsonNode node, Type type, object current, int depth)
        {
            if (depth > SaveGameSerializer.MaxDepth)
            {
                return current;
            }

            if (SaveGameSerializer.IsPlain(type))
            {
                // A null string therefore reads back as the target's current string, not as null.
                return node == null ? current : node.Deserialize(type, SaveGameSerializer.Options);
            }

            if (SaveGameSerializer.IsSequence(type))
            {
                Type elementType = SaveGameSerializer.ElementType(type);
                // A null sequence reads back as an empty one, never as null.
                JsonArray array = node == null ? new JsonArray() : node.AsArray();
                // Sequences are always rebuilt, never filled in place. Their items are read with
                // no current value, so engine references held by items are lost.
                IList list = type.IsArray ? Array.CreateInstance(elementType, array.Count) : (IList)Activator.CreateInstance(type);
                for (int index = 0; index < array.Count; index++)
                {
                    object item = SaveGameSerializer.ReadValue(array[index], elementType, null, depth);
                    if (type.IsArray)
                    {
                        list[index] = item;
                    }
                    else
                    {
                        list.Add(item);
                    }
                }

                return list;
            }

            // A null object in the JSON leaves the current object as it is, or gives a new default
            // one when there is none.
            object target = current ?? SaveGameSerializer.NewInstance(type);
            if (node != null)
            {
                SaveGameSerializer.ReadObject(node.AsObject(), target, depth);
            }

            return target;
        }

        private static List<FieldInfo> SerializedFields(Type type)
        {
            if (SaveGameSerializer.FieldsByType.TryGetValue(type, out List<FieldInfo> cached))
            {
                return cached;
            }

            var fields = new List<FieldInfo>();
            // Stops at object, ValueType, engine classes such as MonoBehaviour, and runtime types,
            // whose fields are never written.
            for (Type current = type; current != null && !SaveGameSerializer.IsOutsideData(current); current = current.BaseType)
            {
                foreach (FieldInfo field in current.GetFields(SaveGameSerializer.FieldFlags))
                {
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                    // IsInitOnly marks readonly fields.
                    if (serialized && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false) && SaveGameSerializer.IsData(field.FieldType))
                    {
                        fields.Add(field);
                    }
                }
            }

            SaveGameSerializer.FieldsByType[type] = fields;
            return fields;
        }

        /// <summary>
        /// Whether a field of this type holds data that is written.
        /// </summary>
        private static bool IsData(Type type)
        {
            if (SaveGameSerializer.IsPlain(type))
            {
                return true;
            }

            if (SaveGameSerializer.IsSequence(type))
            {
                // Multidimensional arrays are left out, as are sequences whose element type is not
                // data.
                return (!type.IsArray || type.GetArrayRank() == 1) && SaveGameSerializer.IsData(SaveGameSerializer.ElementType(type));
            }

            if (typeof(UnityEngine.Object).IsAssignableFrom(type) || SaveGameSerializer.IsOutsideData(type) || type.IsAbstract || type.IsInterface)
            {
                return false;
            }

            // Engine value types such as Vector3 count as data without [Serializable].
            return type.IsDefined(typeof(SerializableAttribute), false) || (type.IsValueType && type.Assembly == typeof(UnityEngine.Object).Assembly);
        }

        /// <summary>
        /// Engine classes and the runtime's types hold no data of their own that is written.
        /// </summary>
        private static bool IsOutsideData(Type type)
        {
            // Any namespace starting with System counts, so fields such as DateTime or decimal are
            // never written.
            return type == typeof(object)
                || type == typeof(ValueType)
                || (!type.IsValueType && type.Assembly == typeof(UnityEngine.Object).Assembly)
                || (type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal));
        }

        private static bool IsPlain(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string);
        }

        private static bool IsSequence(Type type)
        {
            return type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>));
        }

        private static Type ElementType(Type type)
        {
            return type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
        }

        private static object NewInstance(Type type)
        {
            // A parameterless constructor of any access is used so field initializers run.
            // Otherwise all fields start as zero or null.
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
