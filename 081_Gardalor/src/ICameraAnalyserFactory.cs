/*
 * Service that builds a camera analyser for a given configured channel.
 */
using Gardalor;
using Gardalor.Config;

public interface ICameraAnalyserFactory : IService
{
  ICameraAnalyser CreateCameraAnalyser(SecChannel secChannel);
}
