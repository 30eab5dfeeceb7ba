/*
 * Contract for objects that expose a logger and format their log text.
 */
namespace IxviRo.Common
{
    public interface ILoggable
    {
        IMcLogger LoggerInstance { get; }
        string GetFormattedLogStr(string info);
    }
}
