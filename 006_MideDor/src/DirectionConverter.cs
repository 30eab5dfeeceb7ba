/// <summary>
/// Maps direction codes 1, 2 and 4 to 7 to direction names; any other code, including 3, becomes
/// "unknown".
/// </summary>
static class DirectionConverter
{
	public static string Translate(int type)
	{
		if (type == 1)
		{
			return "Upward";
		}
		if (type == 2)
		{
			return "Downward";
		}
		if (type == 4)
		{
			return "Westward";
		}
		if (type == 5)
		{
			return "Northward";
		}
		if (type == 6)
		{
			return "Eastward";
		}
		if (type == 7)
		{
			return "Southward";
		}
		return "unknown";
	}
}
