namespace Gardalor.Videowall.Videowall
{
	/// <summary>
	/// The video wall's debug log.
	/// </summary>
	internal static class Diagnostics2
	{
		public static IMcLogger Logger
		{
			get { return ErrorReporter.GetLogger("Videowall"); }
		}
	}
}
