/*
 * Supplies the RTSP port and media path for a stream by asking the camera through a
 * CameraConfigurator, and pushes resolution and frame rate to the camera before streaming. The
 * configurator is static: the first constructor or SetCameraSettings call creates it from its
 * ConnectionParameters, and every later instance reuses that one.
 */
using Gardalor.RealTimeFrameProviding;

internal class CameraSubStream : BaseAvStreamProvider {
    private static CameraConfigurator configurator;

    public CameraSubStream(
        ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) {
        if (configurator == null)
            configurator = new CameraConfigurator(conParams);
    }

    protected override int GetTcpPort() {
        return configurator.GetRtspPort();
    }

    protected override string GetMediaPath() {
        // Each call sends a new HTTP request; a null result means the camera reported no matching
        // url.
        return configurator.GetMediaPath(SubParams.StreamType);
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) {
        if (configurator == null)
            configurator = new CameraConfigurator(conParams);
        if (!subParams.IsUsingCamResolutionSetting) {
            int width = subParams.VideoResolution.Width;
            string res;
            // Maps the requested width to the camera's resolution name; height is not checked, and
            // any unlisted width, e.g. 1280, falls back to "vga".
            switch (width) {
                case 176:
                    res = "qcif";
                    break;
                case 352:
                    res = "cif";
                    break;
                case 704:
                    res = "4cif";
                    break;
                case 320:
                    res = "qvga";
                    break;
                case 640:
                    res = "vga";
                    break;
                case 720:
                    res = "d1";
                    break;
                default:
                    res = "vga";
                    break;
            }
            configurator.SetResolution(subParams, res);
        }
        // Frame rate is handled separately, so a stream can keep the camera's resolution and still
        // set maxfps from LiveFrameRate.
        if (!subParams.IsUsingCamFrameRateSetting) {
            configurator.SetCamFrameRate(subParams);
        }
    }
}
