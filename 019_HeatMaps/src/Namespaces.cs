// The namespace that the files of 019_HeatMaps import ("using") and that no class of the build stands in yet.
namespace Gardalor.Utilities { }
namespace Gardalor.ImagesStreaming { }
namespace MacroscopSDK.PluginHost { }
