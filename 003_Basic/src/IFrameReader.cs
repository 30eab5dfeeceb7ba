/*
 * Reads frames one at a time until EndOfFile, with a settable timeout, and must be disposed.
 */
using System;

using Basic.Parsing.ContentLevel;


public interface IFrameReader : System.IDisposable
{
  Basic.Parsing.ContentLevel.ReadFrameStatus ReadNextFrame(out VideoFrame frame);
  void SetTimeout(System.TimeSpan timeout);
}
