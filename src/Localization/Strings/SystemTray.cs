/*
 * Provides the tray tooltip text, looked up by key on every read.
 */
namespace Localization.Strings
{
	/// <summary>
	/// @SystemTray
	/// </summary>
	public static class SystemTray
	{
		/// <summary>
		/// @SystemTray.ToolTipHint
		/// </summary>
		public static string ToolTipHint
		{
			get
			{
				return global::Localization.LocalizationManager.Instance.Translate(@"SystemTray.ToolTipHint");
			}
		}
	}
}
