// PanoramicModeFactory, as 006's PanoramicModeResolver names it (`PanoramicModeFactory.GetName(panoramicMode)`, the mode's
// name without its id), is 003's PanoramicModeExtensions: the same static GetName of a PanoramicMode.
global using PanoramicModeFactory = PanoramicModeExtensions;
