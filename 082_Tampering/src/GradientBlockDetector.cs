/*
 * Flags defocusing by splitting the current frame and the background grayscale into a 4×4 grid of
 * blocks. Each block's sharpness is a sum of horizontal brightness differences. Tampering is
 * reported only when every block of the frame has lost enough sharpness relative to the same block
 * of the background. CreateResult builds both block arrays, and IsTampered compares them pairwise.
 */
using System;
using Gardalor.Analysis;

public class GradientBlockDetector : TamperingDetectorBase
{

    #region Consts

    // block count for calculated from frame sharpness
    const int BlocksX = 4; // divider for x
    const int BlocksY = 4; // divider for y
    const int BlockCount = BlocksX * BlocksY;

    // Tampering algo consts
    const float SharpnessRatioThreshold = 0.6f;
    const float SecondaryRatioThreshold = 0.6f;

    #endregion

    #region Classes for using in feature vector

    public class GradientBlockResult : DetectionResult
    {
        public float[] CurrentBlocks;
        public float[] ReferenceBlocks;
        public float Contrast;
    }

    #endregion

    int _frameCount;
    public GradientBlockDetector()
    {
        this._frameCount = 0;
    }

    #region Methods

    protected override DetectionResult CreateResult(byte[] grayMap, BackgroundImage backgroundImage)
    {
        var background = GetBackgroundGrayscale(backgroundImage);

        var source = Sharpness(grayMap);
        var blurred = Sharpness(background);
        var res = ForegroundMask;

        var avgDist = TamperingDetectorBase.ComputeForegroundRatio(res);
        return new GradientBlockResult
        {
            CurrentBlocks = source,
            ReferenceBlocks = blurred,
            Contrast = avgDist
        };
    }

    protected override bool IsTampered(DetectionResult rawResult)
    {
        bool isTampered = false;

        GradientBlockResult wcmr = (GradientBlockResult)rawResult;
        if (wcmr != null)
        {
            var source = wcmr.CurrentBlocks;
            var blurred = wcmr.ReferenceBlocks;

            // Starts as tampered and is cleared by any block whose current sharpness exceeds 0.6
            // of its reference. For example, with a reference of 1000, a current value of 600
            // keeps the flag and 601 clears it. A reference of 0 clears the flag whenever the
            // current block is above 0.
            isTampered = true;
            
            for (int i = 0; i < BlockCount; ++i)
            {
                if (source[i] > SharpnessRatioThreshold * blurred[i])
                    isTampered = false;
            }
        }
        return isTampered;
    }

    protected override Tampering.TamperingType ToTamperingType(bool isTampering)
    {
        if (!isTampering)
            return Tampering.TamperingType.None;
        return Tampering.TamperingType.Defocusing;
    }
    
    private float[] Sharpness(byte[] grayMap)
    {
        float[] sharpness = new float[BlockCount];

        int blockIndex = 0;

        // Block size is (side − 1) / 5, and blocks start at multiples of it, so the grid covers
        // only about the top-left four fifths of the image. For example, a width of 641 gives dx
        // 128 and blocks starting at x 0, 128, 256 and 384, ending at 512.
        int dx = (ImageWidth - 1) / (BlocksX + 1);
        int dy = (ImageHeight - 1) / (BlocksY + 1);

        for (int j = 0; j < BlocksY; ++j)
        {
            for (int i = 0; i < BlocksX; ++i)
            {
                //calculate top-left point
                int y = j * dy;
                int x = i * dx;

                //calculate measure
                sharpness[blockIndex] = Sharpness(grayMap, y, x, dx, dy);
                blockIndex++;
            }
        }
        return sharpness;
    }

    /// <summary>
    /// Сумма модулей горизонтальных разностей яркости в блоке
    /// </summary>
    /// <param name="grayMap"></param>
    /// <param name="dx"></param> Ширина блока
    /// <param name="dy"></param> Высота блока
    private float Sharpness(byte[] grayMap, int ky, int kx, int dx, int dy)
    {
        float diff = 0f;
        for (int j = 0; j < dy; ++j)
        {
            // Starts one column in, so the central difference grayMap[i+1] − grayMap[i-1] reads
            // columns kx through kx+dx across the dx − 1 steps.
            int i = (ky + j) * ImageWidth + kx + 1;
            for (int k = 0; k < dx - 1; ++k)
            {
                float df = Math.Abs(grayMap[i + 1] - grayMap[i - 1]);
                diff += df;
                i++;
            }
        }
        return diff;
    }

    #endregion
}
