/// <summary>
/// Forwards translations to a manager set through Initialize, which must run before Translate is
/// called.
/// </summary>
public static class LocalizationHelper
{
	private static Localization.ILocalizationManager _localizationManager;

	internal static void Initialize(Localization.ILocalizationManager localizationManager)
	{
		_localizationManager = localizationManager;
	}

	public static string Translate(string text)
	{
		return _localizationManager.Translate(text);
	}
}
