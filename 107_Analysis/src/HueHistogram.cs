/*
 * Counts the pixels of a cluster into 1-D bins and then hands out peaks one at a time. Each
 * constructor reads a 3-channel BGR image at the pixels listed in ClusterStatistics, skips pure
 * white and bins the Lab L value by BinWidth. Score picks the tallest bin not yet used and claims
 * a run of neighbours, tagging them with the current round number held in dataUsed.
 */
using System;
using CommonTools;

public class HueHistogram : FeatureScorer
{
    public double BinWidth;
    public int N;
    public double[] dataIntegral;
    public byte[] dataUsed;
    public byte curUsed;

    public unsafe HueHistogram(int w, int h, byte* pixels, ClusterStatistics indices, double width)
    {
      BinWidth = width;
      // One bin per BinWidth over 0..360 plus one, e.g. width 10 gives 37 bins.
      N = (int)Math.Floor(360.0/width)+1;  
      dataIntegral = new double[N];
      dataUsed = new byte[N];

      fixed (double* pData = dataIntegral)
      {
        for (int k = 0; k < indices.PixelCount; k++)
        {
          // PixelOffsets is used as the row and PixelIndices as the column, 3 bytes per pixel.
          int ind = (indices.PixelOffsets[k]*w+indices.PixelIndices[k])*3;
          byte B = pixels[ind];
          byte G = pixels[ind+1];
          byte R = pixels[ind+2];
          if (R!=255 || G!=255 || B!=255)
          {
            double l, a, b;
            ColorConversion.RgbToLab(R, G, B, out l, out a, out b);
            int i = (int)Math.Floor(l/width);
            *(pData+i)+=1;
          } 
        }
      }
    }
    public unsafe HueHistogram(int w, int h, float* pixels, ClusterStatistics indices, double width)
    {
      BinWidth = width;
      N = (int)Math.Floor(360.0/width)+1;  
      dataIntegral = new double[N];
      dataUsed = new byte[N];

      fixed (double* pData = dataIntegral)
      {
        for (int k = 0; k < indices.PixelCount; k++)
        {
          int ind = (indices.PixelOffsets[k]*w+indices.PixelIndices[k])*3;
          float B = pixels[ind];
          float G = pixels[ind+1];
          float R = pixels[ind+2];
          // Float input counts as white only when all three channels round to 255.
          if (R<254.5 || G<254.5 || B<254.5)
          {
            double l, a, b;
            ColorConversion.RgbToLab(R, G, B, out l, out a, out b);
            int i = (int)Math.Floor(l/width);
            *(pData+i)+=1;
          }
        }
      }
    }
    public override unsafe int Score()
    {
      // Each call is a new round; bins claimed in this round are marked with this number, and 0
      // means unclaimed.
      curUsed++;
      fixed (double* pData = dataIntegral)
      {
        fixed (byte* pUsed = dataUsed)
        {
          var iMax = -1;
          var dataMax = 0.0;

          for (int i = 0; i < N; i++)
            if (pData[i]>dataMax && pUsed[i]==0)
            { dataMax = pData[i]; iMax = i; }

          // No unclaimed bin with a count above zero remains.
          if (iMax < 0)
            return -1;

          pUsed[iMax] = curUsed;

          bool runContinues = true;
          // Walks up to 5 bins to the right; the run stops at the first bin that is outside the
          // range, already claimed, or not between 0.3 and 1.1 times its left neighbour. E.g. 20
          // then 15 is claimed, but a following 3 (below 4.5) stops it.
          for (int k = 1; k<6; k++)
          {
            var ik = iMax+k;
            if (ik>=0 && ik<N && pData[ik]>pData[ik-1]*0.3 && pData[ik]<pData[ik-1]*1.1 && runContinues && pUsed[ik]==0)
              pUsed[ik] = curUsed;
            else runContinues = false;
          }
          runContinues = true;
          // Same walk to the left, comparing each bin with its right neighbour.
          for (int k = 1; k<6; k++)
          {
            var ik = iMax-k;
            if (ik>=0 && ik<N && pData[ik]>pData[ik+1]*0.3 && pData[ik]<pData[ik+1]*1.1 && runContinues && pUsed[ik]==0)
              pUsed[ik] = curUsed;
            else runContinues = false;
          }

        }
      }

      return curUsed;
    }
}
