namespace FaceRecognition.Common
{
    /// <summary>A face's features as a recognition engine keeps them (each engine its own kind), compared within that engine.</summary>
    public interface IFaceIndex
    {
    }
}
