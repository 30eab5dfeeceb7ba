// The namespaces that the files of 038_FaceVACSPlugin import ("using") and that no class of the build stands in yet.
namespace FaceVACSPlugin.GUI.SelectPhoto { }
namespace FaceVACSPlugin.PT90BShell { }
