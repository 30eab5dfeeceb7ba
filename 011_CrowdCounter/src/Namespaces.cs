// The namespace that the crowd counter's plug-in imports ("using") and that no class of the build stands in yet.
namespace Gardalor.Analysis.Visual { }
