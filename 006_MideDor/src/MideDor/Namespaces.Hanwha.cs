// The namespaces that HanwhaWiseNetPlugin.cs imports ("using") while no built file declares them:
// declared here so that those directives resolve.
namespace Gardalor.IpDevices.SharedDeviceConnections { }
namespace Gardalor.IpDevices.Util.RtspClient.TimeLimited { }
namespace Gardalor.IpDevices.VideoRecordersAndNVR.NVRs { }
namespace Gardalor.IpDevices.VideoRecordersAndNVR.VideoEncoders { }
// The namespace PlateEventParser.cs imports while no built file declares it.
namespace MideDor.DevCon.Hanwha.Models.WiseNet.Analysts.PlateRecognition { }
