/// <summary>
/// Contract that turns a packet source into a packet sink.
/// </summary>
internal interface IDataConverter
{
    IPacketSink Convert(IPacketSource source);
}
