// The namespaces that the OMNY plug-in (MacroscopPlugin22.cs) imports ("using") while no file declares them and nothing
// from them is used: declared here so that those directives resolve (as FalconEyeNamespaces.cs does).
namespace Gardalor.DevTypeProcessing { }
namespace Gardalor.Diagnostics.LogAndDiagEnums { }
namespace Gardalor.IpDevices.AudioInput { }
namespace Gardalor.IpDevices.InputSoundCodecs { }
