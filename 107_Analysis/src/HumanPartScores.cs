/*
 * Weights human parts for PartScoreBase: torso 1.2, legs 0.8 and head 0.3 as normal weights. As
 * fallback weights, torso and legs get 1000.0 and head gets 0, and any other part value gets 0 in
 * both.
 */
using Gardalor.Analysis.ObjectIndexing;
using Gardalor.Analysis.ObjectIndexing.Templating;
using Timelines.Analysis.Сommon.Helpers;
using System.Security;
using Gardalor.Analysis.Bricks;
using Timelines.Analysis.RealTimeFilters.Helpers;
public class HumanPartScores : PartScoreBase
{
  public HumanPartScores(int value)
  : base(value)
  {
  }

  protected override double GetWeight(int part)
  {
    switch((Gardalor.Analysis.ObjectIndexing.HumanIndex.HumanParts)(byte)part)
    {
      case Gardalor.Analysis.ObjectIndexing.HumanIndex.HumanParts.Torso: return 1.2;
      case Gardalor.Analysis.ObjectIndexing.HumanIndex.HumanParts.Legs: return 0.8;
      case Gardalor.Analysis.ObjectIndexing.HumanIndex.HumanParts.Head: return .3;
      default: return 0.0;
    }
  }

  protected override double GetFallbackWeight(int part)
  {
    // As in GetWeight, the part is narrowed to a byte before the enum cast, so values outside the
    // byte range land on some part.
    switch((Gardalor.Analysis.ObjectIndexing.HumanIndex.HumanParts)(byte)part)
    {
      case Gardalor.Analysis.ObjectIndexing.HumanIndex.HumanParts.Torso: return 1000.0;
      case Gardalor.Analysis.ObjectIndexing.HumanIndex.HumanParts.Legs: return 1000.0;
      case Gardalor.Analysis.ObjectIndexing.HumanIndex.HumanParts.Head: return 0.0;
      default: return 0.0;
    }
  }
}
