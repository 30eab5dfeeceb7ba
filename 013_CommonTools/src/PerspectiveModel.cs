/*
 * Models how an object's expected size changes with its vertical position in the image, fitted
 * from two reference points (Y1, H1) and (Y2, H2). The constructor picks a converging or
 * non-converging form and precomputes its constants. The two Compute methods then evaluate a
 * linear size, or a squared value scaled by imageSize squared, at a position given in pixels.
 */
using System;
using Gardalor.Analysis;

public class PerspectiveModel
{
    private const double OneSixth = 0.16666666666666666;
    private readonly bool _isConverging;
    private readonly double _scale;
    private readonly double _quadraticCoefficient;
    private readonly double _limit;
    private readonly double _slope;

    public PerspectiveModel(PerspectiveSettings settings) : this(settings.H1, settings.H2, settings.Y1, settings.Y2) 
    {
    }

    [Obsolete("Используй другой конструктор!")]
    public PerspectiveModel(BasePerspectiveInitialiseSettings settings) : this(settings.H1, settings.H2, settings.Y1, settings.Y2)
    {
    }

    /// <summary>
    /// Equal heights or equal positions give a constant size, and a _slope of 1e6 makes the
    /// position term negligible; otherwise the sign of the position-over-height slope picks the
    /// form. For example h1=0.2, y1=0.2, h2=0.3, y2=0.6 give slope 4 and _scale 0.2-0.2/4=0.15.
    /// </summary>
    private PerspectiveModel(double h1, double h2, double y1, double y2)
    {
      double oneSixth = OneSixth;
      if (h1 == h2)
      {
          _isConverging = false;
          _limit = 0.0;
          _scale = h1;
          _slope = 1000000.0;
          return;
      }
      if (y1 == y2)
      {
          _isConverging = false;
          _scale = (h1 + h2) / 2.0;
          _limit = 0.0;
          _slope = 1000000.0;
          return;
      }
      double heightDelta = h1 - h2;
      double slope = (y1 - y2) / heightDelta;
      if (slope > 0.0)
      {
          _isConverging = false;
          _slope = slope;
          if (y2 > y1)
          {
              _scale = h1 - y1 / _slope;
          }
          else
          {
              _scale = h2 - y2 / _slope;
          }
      }
      else
      {
          // With a negative slope the linear response reaches zero once the relative position
          // equals _limit, and positions at or beyond it return zero.
          _isConverging = true;
          _scale = 0.0;
          if (y2 > y1)
          {
              _scale = h1 - y1 / slope;
              _limit = y2 - h2 * slope;
          }
          else
          {
              _scale = h2 - y2 / slope;
              _limit = y1 - h1 * slope;
          }
      }
      if (_isConverging)
      {
          double scaledSixth = _scale * oneSixth;
          _quadraticCoefficient = _scale * scaledSixth;
      }
      else
      {
          _quadraticCoefficient = _scale * _scale / 2.0;
      }
    }

    /// <summary>
    /// relative is 1 - position/imageSize, so position imageSize gives 0, and length counts as at
    /// least one pixel. With the example above, imageSize 100 and position 50 give relative 0.5 and
    /// 0.15+0.5/4=0.275, returned as 27.5.
    /// </summary>
    public double ComputeLinearResponse(double imageSize, double position, double length = 0.0)
    {
        length = Math.Max(length, 1.0);
        length /= imageSize;
        double relative = 1.0 - position / imageSize;
        double response;
        if (_isConverging)
        {
            // An object whose far end, relative plus its normalized length, reaches the limit gets
            // zero.
            if (relative + length >= _limit)
            {
                return 0.0;
            }
            response = _scale * (1.0 - relative / _limit);
        }
        else
        {
            response = _scale * (1.0 + relative / (_slope * _scale));
        }
        return response * imageSize;
    }

    /// <summary>
    /// Handles position the same way as ComputeLinearResponse, but squares the size factor and
    /// scales by imageSize squared.
    /// </summary>
    public double ComputeQuadraticResponse(double imageSize, double position, double length = 0.0)
    {
        length = Math.Max(length, 1.0);
        length /= imageSize;
        double relative = 1.0 - position / imageSize;
        double response;
        if (_isConverging)
        {
            if (relative + length >= _limit)
            {
                return 0.0;
            }
            double factor = 1.0 - relative / _limit;
            response = _quadraticCoefficient * factor * factor;
        }
        else
        {
            double factor = 1.0 + relative / (_slope * _scale);
            response = _quadraticCoefficient * factor * factor;
        }
        return response * imageSize * imageSize;
    }
}
