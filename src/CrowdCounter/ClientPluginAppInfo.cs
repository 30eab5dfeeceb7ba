/*
 * Declares drag modes for moving or resizing by each edge, and a static holder for the plugin app
 * info.
 */
using Gardalor;

namespace CrowdCounter
{
	public enum DragMode { None, Move, ResizeTop, ResizeBottom, ResizeLeft, ResizeRight }
}

static public class AppInfoHolder
{
	public static IPluginAppInfo AppInfo;
}
