using Gardalor.Analysis;

// ReSharper disable once CheckNamespace
public interface ICropperFactory
{
    /// <summary>
    /// Builds a cropper selected by name, with an integer setting.
    /// </summary>
    ICropper CreateCropper(
        string name,
        int value);
}
