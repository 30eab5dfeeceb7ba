// The namespaces that the bridge program's files import ("using") and that hold nothing the bridge calls:
// declared here so that those directives resolve.
namespace Gardalor.ArchiveFramesProviding { }
namespace Gardalor.Antlr.Runtime { }
namespace Gardalor.SDK.Statistics.Contract { }
namespace Gardalor.MacroscopSDK.Plugins { }
namespace MacroscopSDK.GUISDKCommon.Utility { }
namespace Gardalor.MacroscopOrionBridge.Properties { }
