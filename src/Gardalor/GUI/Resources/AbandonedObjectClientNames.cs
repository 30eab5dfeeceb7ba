// 100's abandoned object client names, joined to the built classes doing the same work.
// The renderer's caption metrics (font size by panel width, a panel wide enough for text) are 082's PanelGeometry.
global using RenderMetrics = PanelGeometry;
// The second client's tracked object is 084's AbandonedObjectRecord (rect, time, alert id, state); its label sizes are
// PanelGeometry's as well.
global using TrackedObject = AbandonedObjectRecord;
global using TextLayoutHelper = PanelGeometry;

// The second visualiser names the GUI resources' namespace; its StyleDictionary is GUISDK.Themes'.
namespace Gardalor.GUI.Resources
{
}
