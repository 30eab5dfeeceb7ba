// The namespaces that the files of 109_GardalorMonitoringServer import ("using") and that no class of the build
// stands in: declared here so that those directives resolve.
namespace Gardalor.Ar { }
namespace Gardalor.NativeDecoding { }
namespace Gardalor.QueuedFileWriting { }
namespace Gardalor.QueueLib { }
namespace Gardalor.SNMP { }
namespace Gardalor.Threading { }
