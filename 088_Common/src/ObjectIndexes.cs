/*
 * Builds motion-object indexes from serialized bytes and supplies the distance measures the index
 * comparisons use. CreateIndex picks the deserializer from the object class, and the Empty class
 * ignores the data. The distances are Euclidean over embeddings, over flattened RGB lists or over
 * single colors converted to Lab, plus a CIEDE2000 distance that first damps the a and b channels
 * of colors marked as drawn.
 */
using Gardalor;
using Gardalor.Analysis;
using InteractiveSearch.Common.Indexes;
using System;
using System.Collections.Generic;

internal static class IndexHelper
{
    public static IMotionObjectIndex CreateIndex(PossibleClasses objectClass, byte[] data)
    {
        // Person, Vehicle and Misc pass the bytes to their own Deserialize, which may return null
        // on bad data; any other enum value throws.
        switch (objectClass)
        {
            case PossibleClasses.Empty: { return new EmptyIndex(); }
            case PossibleClasses.Person: { return PersonIndex.Deserialize(data); }
            case PossibleClasses.Vehicle: { return VehicleIndex.Deserialize(data); }
            case PossibleClasses.Misc: { return MiscIndex.Deserialize(data); }
            default:
                {
                    throw new ArgumentOutOfRangeException(nameof(objectClass), objectClass, "Tryin to deserialize unknown index type");
                }
        }
    }
}

internal static class IndexDistances
{
    /// <summary>
    /// Squared differences are summed over the length of x, so y must have at least as many
    /// elements; for x = {0, 0} and y = {3, 4} the result is 5.
    /// </summary>
    public static float EmbeddingDistance(float[] x, float[] y)
    {
        var distance = 0f;

        for (var i = 0; i < x.Length; i++)
        {
            distance += (x[i] - y[i]) * (x[i] - y[i]);
        }

        return (float) Math.Sqrt(distance);
    }

    public static float ColorListDistance(IReadOnlyList<ObjectColor> x, IReadOnlyList<ObjectColor> y)
    {
        // Both lists are flattened to R, G, B triples and compared over the first list's length,
        // so the second list must hold at least as many colors.
        var v1 = ToArray(x);
        var v2 = ToArray(y);

        var sum = 0.0;

        for (var i = 0; i < v1.Length; i++)
        {
            sum += (v1[i] - v2[i]) * (v1[i] - v2[i]);
        }

        sum = Math.Sqrt(sum);

        return (float) sum;
    }

    public static float ColorDistance(ObjectColor color1, ObjectColor color2)
    {
        // Each color is converted to Lab before the Euclidean distance is taken, so the result is
        // in Lab units, not RGB.
        var v1 = ToArray(color1);
        var v2 = ToArray(color2);

        var sum = 0.0;

        for (var i = 0; i < v1.Length; i++)
        {
            sum += (v1[i] - v2[i]) * (v1[i] - v2[i]);
        }

        sum = Math.Sqrt(sum);

        return (float) sum;
    }

    public static float WeightedColorDistance(ObjectColor color1, bool isDrawn1, ObjectColor color2, bool isDrawn2)
    {
        // A negative blue component on either side makes the pair count as identical.
        if (color1.B < 0 || color2.B < 0) return 0;

        // Components are expected in 0..1 and are scaled to bytes before the Lab conversion.
        ColorSpace.Rgb2Lab(
            (byte) (color1.R * byte.MaxValue),
            (byte) (color1.G * byte.MaxValue),
            (byte) (color1.B * byte.MaxValue),
            out var l1, out var a1, out var b1);

        ColorSpace.Rgb2Lab(
            (byte) (color2.R * byte.MaxValue),
            (byte) (color2.G * byte.MaxValue),
            (byte) (color2.B * byte.MaxValue),
            out var l2, out var a2, out var b2);

        // A drawn color has its b channel scaled by 0.7 and its a channel by 0.8, so for drawn
        // input a = 10 and b = 20 become a = 8 and b = 14.
        if (isDrawn1)
        {
            b1 *= 0.7;
            a1 *= 0.8;
        }

        if (isDrawn2)
        {
            b2 *= 0.7;
            a2 *= 0.8;
        }

        return (float) ColorSpace.CalculateCieDe2000(l1, a1, b1, l2, a2, b2);
    }

    private static float[] ToArray(IReadOnlyList<ObjectColor> colors)
    {
        var colorArray = new float[colors.Count * 3];

        for (var i = 0; i < colors.Count; i++)
        {
            var ind = i * 3;

            // RGB
            colorArray[ind] = colors[i].R;
            colorArray[ind + 1] = colors[i].G;
            colorArray[ind + 2] = colors[i].B;
        }

        return colorArray;
    }

    private static float[] ToArray(ObjectColor color)
    {
        var colorArray = new float[3];

        ColorSpace.RGBtoLAB(color.R * 255d, color.G * 255d, color.B * 255d,
            out var l, out var a, out var b);
        colorArray[0] = (float) l;
        colorArray[1] = (float) a;
        colorArray[2] = (float) b;

        return colorArray;
    }
}
