using System.Collections.Generic;

namespace ParsecPlugin
{
    internal delegate void ReceiversContextDisposedHandler(ParsecEventMessagesReceiversContext sender,
        IList<ParsecEventMessagesReceiver> receivers);
}
