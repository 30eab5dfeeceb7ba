/// <summary>
/// Abstract base whose subclasses each report an integer rank through GetRank.
/// </summary>
public abstract class RankedItem
{
	public abstract int GetRank();
}
