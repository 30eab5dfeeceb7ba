/*
 * Converts colors between HSV, RGB and CIE L*a*b*, scores how far apart two colors are, and holds
 * a fixed palette of sixteen pens. Every public method is static, and the only stored state is the
 * pen array, which is built once and returned as the same instance on every call. RgbToHsv and
 * HsvToRgb use hue in degrees and saturation and value in 0–1, so their values can go straight
 * into HsvDistance and IsNeutralColor. RgbToLab output is what the Euclidean distances and the Lab
 * arguments of GaussianKernelReciprocal compare.
 */
using System;
using System.Drawing;

public class ColorConversion
{
    /// <summary>
    /// Selectors for Luminance. Only 0 and 1 have their own coefficients, so 2, 3 or any other
    /// value falls to the default weights.
    /// </summary>
    public const int LuminanceStandardMode2 = 2;
    public const int LuminanceStandardMode1 = 1;
    public const int LuminanceStandardMode0 = 0;
    public const int LuminanceStandardMode3 = 3;
    /// <summary>
    /// Default weights used by Luminance. They sum to 1, so three equal inputs return that same
    /// value.
    /// </summary>
    public const double LumaRedWeight = 0.3;
    public const double LumaGreenWeight = 0.59;
    public const double LumaBlueWeight = 0.11;

    /// <summary>
    /// Created once when the class is first initialized and never replaced.
    /// </summary>
    private static readonly TableColorsInstance
        _tableColorsInstance = new TableColorsInstance();

    /// <summary>
    /// Returns the shared array itself, not a copy, so a change a caller makes to an element is
    /// seen by every other caller.
    /// </summary>
    public static Pen[] GetPalettePens()
    {
        return _tableColorsInstance.Colors;
    }

    private class TableColorsInstance
    {
        public Pen[] Colors { get; private set; }

        public TableColorsInstance()
        {
            Colors = new Pen[]
            {
                new Pen(new SolidBrush(Color.BlueViolet)),
                new Pen(new SolidBrush(Color.LightGreen)),
                new Pen(new SolidBrush(Color.Red)),
                new Pen(new SolidBrush(Color.Green)),
                new Pen(new SolidBrush(Color.Black)),
                new Pen(new SolidBrush(Color.Yellow)),
                new Pen(new SolidBrush(Color.White)),
                new Pen(new SolidBrush(Color.Chocolate)),
                new Pen(new SolidBrush(Color.Brown)),
                new Pen(new SolidBrush(Color.Aquamarine)),
                new Pen(new SolidBrush(Color.SteelBlue)),
                new Pen(new SolidBrush(Color.Bisque)),
                new Pen(new SolidBrush(Color.DarkOrange)),
                new Pen(new SolidBrush(Color.ForestGreen)),
                new Pen(new SolidBrush(Color.WhiteSmoke)),
                new Pen(new SolidBrush(Color.Silver))
            };
        }
    }

    /// <summary>
    /// Expects h in degrees and s and v in 0–1, and writes channels in 0–255. The hue picks one of
    /// six 60-degree sectors and f is the position inside it. The switch then assigns p (floor), q
    /// (falling) and t (rising) to the channels. Example h=90, s=1, v=1: hi=1, f=0.5, rInt=255,
    /// p=0, q=Convert.ToInt32(127.5)=128 (ties round to even), giving r=128, g=255, b=0.
    /// </summary>
    public static void HsvToRgb(double h, double s, double v, out byte r, out byte g, out byte b)
    {
        // The modulo wraps h=360 back to sector 0, so it gives the same color as h=0.
        int hi = Convert.ToInt32(Math.Floor(h/60))%6;

        double f = h/60 - Math.Floor(h/60);

        // v is rescaled in place to 0–255, so p, q and t come out directly as channel values.
        // Convert.ToInt32 rounds to nearest rather than truncating.
        v = v*255;
        int rInt = Convert.ToInt32(v);
        int p = Convert.ToInt32(v*(1 - s));
        int q = Convert.ToInt32(v*(1 - f*s));
        int t = Convert.ToInt32(v*(1 - (1 - f)*s));

        switch (hi)
        {
            case 0:
                r = (byte) rInt;
                g = (byte) t;
                b = (byte) p;
                break;
            case 1:
                r = (byte) q;
                g = (byte) rInt;
                b = (byte) p;
                break;
            case 2:
                r = (byte) p;
                g = (byte) rInt;
                b = (byte) t;
                break;
            case 3:
                r = (byte) p;
                g = (byte) q;
                b = (byte) rInt;
                break;
            case 4:
                r = (byte) t;
                g = (byte) p;
                b = (byte) rInt;
                break;
            default:
                r = (byte) rInt;
                g = (byte) p;
                b = (byte) q;
                break;
        }
    }

