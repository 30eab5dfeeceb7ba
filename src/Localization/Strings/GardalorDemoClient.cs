// ReSharper disable ConvertPropertyToExpressionBody
// ReSharper disable RedundantNameQualifier
namespace Localization.Strings
{
	/// <summary>
	/// @GardalorDemoClient
	/// </summary>
	public static class GardalorDemoClient
	{
		/// <summary>
		/// Nested class so the key path reads GardalorDemoClient.App.ProgramName, matching the
		/// translation key.
		/// </summary>
		public static class App
		{
			/// <summary>
			/// @GardalorDemoClient.App.ProgramName
			/// </summary>
			public static string ProgramName
			{
				// Translated on every read, so callers see the text of the language current at
				// that moment.
				get
				{
					// The global:: prefix keeps the lookup bound to the Localization namespace
					// even if a nested name shadows it.
					return global::Localization.LocalizationManager.Instance.Translate(@"GardalorDemoClient.App.ProgramName");
				}
			}
		}
	}
}
// ReSharper restore RedundantNameQualifier
// ReSharper restore ConvertPropertyToExpressionBody
