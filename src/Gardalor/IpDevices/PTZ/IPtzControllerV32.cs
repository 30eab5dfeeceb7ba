namespace Gardalor.IpDevices.PTZ
{
    /// <summary>
    /// The PTZ control of version 3.2: positions in degrees and the picture modes, beside the basic control.
    /// </summary>
    public interface IPtzControllerV32 : IPtzController
    {
        void SetRelativeCamerasPosition(int panRelativePositionInDegrees, int tiltRelativePositionInDegrees, double zoomRelativeFactor);

        void SetAbsolutePosition(int panAbsolutePositionInDegrees, int tiltAbsolutePositionInDegrees, int zoomAbsoluteFactor);

        AbsoluteCameraPosition GetAbsolutePosition();

        void TurnOnBlackAndWhiteMode();

        void TurnOffBlackAndWhiteMode();

        void TurnOnBackLightMode();

        void TurnOffBackLightMode();
    }
}
