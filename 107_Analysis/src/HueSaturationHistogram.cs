/*
 * Builds a 2-D count table from a cluster's pixels and extracts peak regions from it. Rows come
 * from the lookup table index applied to a gray level and columns from the first HSV output
 * divided by the bin width, stored row-major in dataIntegral with h cells per row. Score finds the
 * tallest unclaimed cell, then claims square rings around it while their values stay close to the
 * previous ring's mean, tagging cells in dataUsed with the round number.
 */
using System;
using CommonTools;

/// <summary>
/// Two-dimensional histogram: rows come from index applied to the brightness, columns are hue bins of
/// width width2.
/// </summary>
public class HueSaturationHistogram : FeatureScorer
{
    public double SmoothingScale;
    public double BinWidth;
    public int SaturationBins;
    public int h;
    public int N;
    public double[] dataIntegral;
    public byte[] dataUsed;
    public byte curUsed;

    public unsafe HueSaturationHistogram(int width, int height, byte* pixels, ClusterStatistics indices, double width2, int height2, byte[] index)
    {
      SmoothingScale = 1;
      BinWidth = width2;
      SaturationBins = height2;
      // Here h is the number of hue bins per row (360 degrees), not an image height.
      h = (int)Math.Floor(360.0/width2)+1;  
      // Entries of index must be below SaturationBins, or a cell falls outside the table.
      N = SaturationBins*h;
      dataIntegral = new double[N];
      dataUsed = new byte[N];

      fixed (double* pData = dataIntegral)
      {
        for (int k = 0; k < indices.PixelCount; k++)
        {
          // Pixels whose row or column lies outside the image are skipped.
          if (indices.PixelOffsets[k] < height && indices.PixelIndices[k] < width)
          {
            int ind = (indices.PixelOffsets[k]*width+indices.PixelIndices[k])*3;
            byte B = pixels[ind];
            byte G = pixels[ind+1];
            byte R = pixels[ind+2];
            if (R!=255 || G!=255 || B!=255)
            {
              double l, a, b;
              ColorConverter.RgbToHsv(R, G, B, out l, out a, out b);
              
              // The gray level selects the row through the index table, so the caller decides how
              // brightness levels map to rows.
              var hist = (byte)ColorConverter.ComputeGrayLevel(R, G, B, 2);
              var i = index[(int)hist];
              // The first HSV output is binned as the column, at BinWidth per column.
              var j = (int)Math.Floor(l/width2);

              var k2 = i * this.h + j;
              *(pData+k2)+=1;
            }
          }
        }
      }
    }
    public unsafe HueSaturationHistogram(int width, int height, float* pixels, ClusterStatistics indices, double width2, int height2, byte[] index)
    {
      SmoothingScale = 1;
      BinWidth = width2;
      SaturationBins = height2;
      h = (int)Math.Floor(360.0/width2)+1;  
      N = SaturationBins*h;
      dataIntegral = new double[N];
      dataUsed = new byte[N];

      fixed (double* pData = dataIntegral)
      {
        for (int k = 0; k < indices.PixelCount; k++)
        {
          if (indices.PixelOffsets[k] < height && indices.PixelIndices[k] < width)
          {
            int ind = (indices.PixelOffsets[k]*width+indices.PixelIndices[k])*3;
            float B = pixels[ind];
            float G = pixels[ind+1];
            float R = pixels[ind+2];
            if (R<254.5 || G<254.5 || B<254.5)
            {
              double l, a, b;
              ColorConverter.RgbToHsv(R, G, B, out l, out a, out b);
              
              var hist = (byte)ColorConverter.ComputeGrayLevel(R, G, B, 2);
              var i = index[(int)hist];
              var j = (int)Math.Floor(l/width2);

              var k2 = i * this.h + j;
              *(pData+k2)+=1;
            }
          }
        }
      }
    }

    public override unsafe int Score()
    {
      // Round number for this call; 0 in dataUsed means unclaimed.
      curUsed++;
      fixed (double* pData = dataIntegral)
      {
        fixed (byte* pUsed = dataUsed)
        {
          var iMax = -1;
          var dataMax = 0.0;

          //find maximum value
          for (int i = 0; i < N; i++)
            if (pData[i]>dataMax && pUsed[i]==0)
            { 
              dataMax = pData[i]; iMax = i; 
            }

          if (iMax < 0)
            return -1;

          pUsed[iMax] = curUsed;
          // Splits the flat index back into row and column of the table.
          int row = iMax / h;
          int col = iMax % h;
          // Reference value for the next ring; starts as the peak and becomes the mean of the
          // cells accepted in the previous ring.
          double prevval = pData[iMax];
          bool growing = true;
          //grow rings around the maximum
          for (int r = 1; r < 5; r++)
          {
            double sum = 0;
            int count = 0;
            for (int di = -r; di <= r; di++)
              for (int dj = -r; dj <= r; dj++)
              {
                int i1 = row + di;
                int j1 = col + dj;
                if (i1 >= 0 && i1 < SaturationBins && j1 >= 0 && j1 < h && growing)
                {
                  // Only the border of the square is tested, since inner cells belong to earlier
                  // rings.
                  if (Math.Abs(dj) == r || Math.Abs(di) == r)
                  {
                    int k = i1 * h + j1;
                    var dataVal = pData[k];
                    // E.g. peak 100: ring 1 accepts values in (30, 110); if it accepts 50 and 70,
                    // ring 2 needs values in (18, 66).
                    if (pUsed[k] == 0 && dataVal > prevval*0.3 && dataVal<prevval*1.1)
                    {
                      sum += dataVal;
                      count++;
                      pUsed[k] = curUsed;
                    }
                  }
                }
              }
            // A ring that accepts nothing ends growth, and later rings are skipped through the
            // growing check.
            if (count > 0)
              prevval = sum / count;
            else
              growing = false;
          }
        }
      }
      return curUsed;
    }
}
