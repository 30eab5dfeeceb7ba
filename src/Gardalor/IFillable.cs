namespace Gardalor
{
    /// <summary>
    /// An object that takes its state from an info value the XML readers (BaseXmlParser) collect.
    /// </summary>
    public interface IFillable<in TInfo>
    {
        void Fill(TInfo info);
    }
}
