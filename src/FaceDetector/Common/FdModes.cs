/*
 * The values are explicit because FaceDetectorSettings casts stored legacy mode numbers to them.
 */
namespace FaceDetector.Common
{
    public enum FdModes
    {
        Basic = 0,
        OptimizedQuality = 1,
        OptimizedSuperQuality = 2
    }
}
