/*
 * Defines a single-method contract that takes a LogMessage and returns a boolean result.
 */
using CalraTec;

interface ILogMessageProcessor
{
    bool Process(LogMessage message);
}
