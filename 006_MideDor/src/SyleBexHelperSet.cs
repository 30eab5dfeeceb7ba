/*
 * A video frame source that holds the detection and I/O helper instances the caller gives it.
 * Those helpers are not created here, and the caller frees them.
 */
using Gardalor;
using MideDor.DevCon.SyleBex.Models.Sylebex_CoPro.Detection;
using MideDor.DevCon.SyleBex.Models.Sylebex_CoPro.IO;

internal class SyleBexHelperSet : VideoFrameSource
{
    private readonly SyleBex_DetectionHelper motionDetector;

    private readonly SyleBex_IOHelper ioHelper;

    public SyleBexHelperSet(IBytesMemoryManager memoryManager, SyleBex_DetectionHelper detectionHelper, SyleBex_IOHelper ioHelperValue) : base(memoryManager)
    {
        motionDetector = detectionHelper;
        ioHelper = ioHelperValue;
    }
}
