// The heat map report's names for built classes doing that work: HeatMapImageGenerator = 019's HeatMapBitmapFactory
// (same constructor: legend colours, logarithmic scale, activity threshold; ImageRenderParameters.Legend holds it),
// ComboWithCheckBoxesItem (GUISDK's name for it) = 038's FaceVACSPlugin.GUI.ComboWithCheckBoxesItem.
global using HeatMapImageGenerator = HeatMapBitmapFactory;
global using ComboWithCheckBoxesItem = FaceVACSPlugin.GUI.ComboWithCheckBoxesItem;
