/*
 * Gives a pixel a score of 1 when its HSL values fall inside a fixed flame band, and 0 otherwise.
 * Every pixel is accepted.
 */
using Gardalor.ContentAnalysis;

public class FlameColorMatcher : BaseNoColorFormatExpertChain
{
    public override bool AcceptsPixel()
    {
		return true;
    }


    public override double ScorePixel(byte r, byte g, byte b)
    {
		double h, s, l;
		ColorConvert.ToHsl((double)b, g, r, out h, out s, out l);

        if (s >= 5 && s <= 40 && l >= 5 && l <= 60 && (l / s) < 1.8 && (l / s) > 1)
            return 1;
        else return 0;
    }
}
