/*
 * Keeps one static logger for the whole assembly; it reads null until assigned.
 */
using Gardalor;

internal static class LoggerHolder
{
    public static IMcLogger Logger;
}
