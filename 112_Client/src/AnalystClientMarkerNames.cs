// The crowd counter client's mark of its analyst client (AssemblyMarker) is the built mark of an analyst's client side,
// 017's Gardalor.Analysis.AnalystClientAttribute.
global using AssemblyMarkerAttribute = Gardalor.Analysis.AnalystClientAttribute;
