using System.Threading;
using System.Windows.Threading;

namespace Gardalor
{
	/// <summary>
	/// The priorities plug-ins give their dispatcher timers and work threads: the dispatcher's and the
	/// thread pool's own defaults, so plug-in work runs beside the program's and not above it.
	/// </summary>
	public static class SDKCommon
	{
		public static readonly DispatcherPriority DefaultPluginDispatcherPriority = DispatcherPriority.Normal;

		public static readonly ThreadPriority DefaultPluginThreadPriority = ThreadPriority.Normal;

		/// <summary>The groups of the viewer's menu (MenuAction's first argument).</summary>
		public static class Menu
		{
			public const int Plugins = 3;
		}
	}
}
