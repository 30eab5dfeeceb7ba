/*
 * An exception that carries only a message, which is handed to the base Exception.
 */
using System;

namespace ParsecPlugin.Parsec.Exceptions
{
    [Serializable]
    [GardalorSerializable]
    class ParsecException : Exception
    {
        public ParsecException(string message) : base(message)
        {
        }
    }
}
