/*
 * Face classification result; Undefined (0) is the default for unset values.
 */
namespace MaskDetection.Common
{
    using System;

    [Serializable]
    [GardalorSerializable]
    public enum DetectionResultType
    {
        Undefined = 0,
        FaceInMask = 1,
        FaceWithoutMask = 2
    }
}
