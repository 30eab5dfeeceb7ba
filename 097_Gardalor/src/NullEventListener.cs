/// <summary>
/// Event listener whose event begin and end handlers both do nothing.
/// </summary>
internal class NullEventListener : EventListenerBase
{
    public override void OnEventBegin(ChannelEvent channelEvent, ContextArgs args)
    {
    }

    public override void OnEventEnd(FrameEvent frameEvent, ContextArgs args)
    {
    }
}
