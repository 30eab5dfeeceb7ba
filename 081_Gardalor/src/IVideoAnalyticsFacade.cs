/*
 * Declares creation of a camera analyser for a given security channel.
 */
using Gardalor;
using Gardalor.Config;

public interface IVideoAnalyticsFacade : IService
{
    ICameraAnalyser CreateCameraAnalyser(SecChannel secChannel);
}
