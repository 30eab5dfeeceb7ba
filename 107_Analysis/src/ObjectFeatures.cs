/*
 * Holds sixteen feature arrays and three index fields. It contains no logic, so callers fill and
 * read the fields directly.
 */
using System.Runtime.CompilerServices;

using Gardalor.Analysis.ObjectIndexing;

// Хранит Массивы признаков
public class ObjectFeatures
{
    public double[] FeatureValues01;
    public double[] FeatureValues02;
    public double[] FeatureValues03;
    
    public double[] FeatureValues04;
    
    public double[] FeatureValues05;       
    public double[] FeatureValues06;       
    public double[] FeatureValues07;      
    public double[] FeatureValues08;       
    public double[] FeatureValues09;       
    public double[] FeatureValues10;      
    public double[] FeatureValues11;       
    public double[] FeatureValues12;       
    public double[] FeatureValues13;       
    public double[] FeatureValues14;       
    public double[] FeatureValues15;      
    public double[] FeatureValues16;       

    /// <summary>
    /// All three indices start at -1, which is not a valid array position.
    /// </summary>
    public int PrimaryIndex = -1;
    public int SecondaryIndex = -1;
    public int TertiaryIndex = -1;
}
