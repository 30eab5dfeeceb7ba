using System.IO;

/// <summary>
/// The classifier's own settings: the id of the indexator plug-in, which names its folder of parameters, and the
/// folder under the program's folder that holds its data (the classifiers under "cc").
/// </summary>
public static class ClassifierParameters
{
	public const string GUID = "AAEFB04F-D85A-4A5F-9F28-78CE494BEDCF";

	public static readonly string DataFolder = Path.Combine("Plugins", GUID);

	/// <summary>The parameters are fixed: nothing more to set up before the classifiers run.</summary>
	public static void Init()
	{
	}
}
