/*
 * Median-filters a 3-channel image over a square window of radius r, sorting each channel on its
 * own, so an output pixel's channels may come from different input pixels.
 */
using System;
public static class MedianFilter
{
  public static unsafe byte[] FilterRadius(int w, int h, byte[] indata, int r)
  {
    int x, y;
    int i=0;
    // E.g. r = 1 gives a 9-pixel window and NN = 4, the fifth smallest value.
    int n = (r*2+1)*(r*2+1);
    byte red, green, blue;
    int NN = n/2;
    byte[] R = new byte[n];
    byte[] G = new byte[n];
    byte[] B = new byte[n];
    
    // Pixels within r of any edge are never written and stay 0.
    byte[] out_data = new byte[w*h*3];
      
    fixed (byte* pSrc = &indata[0])
    {    
      fixed (byte* pDest = &out_data[0])    
      {
        for (y = r; y < h-r; y++)
        {
          for (x = r; x < w-r; x++)
          {
            int k = 0;
            for (int i1 = y-r; i1 <= y+r; i1++)
              for (int j1 = x-r; j1 <= x+r; j1++)
              {
                i = (i1*w+j1)*3;
                B[k] = *(pSrc+i+0);
                G[k] = *(pSrc+i+1);
                R[k] = *(pSrc+i+2);
                  
                k++;
              }
          
            Array.Sort(R);
            Array.Sort(B);
            Array.Sort(G);
              
            red = R[NN];
            green = G[NN];
            blue = B[NN];

            i = (y*w+x)*3;
            *(pDest+i) = blue;
            *(pDest+i+1) = green;
            *(pDest+i+2) = red;
          }
        }
      }
    }

    return out_data;
  }
}
