/*
 * Widens an action filter so that messages with a null or empty Action header also match; Match2
 * applies the same test to a message built from a buffer.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

internal class ActionOrEmptyMessageFilter : ActionMessageFilter
{
  public override bool Match(Message m)
  {
    if (base.Match(m))
    {
      return true;
    }
    if (string.IsNullOrEmpty(m.Headers.Action))
    {
      return true;
    }
    return false;
  }

  public bool Match2(MessageBuffer m)
  {
    // Each call creates a new message from the buffer.
    Message message = m.CreateMessage();
    return this.Match(message);
  }

  public ActionOrEmptyMessageFilter(string[] actions) : base(actions)
  {
  }
}
