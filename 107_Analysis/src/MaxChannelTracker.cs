/*
 * Matches colors by brightness alone, taken as the largest channel, against a reference stored by
 * SetColor.
 */
using System;
using System.Linq;
using Gardalor.Analysis.ObjectIndexing;
using Gardalor.Analysis.ObjectIndexing.Templating;
using Timelines.Analysis.Сommon.Helpers;
using System.Security;
using Gardalor.Analysis.Bricks;
using Timelines.Analysis.RealTimeFilters.Helpers;
public class MaxChannelTracker : IColorMatcher
{
  public void SetColor(byte red,byte green,byte blue)
  {
    _brightness=Math.Max(red,Math.Max(green,blue));
  }
  public bool MatchesColor(byte red,byte green,byte blue)
  {
    // The difference must be strictly under 10: reference 200 matches a candidate peak of 209 but
    // not 210.
    return Math.Abs(_brightness-Math.Max(red,Math.Max(green,blue)))<_tolerance;
  }

  private byte _brightness;
  private static double _tolerance=10;
}
