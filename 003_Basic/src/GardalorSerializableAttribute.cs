using System;

/// <summary>
/// Marks a type that may be serialized and read back (the serialization binder lets only such types through);
/// Version and PropertiesToSerialize describe its serialized form.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface, Inherited = false)]
public sealed class GardalorSerializableAttribute : Attribute
{
    public int Version { get; set; }

    public string[] PropertiesToSerialize { get; set; }
}
