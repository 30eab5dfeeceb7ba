// The namespace that CalneTia's event imports ("using") and that no class of the build stands in: declared here so
// that the directive resolves.
namespace Alarus.Serialization { }
