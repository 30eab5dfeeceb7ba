using Gardalor.Analysis;

/// <summary>
/// Turns an index the search found into the description a client shows of the found object.
/// </summary>
public interface IObjectIndexFactory
{
    IndexDescriptor CreateDescriptor(AbstractIndex foundObject, double validity);
}
