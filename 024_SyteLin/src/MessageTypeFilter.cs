/*
 * A message passes when all events are allowed, when its type is in the allowed type list, or when
 * its subtype is in the allowed subtype list. Both are compared as int values.
 */
using MiteNo;
using SyteLin.RusGuard.DAL.Entities.Entity.Log;

internal class MessageTypeFilter : IMessageFilter
{
    private readonly MsgTypeFilterSettings _settings;

    public MessageTypeFilter(MsgTypeFilterSettings settings)
    {
        _settings = settings;
    }

    public bool VerifyMessage(LogMessage message)
    {
        if (_settings.AllowAllEvents)
            return true;
        
        if(_settings.AllowedLogMsgTypes.Contains((int)message.LogMessageType))
            return true;

        if (_settings.AllowedMsgSubTypes.Contains((int)message.LogMessageSubType))
            return true;

        return false;
    }
}
