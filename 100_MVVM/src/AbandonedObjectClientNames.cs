// 100's abandoned object client names, joined to the built classes doing the same work.
// The renderer's caption metrics (font size by panel width, a panel wide enough for text) are 082's PanelGeometry.
global using RenderMetrics = PanelGeometry;
