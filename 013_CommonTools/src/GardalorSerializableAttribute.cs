using System;

/// <summary>
/// Marks a type as allowed through binary deserialization: SafeSerializationBinder lets any type
/// carrying this attribute pass.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
public sealed class GardalorSerializableAttribute : Attribute
{
}
