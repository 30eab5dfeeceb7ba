/*
 * Exception that carries only a message, raised when binding meets a type that fails the checks.
 */
using System;
using Gardalor;

namespace CommonTools
{
  [GardalorSerializable]
  [Serializable]
  public class InsecureTypeDetectedException : ApplicationException
  {
    public InsecureTypeDetectedException(string message) : base(message)
    {
    }
  }
}
