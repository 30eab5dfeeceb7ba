using System;
using System.Linq;
using Newtonsoft.Json.Serialization;

/// <summary>
/// Names a serialized type by its full name only, without its assembly (ResponseConstructor's raw events, the
/// analytics pipe and RawFrameSerializer read them back so); a name without an assembly is looked for in the
/// assemblies loaded.
/// </summary>
internal class TypeNameAssemblyExcludingSerializationBinder : DefaultSerializationBinder
{
    public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
    {
        assemblyName = null;
        typeName = serializedType.FullName;
    }

    public override Type BindToType(string assemblyName, string typeName)
    {
        if (assemblyName != null)
            return base.BindToType(assemblyName, typeName);
        return AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(typeName)).FirstOrDefault(type => type != null);
    }
}
