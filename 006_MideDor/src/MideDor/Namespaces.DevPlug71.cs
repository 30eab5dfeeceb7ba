// The namespace that the iCAM plug-in brought in by part devPlug71 (006 IcamDevicePlugin.cs) imports ("using") while no
// built file declares it: declared here so that the directive resolves.
namespace MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.PanoramicCamera.Registration { }
