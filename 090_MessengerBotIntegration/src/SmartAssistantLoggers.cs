/*
 * Holds two shared loggers for the smart-assistant service and its request processors, each
 * obtained once from LoggerFactory under a fixed name.
 */
using Gardalor;

static class SmartAssistantLoggers
{
    public static readonly IMcLogger ServiceLogger = LoggerFactory.GetLogger("SmartAssistantService");

    public static readonly IMcLogger RequestProcessorLogger = LoggerFactory.GetLogger("SmartAssistantRequestProcessor");
}
