/*
 * Two index format versions; a default-initialized value is Before33.
 */
namespace FaceRecognition.Common
{
    public enum IndexVersion
    {
        Before33,
        Since34
    }
}
