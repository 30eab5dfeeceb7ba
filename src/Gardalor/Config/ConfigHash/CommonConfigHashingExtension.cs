/*
 * Produces a hex MurmurHash3 hash of a CommonConfig, and separately normalizes a config's object
 * graph in place with reflection. Normalizing walks every instance field recursively and skips
 * primitive and simple types. It processes array elements in place, rebuilds other non-generic
 * collections and dictionaries through the copy constructor of their own type, and recurses into
 * all other objects. The normalizing step is separate from the hashing step, so callers run it
 * themselves before hashing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gardalor.Config;
using System.Data.HashFunction.MurmurHash;
using System.Data.HashFunction;

namespace Gardalor.Config.ConfigHash
{
    public static class CommonConfigHashingExtension
    {
        /// <summary>
        /// Together with primitives, these types are treated as leaves and are never traversed.
        /// </summary>
        static readonly HashSet<Type> SimpleTypes =
            new HashSet<Type>
            {
                typeof(string),
                typeof(DateTime),
                typeof(decimal),
                typeof(DateTimeOffset),
                typeof(TimeSpan),
                typeof(Guid)
            };

        public static string GetCommonConfigHash(this CommonConfig config)
        {
            // The hash covers the serialized bytes, with the defaults of 128 bits and seed 0,
            // giving 32 hex characters.
            return ComputeHashCode(ConfigSerializer.Serialize(config));
        }

        public static CommonConfig PrepareForHash(this CommonConfig config)
        {
            // This mutates and returns the same instance rather than a copy.
            return PrepareForHash<CommonConfig>(config);
        }

        static T PrepareForHash<T>(T objectToPrepare)
        {
            if (objectToPrepare == null)
            {
                throw new ArgumentNullException($"{nameof(objectToPrepare)} is null");
            }

            PrepareForHashInternal(objectToPrepare);

            return objectToPrepare;
        }

        private static string ComputeHashCode(byte[] bytes, int hashSizeInBits = 128, uint hashSeed = 0)
        {
            var config = new MurmurHash3Config
            {
                HashSizeInBits = hashSizeInBits,
                Seed = hashSeed
            };

            return MurmurHash3Factory.Instance.Create(config).ComputeHash(bytes).AsHexString();
        }

        static void PrepareForHashInternal(object objectToPrepare)
        {
            var type = objectToPrepare.GetType();

            // Inherited public fields are included, but private fields declared in base classes
            // are not returned.
            var fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

            foreach (var fieldInfo in fields)
            {
                if (IsSimpleOrPrimitiveType(fieldInfo.FieldType))
                    continue;

                var valueObject = fieldInfo.GetValue(objectToPrepare);

                if (valueObject == null)
                    continue;

                // Only collections that implement the non-generic ICollection take this path.
                // HashSet<T>, for example, does not, so it is walked like an ordinary object
                // through its fields.
                if (valueObject is ICollection)
                {
                    var valueType = valueObject.GetType();

                    if (valueType.IsArray)
                    {
                        ProcessArrayValue(valueType, valueObject);
                    }
                    else
                    {
                        var newValue = ProcessNonArrayCollectionValue(valueType, valueObject);
                        // The collection type must have a constructor that takes the processed
                        // collection. For a List<string> field, the early return leaves the value
                        // unchanged and this still replaces the field with a new List<string>
                        // copy.
                        var resultObject = Activator.CreateInstance(valueType, newValue);

                        fieldInfo.SetValue(objectToPrepare, resultObject);
                    }
                }
                else
                {
                    // No set of visited objects is kept, so an object reached through several
                    // references is processed once per reference.
                    PrepareForHashInternal(valueObject);
                }
            }
        }

        static void ProcessArrayValue(Type valueType, object value)
        {
            if (IsSimpleOrPrimitiveType(valueType.GetElementType()))
                return;

            ProcessCollection(value);
        }

        private static void ProcessNonDictionaryCollectionValue(Type valueType, object value)
        {
            // For a List<Foo>, the generic argument Foo is not simple, so each non-null element is
            // processed in place. A List<int> returns at once.
            if (valueType.GetGenericArguments().All(IsSimpleOrPrimitiveType))
                return;

            ProcessCollection(value);
        }

        static void ProcessCollection(object value)
        {
            var collection = value as IEnumerable;

            foreach (var item in collection)
            {
                if (item != null)
                {
                    PrepareForHashInternal(item);
                }
            }
        }

        static object ProcessDictionaryValue(Type valueType, object value)
        {
            if (valueType.GetGenericArguments().All(IsSimpleOrPrimitiveType))
                return value;

            var dictValue = value as IDictionary;

            // The copy keeps the original keys and values. Values are then replaced only where
            // processing yields a new object; arrays stay as the same reference after being
            // processed in place.
            var newDict = Activator.CreateInstance(valueType, dictValue) as IDictionary;

            foreach (Object key in dictValue.Keys)
            {
                var itemValue = dictValue[key];
                if (itemValue != null)
                {
                    if (itemValue is ICollection)
                    {
                        var itemType = itemValue.GetType();

                        if (itemType.IsArray)
                        {
                            ProcessArrayValue(itemType, itemValue);
                        }
                        else
                        {
                            var newValue = ProcessNonArrayCollectionValue(itemType, itemValue);
                            newDict[key] = Activator.CreateInstance(itemType, newValue);
                        }
                    }
                    else
                    {
                        newDict[key] = PrepareForHash(itemValue);
                    }
                }
            }

            return newDict;
        }

        private static object ProcessNonArrayCollectionValue(Type valueType, Object value)
        {
            if (value is IDictionary)
                return ProcessDictionaryValue(valueType, value);
            else
            {
                ProcessNonDictionaryCollectionValue(valueType, value);

                return value;
            }
        }

        private static bool IsSimpleOrPrimitiveType(Type type)
        {
            // IsPrimitive covers bool, char and the numeric built-ins, but not enums, Nullable<T>
            // or other structs, so those are traversed further.
            return type.IsPrimitive || SimpleTypes.Contains(type);
        }
    }
}
