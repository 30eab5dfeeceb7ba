/*
 * Exception that carries only a caller-supplied message and adds no state of its own.
 */
using System;
class ParserException : Exception
{
    public ParserException(string message):base(message)
    {
     
    }
}
