// ReSharper disable once CheckNamespace
public interface IProcessorProvider
{
    /// <summary>
    /// Supplies the object list and frame processor used together.
    /// </summary>
    IObjectList GetObjectList();
    IFrameProcessor GetProcessor();
}
