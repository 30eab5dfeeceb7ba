/*
 * Exception raised when a request parameter is missing or cannot be parsed. It offers the standard
 * constructors for a message, an inner exception and serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Gardalor.ClientServer.RawProcessors
{
#pragma warning disable 1591
  [Serializable]
  [GardalorSerializable]
  public class ParameterParseException : Exception
  {
    public ParameterParseException()
    {
    }

    public ParameterParseException(string message)
      : base(message)
    {
    }

    public ParameterParseException(string message, Exception inner)
      : base(message, inner)
    {
    }

    /// <summary>
    /// Used by runtime serialization to rebuild the exception from its stored data.
    /// </summary>
    protected ParameterParseException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    {
    }
  }
#pragma warning restore 1591
}
