// Namespaces the Pinetron plug-in (006 MideDor2017MacroscopSDK.cs) opens; nothing in the build declares a type in them.
namespace Gardalor.IPluginExtensions { }
namespace Gardalor.IpDevices.InputSignal { }