    /// <summary>
    /// Value is the largest channel over 255 and saturation is 1 − min/max. Hue is measured from
    /// whichever channel is largest, offset by 0, 2 or 4 sixths, then scaled to degrees. Example
    /// (255, 0, 128): max 255, min 0, hue (0 − 128)/255·60 ≈ −30.1, wrapped to 329.9; s=1, v=1.
    /// </summary>
    public static void RgbToHsv(byte r, byte g, byte b, out double h, out double s, out double v)
    {
        int max, min;

        max = (g >= b) ? ((r > g) ? r : g) : ((r > b) ? r : b);
        min = (g <= b) ? ((r < g) ? r : g) : ((r < b) ? r : b);


        // Grays have max equal to min, so the hue formulas would divide by zero. Hue is set to 0
        // instead, and saturation still comes out 0 below.
        if (r == g && g == b)
            h = 0;
        else
        {
            double hTemp = 0;
            double difference = max - min;

            // When two channels tie for the maximum, red is tested before green, so the earlier
            // branch wins.
            if (r == max)
                hTemp = (g - b)/difference;
            else if (g == max)
                hTemp = 2 + (b - r)/difference;
            else if (b == max)
                hTemp = 4 + (r - g)/difference;

            hTemp *= 60.0;

            // Only the red branch can go negative (down to −60), and one addition of 360 brings it
            // into 0–360.
            while (hTemp < 0.0)
                hTemp += 360.0;

            h = hTemp;
        }

        // Black (max 0) gets saturation 0 instead of a division by zero.
        s = max == 0 ? 0 : 1 - (1.0*min/max);
        v = max/255.0;
    }

    /// <summary>
    /// Same computation for float channels. Because v divides by 255, these inputs must be on the
    /// 0–255 scale, not 0–1.
    /// </summary>
    public static void RgbToHsv(float r, float g, float b, out double h, out double s, out double v)
    {
        float max, min;

        max = (g >= b) ? ((r > g) ? r : g) : ((r > b) ? r : b);
        min = (g <= b) ? ((r < g) ? r : g) : ((r < b) ? r : b);


        if (r == g && g == b)
            h = 0;
        else
        {
            double hTemp = 0;
            double difference = max - min;

            if (r == max)
                hTemp = (g - b)/difference;
            else if (g == max)
                hTemp = 2 + (b - r)/difference;
            else if (b == max)
                hTemp = 4 + (r - g)/difference;

            hTemp *= 60.0;

            while (hTemp < 0.0)
                hTemp += 360.0;

            h = hTemp;
        }

        s = max == 0 ? 0 : 1 - (1.0*min/max);
        v = max/255.0;
    }

