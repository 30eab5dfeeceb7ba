/*
 * Wraps another SerializationBinder and vets each type a formatter asks to bind, throwing
 * InsecureTypeDetectedException for a type that fails the checks instead of letting it load. The
 * type is first resolved by name or through the inner binder, then checked recursively against the
 * lists in AllowedTypes, and the final binding is left to the inner binder.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using CommonTools;

internal class SafeSerializationBinder : SerializationBinder
{
    private readonly SerializationBinder _innerBinder;

    public SafeSerializationBinder(SerializationBinder innerBinder)
    {
      _innerBinder = innerBinder;
    }

    /// <summary>
    /// A name that cannot be resolved returns null without checks; a resolved safe type is answered
    /// with the inner binder's result, which is null when no inner binder was given.
    /// </summary>
    public override Type BindToType(string assemblyName, string typeName)
    {
      string qualifiedName = $"{typeName}, {assemblyName}";
      Type type = Type.GetType(qualifiedName);
      if (type == null)
      {
        type = _innerBinder?.BindToType(assemblyName, typeName);
      }
      if (type == null)
      {
        return null;
      }
      if (!IsSafeType(type))
      {
        throw new InsecureTypeDetectedException($"Найден небезопасный тип: {qualifiedName}");
      }
      return _innerBinder?.BindToType(assemblyName, typeName);
    }

    /// <summary>
    /// Checks run in a fixed order, and an earlier pass skips the later ones, so a generic type
    /// from a trusted assembly is accepted without checking its arguments. Arrays recurse on the
    /// element type, so int[][] is judged as System.Int32.
    /// </summary>
    private bool IsSafeType(Type type)
    {
      if (type.IsEnum)
      {
        return true;
      }
      if (type.IsInterface)
      {
        return true;
      }
      // The product's serializable mark stands under two names (the motion blur, face detector and data sync settings
      // carry AlarusSerializable).
      if (type.GetCustomAttribute<GardalorSerializableAttribute>() != null || type.GetCustomAttribute<AlarusSerializableAttribute>() != null)
      {
        return true;
      }
      if (IsTrustedAssembly(type.Assembly))
      {
        return true;
      }
      if (type.IsGenericType)
      {
        return IsSafeGenericType(type);
      }
      if (type.IsArray)
      {
        Type elementType = type.GetElementType();
        return IsSafeType(elementType);
      }
      string typeName = GetTypeName(type);
      return AllowedTypes.AllowedTypeNames.Contains(typeName);
    }

    /// <summary>
    /// Matches Namespace.Name, such as System.Collections.Generic.Dictionary`2, against the
    /// prefixes, then requires every type argument to pass IsSafeType.
    /// </summary>
    private bool IsSafeGenericType(Type type)
    {
      SafeSerializationBinder.GenericPrefixFilter filter = new SafeSerializationBinder.GenericPrefixFilter();
      filter.fullName = $"{type.Namespace}.{type.Name}";
      if (!AllowedTypes.AllowedGenericPrefixes.Any(filter.StartsWithPrefix))
      {
        return false;
      }
      foreach (Type argument in type.GenericTypeArguments)
      {
        if (!IsSafeType(argument))
        {
          return false;
        }
      }
      return true;
    }

    private bool IsTrustedAssembly(Assembly assembly)
    {
      string text = assembly.ManifestModule.Name;
      return AllowedTypes.TrustedAssemblyNames.Contains(text);
    }

    /// <summary>
    /// FullName can be null, for example for generic type parameters, so the namespace and short
    /// name are joined instead.
    /// </summary>
    private string GetTypeName(Type type)
    {
      if (type.FullName != null)
      {
          return type.FullName;
      }
      return $"{type.Namespace}.{type.Name}";
    }

  /// <summary>
  /// Holds the name being tested so that StartsWithPrefix can serve as the predicate passed to Any.
  /// </summary>
  private sealed class GenericPrefixFilter
  {
    public string fullName;

    public GenericPrefixFilter()
    {
    }

    internal bool StartsWithPrefix(string prefix)
    {
      return fullName.StartsWith(prefix);
    }
  }
}
