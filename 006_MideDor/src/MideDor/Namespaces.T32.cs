// Namespace a first-commit file imports and no file declares (part t32): VideoStreamProviderBase.cs.
namespace Gardalor.RealTimeFrameProviding.Sessions { }
