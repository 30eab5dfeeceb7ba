namespace Gardalor.GUI
{
    /// <summary>
    /// The client's renderer that video viewers draw their pictures through (051's AppConstructor, 033's player and
    /// 101's bridge hand it to VideoViewerInitParamsDependencyInjector); its callers only pass it on.
    /// </summary>
    public interface IGlobalRenderService
    {
    }

    /// <summary>Renderer stand-in (the viewers it would serve, 051's Gui/Viewers, show no picture here).</summary>
    public class GlobalRenderService : IGlobalRenderService
    {
    }
}
