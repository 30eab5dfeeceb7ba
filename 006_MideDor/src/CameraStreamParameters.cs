/// <summary>
/// Detection area that passes its arguments to the base together with the fixed values 50 and
/// false.
/// </summary>
public class CameraStreamParameters : DetectionArea3
{
    public CameraStreamParameters(int index, double left, double top, double width, double height, int sensitivity, int objectSize)
        : base(index, left, top, width, height, sensitivity, objectSize, 50, false)
    {
    }

    public CameraStreamParameters()
    {
    }
}
