/*
 * Exception that carries only a caller-supplied message and adds no state of its own.
 */
using System;
class ValueOutOfRangeException : Exception
{
    public ValueOutOfRangeException(string message):base(message)
    {
     
    }
}
