// The namespace that the iCAM plug-in (006 IcamDevicePlugin.cs) imports ("using") while no
// built file declares it: declared here so that the directive resolves.
namespace MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.PanoramicCamera.Registration { }
// Its own namespace (its MJPEG stream is the built MjpegHttpSubStream), imported the same way.
namespace MideDor.DevCon.iCAM { }
