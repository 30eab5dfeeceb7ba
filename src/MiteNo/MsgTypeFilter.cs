/*
 * Passes a log message when all events are allowed, or when either its message type or its
 * subtype, compared as int codes, is in the matching allowed list; one match is enough.
 */
using CalraTec;

namespace MiteNo
{
    class MsgTypeFilter : IMessageFilter
    {
        private readonly MsgTypeFilterSettings _settings;

        public MsgTypeFilter( MsgTypeFilterSettings settings)
        {
            _settings = settings;
        }

        #region Implementation of IMessageFilter

        public bool VerifyMessage(LogMessage message)
        {
            if (_settings.AllowAllEvents)
            {
                return true;
            }

            if (_settings.AllowedLogMsgTypes.Contains((int)message.LogMessageType))
            {
                return true;
            }

            if (_settings.AllowedMsgSubTypes.Contains((int)message.LogMessageSubType))
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