    /// <summary>
    /// The formula depends on whether IsNeutralColor calls each color neutral, and the result is
    /// not square-rooted. Two neutral colors compare on value only, weighted by 3. Two chromatic
    /// colors use half the squared value difference plus the squared distance between points at
    /// angle h on a circle of radius v·s/2 + 0.5. That radius makes hue count more for bright,
    /// saturated colors.
    /// </summary>
    public static double HsvDistance(double h1, double s1, double v1, double h2, double s2, double v2)
    {
        bool isFirstNeutral = IsNeutralColor(h1, s1, v1);
        bool isSecondNeutral = IsNeutralColor(h2, s2, v2);

        double Go = Math.Pow(v1 - v2, 2);

        // Both neutral: for example v1=0.1 and v2=0.3 give 3·0.04 = 0.12.
        if (isFirstNeutral & isSecondNeutral)
        {
            return 3 * Go;
        }
        if (!isFirstNeutral && !isSecondNeutral)
        {
            // The value term is halved here, while the hue-plane terms together can reach 4 for
            // opposite hues at radius 1.
            Go = Go*0.5;
            var dax = Math.Pow((((v1*s1*0.5) + 0.5)*Math.Sin((h1*Math.PI)/180) - ((v2*s2*0.5) + 0.5)*Math.Sin((h2*Math.PI)/180)),2);
            var day =  Math.Pow((((v1*s1*0.5) + 0.5)*Math.Cos((h1*Math.PI)/180) - ((v2*s2*0.5) + 0.5)*Math.Cos((h2*Math.PI)/180)),2);

            return Go + dax + day;
        }

        // One neutral and one chromatic color get a constant 100. With s and v in 0–1 this is
        // above anything the other branches return (at most 3 and 4.5).
        return 100;
    }

    /// <summary>
    /// A color is neutral if it is too dark (v &lt; 0.2), too unsaturated (s &lt; 0.1), or below a
    /// saturation threshold 2(v − 1)^4 that rises as v drops. Example v=0.5: the threshold is
    /// 2·0.0625 = 0.125, so s=0.12 is neutral and s=0.13 is not.
    /// </summary>
    public static bool IsNeutralColor(double h, double s, double v)
    {
        if (v < 0.2 || s < 0.1)
        {
            return true;
        }

        var d = 2.0*(v - 1)*(v - 1)*(v - 1)*(v - 1);

        return s < d;
    }

    /// <summary>
    /// Weighted sum of the three inputs, with type choosing the coefficient set. Each set adds up
    /// to about 1, so three equal inputs return about that value.
    /// </summary>
    public static double Luminance(double l1, double a1, double b1, byte type = 0)
    {
        double r;

        switch (type)
        {
            case LuminanceStandardMode0:
                r = 0.2126729*l1 + 0.7151522*a1 + 0.0721750*b1;
                break;
            case LuminanceStandardMode1:
                r = 0.2220379*l1 + 0.7066384*a1 + 0.0713236*b1;
                break;
            default:
                r = LumaRedWeight*l1 + LumaGreenWeight*a1 + LumaBlueWeight*b1;
                break;
        }
        return r;
    }

