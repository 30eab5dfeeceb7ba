namespace System
{
    /// <summary>Marks a type as serialized by the product's own serializer, beside (or instead of) [Serializable].</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface, Inherited = false)]
    public sealed class AlarusSerializableAttribute : Attribute
    {
    }
}
