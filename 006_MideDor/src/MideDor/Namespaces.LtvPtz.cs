// The namespaces that the LTV Pro series' PTZ driver (006 PtzController8.cs) imports ("using")
// while no built file declares them: declared here so that those directives resolve.
namespace Basic.Misc.Helpers { }
namespace Basic.Device.Ptz.Models { }
