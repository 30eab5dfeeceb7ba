/*
 * Scores car parts for PartScoreBase, giving only the body nonzero weights: 1.0 as the normal
 * weight and 1000.0 as the fallback weight.
 */
using Gardalor.Analysis.ObjectIndexing;
using Gardalor.Analysis.ObjectIndexing.Templating;
using Timelines.Analysis.Сommon.Helpers;
using System.Security;
using Gardalor.Analysis.Bricks;
using Timelines.Analysis.RealTimeFilters.Helpers;
public class CarPartScores : PartScoreBase
{
  public CarPartScores(int value)
  : base(value)
  {
  }

  protected override double GetWeight(int part)
  {
    // The int is narrowed to a byte before the enum cast, so only its low eight bits select the
    // part.
    Gardalor.Analysis.ObjectIndexing.CarIndex.CarParts carPart = (Gardalor.Analysis.ObjectIndexing.CarIndex.CarParts)(byte)part;
    if(carPart==Gardalor.Analysis.ObjectIndexing.CarIndex.CarParts.Body)
    {
      return 1.0;
    }
    return 0.0;
  }

  protected override double GetFallbackWeight(int part)
  {
    Gardalor.Analysis.ObjectIndexing.CarIndex.CarParts carPart = (Gardalor.Analysis.ObjectIndexing.CarIndex.CarParts)(byte)part;
    if(carPart==Gardalor.Analysis.ObjectIndexing.CarIndex.CarParts.Body)
    {
      return 1000.0;
    }
    return 0.0;
  }
}
