// The Samsung plug-in's (CameraPlugin.cs) import of its WiseNet detection namespace; its detection stream is joined to
// the built Hanwha WiseNet one by a per-file alias, so nothing is declared here.
namespace MideDor.DevCon.Samsung.Cameras.WiseNet.Detection { }
