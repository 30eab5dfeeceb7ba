/// <summary>
/// Wraps one GroupHierarchy value as its only property.
/// </summary>
internal class TokenHolder
{
	public GroupHierarchy Hierarchy { get; set; }
}
