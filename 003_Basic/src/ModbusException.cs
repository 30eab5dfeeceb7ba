/*
 * Exception for Modbus failures, carrying a message and optionally the exception that caused it.
 */
using System;

public class ModbusException : Exception
{
    public ModbusException(string message)
        : base(message)
    { }

    public ModbusException(string message, Exception innerException)
        : base(message, innerException)
    { }
}
