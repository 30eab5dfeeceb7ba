/// <summary>
/// Holds four boolean flags, and Reset sets all four back to false.
/// </summary>
public struct FlagSet
{
	public bool Flag1;

	public bool Flag2;

	public bool Flag3;

	public bool Flag4;

	public void Reset()
	{
		this.Flag1 = false;
		this.Flag2 = false;
		this.Flag4 = false;
		this.Flag3 = false;
	}
}
