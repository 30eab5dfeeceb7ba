/// <summary>
/// Declares resolving a descriptor for a given rule timestamp.
/// </summary>
internal interface IDescriptorResolver
{
	ResolvedDescriptor ResolveDescriptor(RuleTimestamp timestamp);
}
