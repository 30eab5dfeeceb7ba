/*
 * Event data that carries one SipMessage, readable and replaceable through Message.
 */
using System;

class MessageEventArgs : EventArgs
{
    private SipMessage m_Message;
    public SipMessage Message
    {
        get { return m_Message; }
        set { m_Message = value; }
    }
    
    public MessageEventArgs(SipMessage message)
    {
        Message = message;
    }
}
