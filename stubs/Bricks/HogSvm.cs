// Stands in for the analysis bricks' HOG + SVM person classifier (043's CVHogSvmHumanClassifier over the product's
// native library) in the form 107's HogHumanDetector calls it. A plain engine stand-in: it takes its settings and the
// picture's regions and finds no person in them (no responses), so the indexator's frame detection runs.
using System;

namespace Analysis.Bricks
{
    /// <summary>A point as shares of the picture's width (first) and height (second).</summary>
    public struct NormalizedPoint
    {
        public float _rBUYJuzexCSDTzGfbnhK2HDhG2k;
        public float _QyLXSa9FNbHaLaraDJgLiBHvKIk;
    }

    /// <summary>A size as shares of the picture's width (first) and height (second).</summary>
    public struct NormalizedSize
    {
        public float _W3Rhviat9IQBsb3N0GGelPeNf1cA;
        public float _c7BWEi8cVBIxKV0I5y8vevyJYzG;
    }

    public struct NormalizedRegion
    {
        public NormalizedPoint _Rr7XihABixZKs4RUv03oCjHylZO;
        public NormalizedSize _W5X6MVXcP24Z6nRboHxparU7CFm;
    }

    /// <summary>The scan's step.</summary>
    public struct SearchOptions
    {
        public float _y1jVaNjmr1ewcYcRxUeYCDpgczl;
    }

    /// <summary>The largest and smallest person (shares of the height), the score threshold and the scan.</summary>
    public struct HogParameters
    {
        public double _CzaLBGnkvM3cEtF8LqXsX7bFp9MA;
        public double _OpnYleF1WFm2nL3q5u12cPc3X6h;
        public double _ZJ7aYkauK5lzfqqCOyegSeZ0V2x;
        public SearchOptions _r4PcxUsPC5MBKwlJriT9KDWH9hf;
    }

    public struct ClassificationInput
    {
        public Image Picture;
        public byte SearchWholeFrame;
        public NormalizedRegion[] Regions;
    }

    /// <summary>One person found: its region and score.</summary>
    public struct ClassificationResponse
    {
        public NormalizedRegion _gfX3gNOAMIucQcjuIpDtWYwC6Xq;
        public double _w5nR7DSURJyII53hgSdxS0YYaTA;
    }

    public struct ClassificationOutput
    {
        public ClassificationResponse[] Responses;
    }

    public interface IClassifierHandle : IDisposable
    {
    }

    public sealed class SafeRectArray : IDisposable
    {
        public readonly NormalizedRegion[] Regions;

        public SafeRectArray(NormalizedRegion[] regions)
        {
            Regions = regions;
        }

        public void Dispose()
        {
        }
    }

    public class SafeClassificationData : SafeData<ClassificationInput>
    {
        public SafeClassificationData(SafeImage image, byte searchWholeFrame, SafeRectArray regions)
        {
            Target = new ClassificationInput { Picture = image.Target, SearchWholeFrame = searchWholeFrame, Regions = regions.Regions };
        }
    }

    public class SafeClassificationResult : SafeData<ClassificationOutput>
    {
        public SafeClassificationResult(ClassificationResponse[] responses)
        {
            Target = new ClassificationOutput { Responses = responses };
        }

        public int ResponseCount => Target.Responses.Length;

        public ClassificationResponse this[int index] => Target.Responses[index];
    }

    public sealed class CVHogSvmHumanClassifier : Processor<HogParameters, ClassificationInput, ClassificationOutput>, IClassifierHandle
    {
        public override SafeData<ClassificationOutput> Process(SafeData<ClassificationInput> data)
        {
            return new SafeClassificationResult(new ClassificationResponse[0]);
        }

        public void Dispose()
        {
        }
    }
}
