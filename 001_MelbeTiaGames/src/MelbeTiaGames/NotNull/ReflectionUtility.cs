/*
 * Returns the fields of a type that carry an attribute whose runtime type is exactly T, in the
 * order reflection lists them. A type with no such field gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MelbeTiaGames.NotNull
{
    public static class ReflectionUtility
    {
        public static List<FieldInfo> GetFieldsWithAttributeFromType<T>(Type classToInspect, BindingFlags reflectionFlags = 0)
        {
            var listOfFieldsWithAttribute = new List<FieldInfo>();
            FieldInfo[] allFields;
            // Flags of 0 fall back to the parameterless GetFields, which returns only public
            // fields, inherited public ones included.
            if (reflectionFlags == 0)
            {
                allFields = classToInspect.GetFields();
            }
            else
            {
                allFields = classToInspect.GetFields(reflectionFlags);
            }

            foreach (var field in allFields)
            {
                Attribute[] attrs = Attribute.GetCustomAttributes(field);
                foreach (var attr in attrs)
                {
                    // An attribute derived from T does not count, because the types must be equal.
                    // The break keeps a field from being added twice.
                    if (attr.GetType() == typeof(T))
                    {
                        listOfFieldsWithAttribute.Add(field);
                        break;
                    }
                }
            }

            return listOfFieldsWithAttribute;
        }
    }
}
