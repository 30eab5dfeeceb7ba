using System.Threading.Tasks;
using Gardalor.Analysis;

/// <summary>
/// One camera's analysis on a video-analytics server (AbstractCommandPipe): started and stopped, and a plug-in's
/// command carried to the server's analyst.
/// </summary>
public interface ICameraAnalyser
{
    Task StartAsync();

    Task StopAsync();

    Task<object> ProcessAnalystCommandAsync(PluginCommand pluginCommand);
}
