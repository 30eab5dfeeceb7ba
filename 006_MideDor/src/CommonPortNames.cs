/// <summary>
/// Plugin.3.cs lists the Optimus IP-P0xx.x type's Omny control port with it. The port the camera's Omny service answers
/// on. No file gives its number, so the plainest its use implies: 8000, a TCP service port of its own beside the HTTP 80
/// the same list holds.
/// </summary>
public static class CommonPortNames
{
    public const int OmnyServicePort = 8000;
}
