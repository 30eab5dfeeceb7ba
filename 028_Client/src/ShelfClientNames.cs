// 028's shelf editor names its shelf rows ShelfViewModel: they are ChannelSettingsVM.cs's Shelf (name, threshold,
// interval, the same constructor).
global using ShelfViewModel = Shelf;

// Namespaces ShelfFullnessVisualiser imports ("using") that no class of the build stands in: empty.
namespace Gardalor.GUI.Dialogs.RTVisualization { }
namespace Gardalor.PrimitiveTypes { }
