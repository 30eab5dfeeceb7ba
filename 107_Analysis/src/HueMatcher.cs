/*
 * Decides whether a candidate color matches a reference color stored by SetColor, comparing both
 * in HSL. The two must agree on being achromatic. Achromatic pairs then need lightness within
 * 0.07, and chromatic pairs need hue within 15 degrees and lightness within 0.07.
 */
using System;
using Gardalor.Analysis.ObjectIndexing;
using Gardalor.Analysis.ObjectIndexing.Templating;
using Timelines.Analysis.Сommon.Helpers;
using System.Drawing;
using System.Security;
using Gardalor.Analysis.Bricks;
using Timelines.Analysis.RealTimeFilters.Helpers;
internal class HueMatcher : IColorMatcher
{
  public void SetColor(byte red,byte green,byte blue)
  {
    _isAchromatic = ColorConverter.IsAchromatic(red,green,blue);
    ColorConverter.ToHsl(red,green,blue,out _hue,out _saturation,out _lightness);
  }

  public bool MatchesColor(byte red, byte green, byte blue)
  {
    bool achromatic = ColorConverter.IsAchromatic(red, green, blue);

    if (_isAchromatic != achromatic)
    {
      return false;
    }

    double hue, saturation, lightness;
    ColorConverter.ToHsl(red, green, blue, out hue, out saturation, out lightness);
    // Hue distance wraps at 360: stored 355 and candidate 5 differ by 350, and 360 - 350 = 10 is
    // under 15, so they pass.
    if (_isAchromatic && Math.Abs(_lightness - lightness) < 0.07 || !_isAchromatic && (Math.Abs(_hue - hue) < 15 || 360 - Math.Abs(_hue - hue) < 15))
    {
      if (Math.Abs(_lightness - lightness) < 0.07)
      {
        return true;
      }
    }
    return false;
  }
  public void Reset(byte red, byte green, byte blue)
  {
  }

  private bool _isAchromatic;
  private double _hue;
  private double _saturation;
  private double _lightness;
}
