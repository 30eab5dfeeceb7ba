// The namespaces that the files of 004_PeopleCounting import ("using") and that no class of the build stands in yet:
// declared here so that those directives resolve.
namespace PeopleCounting.Server.Settings { }
namespace Gardalor.DB.DAL { }
namespace Gardalor.DB.Interface { }
namespace Gardalor.GUI.Channels.Selector { }
namespace Gardalor.Video.Common { }
namespace PeopleCounting.Server.GUI.Report { }
namespace Gardalor.Analysis.TrackerNS.Services { }
namespace Gardalor.Server.Tracker { }
