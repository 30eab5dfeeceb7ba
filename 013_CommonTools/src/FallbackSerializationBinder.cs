/*
 * Resolves serialized type names first through an optional wrapped binder, then through the
 * MacroscopSDK assembly loaded in the current AppDomain. The fallback looks for a marker from the
 * list in the assembly or type name. A match on the platform name yields null. A marker in the
 * assembly name loads the type name unchanged from the SDK assembly. Otherwise the marker in the
 * type name is replaced by the platform name before lookup in the SDK assembly and then through
 * Type.GetType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;


/// <summary>
/// Пытается найти тип сначала через базовый binder, потом в сборке MacroscopSDK
/// </summary>
public class FallbackSerializationBinder : SerializationBinder
{
    /// <summary>
    /// PublicationOnly lets racing first reads each run the search while only one result is kept; a
    /// null result is cached too, so an SDK assembly loaded later is not picked up.
    /// </summary>
    private static readonly Lazy<Assembly> _lazyMacroscopCommonAssembly = new Lazy<Assembly>(GetMacroscopSdkAssembly, LazyThreadSafetyMode.PublicationOnly);

    /// <summary>
    /// List order decides the marker: the platform name comes first, so any name containing it wins
    /// over the others.
    /// </summary>
    private static readonly List<string> _gardalorAssembliesList = new List<string>()
        {PlatformNames.PlatformName, "Eocortex", "Megafon"};

    private readonly SerializationBinder _base;

    /// <inheritdoc />
    public FallbackSerializationBinder(SerializationBinder? baseBinder = null)
    {
        _base = baseBinder;
    }

    /// <inheritdoc />
    public override Type BindToType(string assemblyName, string typeName)
    {
        if (_base != null)
        {
            var type = _base.BindToType(assemblyName, typeName);
            if (type != null) return type;
        }

        var newType = BindWithoutBase(assemblyName, typeName);

        return newType;
    }

    private Type? BindWithoutBase(string assemblyName, string typeName)
    {
        if (_lazyMacroscopCommonAssembly.Value == null)
            return null;
        if (!AssemblySignatureExists(assemblyName, typeName, out var markLine))
            return null;
        
        if (markLine.Equals(PlatformNames.PlatformName, StringComparison.InvariantCultureIgnoreCase))
            return null;
        
        // For example, assembly "Eocortex.Client" with type "Eocortex.Item" loads "Eocortex.Item"
        // from the SDK assembly.
        if (assemblyName.Contains(markLine))
            return _lazyMacroscopCommonAssembly.Value.GetType(typeName);

        // For example, assembly "Other" with type "Megafon.Item" becomes "Macroscop.Item".
        var renamedTypeName = typeName.Replace(markLine, PlatformNames.PlatformName);
        return _lazyMacroscopCommonAssembly.Value.GetType(renamedTypeName) ?? Type.GetType(renamedTypeName);
    }

    private bool AssemblySignatureExists(string assemblyName, string className, out string assemblySignature)
    {
        assemblySignature = null!;
        foreach (var name in _gardalorAssembliesList)
        {
            var containsAssemblyName = assemblyName.Contains(name);
            var containsClassName = className.Contains(name);

            if (containsClassName || containsAssemblyName)
            {
                assemblySignature = name;
                return true;
            }
        }

        return false;
    }

    private static Assembly? GetMacroscopSdkAssembly()
    {
        var sdkAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a =>
            a.GetName().Name.Equals("MacroscopSDK", StringComparison.InvariantCultureIgnoreCase));
        if (sdkAssembly != null)
            return sdkAssembly;
        return null;
    }
}
