/*
 * Chooses the operation name for an incoming message. Normally it is the text after the last slash
 * of the Action header. If that header is empty or ends with a slash, the name of the body's first
 * element is used instead, and the Action is rewritten as namespace/name.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

internal class BodyActionOperationSelector : IDispatchOperationSelector
{
  public string SelectOperation(ref Message message)
  {
    if (string.IsNullOrEmpty(message.Headers.Action) || message.Headers.Action.EndsWith("/"))
    {
      // Reading the body consumes it, so the caller gets an unread copy back through the ref
      // parameter.
      using (MessageBuffer messageBuffer = message.CreateBufferedCopy(2147483647))
      {
        System.Xml.XmlDictionaryReader readerAtBodyContents = messageBuffer.CreateMessage().GetReaderAtBodyContents();
        if (string.IsNullOrEmpty(readerAtBodyContents.NamespaceURI) || string.IsNullOrEmpty(readerAtBodyContents.LocalName))
        {
          message = messageBuffer.CreateMessage();
          return string.Empty;
        }
        string action = string.Format("{0}/{1}", readerAtBodyContents.NamespaceURI, readerAtBodyContents.LocalName);
        message = messageBuffer.CreateMessage();
        message.Headers.Action = action;
        return readerAtBodyContents.LocalName;
      }
    }
    int lastSlash = message.Headers.Action.LastIndexOf("/", StringComparison.Ordinal);
    // An Action with no slash yields an empty name.
    if (lastSlash == -1)
    {
      return string.Empty;
    }
    int nameStart = lastSlash + "/".Length;
    return message.Headers.Action.Substring(nameStart);
  }
}
