namespace Gardalor.IpDevices.PTZ
{
    /// <summary>
    /// Where the camera points: pan and tilt in degrees and the zoom factor.
    /// </summary>
    [System.Serializable]
    [GardalorSerializable]
    public class AbsoluteCameraPosition
    {
        public AbsoluteCameraPosition(int panAbsolutePositionInDegrees, int tiltAbsolutePositionInDegrees, int zoomAbsoluteFactor)
        {
            PanAbsolutePositionInDegrees = panAbsolutePositionInDegrees;
            TiltAbsolutePositionInDegrees = tiltAbsolutePositionInDegrees;
            ZoomAbsoluteFactor = zoomAbsoluteFactor;
        }

        public int PanAbsolutePositionInDegrees { get; private set; }

        public int TiltAbsolutePositionInDegrees { get; private set; }

        public int ZoomAbsoluteFactor { get; private set; }
    }
}