    /// <summary>
    /// Converts 0–255 RGB to CIE L*a*b*. Each channel is linearized with the sRGB transfer curve,
    /// mixed into XYZ scaled to 100, divided by a reference white, passed through the
    /// cube-root/linear Lab curve and combined. outX, outY and outZ receive L, a and b in that
    /// order. Example: white linearizes to 100 per channel, giving XYZ ≈ (95.05, 100, 108.9),
    /// ratios ≈ 1, L ≈ 100 and a, b ≈ 0.
    /// </summary>
    public static void RgbToLab(double _inR, double _inG, double _inB, out double outX, out double outY, out double outZ)
    {
        double r1Nxx = _inR/255.0;
        double g1Nxx = _inG/255.0;
        double b1Nxx = _inB/255.0;

        // Values at or below 0.04045 take the linear segment, and values above it take the power
        // curve. For example 128/255 ≈ 0.502 becomes ((0.502 + 0.055)/1.055)^2.4 ≈ 0.216.
        if (r1Nxx > 0.04045)
        {
            r1Nxx = Math.Pow((r1Nxx + 0.055)/1.055, 2.4);
        }
        else
        {
            r1Nxx = r1Nxx/12.92;
        }

        if (g1Nxx > 0.04045)
        {
            g1Nxx = Math.Pow((g1Nxx + 0.055)/1.055, 2.4);
        }
        else
        {
            g1Nxx = g1Nxx/12.92;
        }

        if (b1Nxx > 0.04045)
        {
            b1Nxx = Math.Pow((b1Nxx + 0.055)/1.055, 2.4);
        }
        else
        {
            b1Nxx = b1Nxx/12.92;
        }

        r1Nxx = r1Nxx*100;
        g1Nxx = g1Nxx*100;
        b1Nxx = b1Nxx*100;

        double _outX = (r1Nxx*0.4124) + (g1Nxx*0.3576) + (b1Nxx*0.1805);
        double _outY = (r1Nxx*0.2126) + (g1Nxx*0.7152) + (b1Nxx*0.0722);
        double _outZ = (r1Nxx*0.0193) + (g1Nxx*0.1192) + (b1Nxx*0.9505);
        
        _outX = _outX/95.047;
        _outY = _outY/100.0;
        _outZ = _outZ/108.883;


        // Small ratios use a straight line instead of the cube root, which keeps the slope finite
        // near zero. Black maps every ratio to 0.13793, giving L = 116·0.13793 − 16 ≈ 0.
        if (_outX > 0.008856)
        {
            _outX = Math.Pow(_outX, 1.0/3.0);
        }
        else
        {
            _outX = (7.787*_outX) + (0.13793103448275862);
        }


        if (_outY > 0.008856)
        {
            _outY = Math.Pow(_outY, 1.0/3.0);
        }
        else
        {
            _outY = (7.787*_outY) + (0.13793103448275862);
        }

        if (_outZ > 0.008856)
        {
            _outZ = Math.Pow(_outZ, 1.0/3.0);
        }
        else
        {
            _outZ = (7.787*_outZ) + (0.13793103448275862);
        }


        double outL = 116*_outY - 16;
        double outA = 500*(_outX - _outY);
        double outB = 200*(_outY - _outZ);

        outX = outL;
        outY = outA;
        outZ = outB;
    }

    /// <summary>
    /// Unsquared straight-line distance between two three-component points, such as two RgbToLab
    /// results.
    /// </summary>
    public static double EuclideanDistance(double OneL, double OneA, double OneB2, double TwoL, double TwoA, double TwoB2)
    {
        return Math.Sqrt((OneL - TwoL)*(OneL - TwoL) + (OneA - TwoA)*(OneA - TwoA) + (OneB2 - TwoB2)*(OneB2 - TwoB2));
    }

    /// <summary>
    /// Multiplies a Gaussian similarity of the RGB inputs (scaled to 0–1) by one over the L and A
    /// inputs only, then inverts it. The result equals exp(ΔRGB²/0.2 + (ΔL² + ΔA²)/2), which is 1
    /// for identical inputs and grows exponentially. Example: one channel off by 25.5 gives
    /// 0.01/0.2, so ≈ 1.051. Lab inputs are not rescaled, so a ΔL of 10 alone gives exp(50). If the
    /// product underflows to 0, the result is positive infinity.
    /// </summary>
    public static double GaussianKernelReciprocal(double OneR, double OneG, double OneB, double OneL, double OneA, double TwoR, double TwoG, double TwoB, double TwoL,
        double TwoA)
    {

        OneR = OneR/255;
        OneG = OneG/255;
        OneB = OneB/255;

        TwoR = TwoR/255;
        TwoG = TwoG/255;
        TwoB = TwoB/255;


        var dRGB = Math.Exp(-((Math.Pow(OneR - TwoR ,2.0) + Math.Pow(OneG - TwoG, 2.0) + Math.Pow(OneB - TwoB, 2.0))/2.0/(0.1)));
        var dLAB = Math.Exp(-((Math.Pow(OneL - TwoL, 2.0) + Math.Pow(OneA - TwoA, 2.0))/2.0/(1)));


        var dLABdRGB = dRGB*dLAB;

        return 1/dLABdRGB;
    }

    /// <summary>
    /// Computes the same unsquared distance as EuclideanDistance, term for term.
    /// </summary>
    public static double EuclideanDistanceSecond(double OneL, double OneA, double OneB2, double TwoL, double TwoA, double TwoB2)
    {
        return Math.Sqrt((OneL - TwoL)*(OneL - TwoL) + (OneA - TwoA)*(OneA - TwoA) + (OneB2 - TwoB2)*(OneB2 - TwoB2));
    }
}
