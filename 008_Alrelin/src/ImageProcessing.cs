/*
 * Static helpers for downscaling images, converting them to grayscale, smoothing 1D signal arrays
 * and writing small text outputs. Resize picks an integer bin factor for each axis and asks the
 * resizer for a nearest-neighbour result. ToGrayscaleBytes turns a packed 3-byte-per-pixel buffer
 * into one luma byte per pixel. RemoveSpikes zeroes values outside a magnitude band and then
 * passes the result to MovingAverage. The methods share no state, so they can be called in any
 * order.
 */
using Gardalor;
using System;
using System.Linq;

    
    public static class ImageProcessing
    {
        public static Gardalor.ImageData Resize(ImageData sourceImage, int sizeWidthNeeded, int sizeHeightNeeded)
        {
            //downscale 
            int vBinHeight = Math.Max(1, (int)Math.Round((double)sourceImage.Height / sizeHeightNeeded / 2 * 2));
            int vBinWidth = Math.Max(1, (int)Math.Round((double)sourceImage.Width / sizeWidthNeeded / 2 * 2));

            // Integer division means the result can differ from the requested size: 1080 / 4 gives
            // 270 rows, not 240.
            var sizeDownScaled = new System.Drawing.Size { Width = sourceImage.Width / vBinWidth, Height = sourceImage.Height / vBinHeight };
            var sourceDownScaled = ImageResizerProvider.GetResizer().Resize(sourceImage, sizeDownScaled, IppScaleQuality.NearestNeighbor);

            return sourceDownScaled;
        }

        public static byte[] ToGrayscaleBytes(ImageData imArr)
        {
            int im_width = imArr.Width;
            int im_height = imArr.Height;
            int grayImageSize = im_width * im_height;
            byte[] inputData = imArr.Data;
            byte[] grayColorData = new byte[grayImageSize];

            for (int i = 0; i < grayImageSize; ++i)
            {
                int colorIndex = 3 * i;
                // Pixel i is read at 3*i with no row padding, so Data must hold width*height*3
                // contiguous bytes. The byte at offset +2 is passed as the first colour argument,
                // which treats each pixel as stored in B, G, R order.
                grayColorData[i] = (byte)Luma.FromRgb(inputData[colorIndex + 2], inputData[colorIndex + 1], inputData[colorIndex], 0);
            }
            return grayColorData;
        }

        public static void SaveSeries(double[] arr1, double[] arr2, string filename, string path)
        {
            string fullname = path + filename;
            System.IO.StreamWriter file = new System.IO.StreamWriter(fullname);

            for (int i = 0; i < arr1.Length; ++i)
            {
                // Each line is "index; arr1 value; arr2 value", so arr2 must be at least as long
                // as arr1.
                file.WriteLine(System.Convert.ToString(i) + "; " + System.Convert.ToString(arr1[i]) + "; " + System.Convert.ToString(arr2[i]));
            }

            file.Close();
        }


        public static double[] RemoveSpikes(double[] at_arr)
        {
            int vSize = at_arr.Length;
            double[] vArr = new double[vSize];
            for (int i = 0; i < vSize; ++i)
            {
                // Values with magnitude below 2 or above 20 become 0; for example 1.5 and 25 are
                // zeroed and -7 is kept.
                if ((Math.Abs(at_arr[i]) < 2)
                    || (Math.Abs(at_arr[i]) > 20))
                {
                    vArr[i] = 0;
                }
                else
                {
                    vArr[i] = at_arr[i];
                }
            }

            // A radius of 4 averages up to 9 neighbouring samples.
            double[] result = MovingAverage(vArr, 4);

            return result;
        }

        //несимметричный фильтр скользящего среднего 1D
        public static double[] MovingAverage(double[] A, int r)
        {
            int Len = A.Length;
            double[] B = new double[Len];

            for (int i_dA = 0; i_dA < Len; ++i_dA)
            {
                B[i_dA] = 0;
                // The window is clipped to the array and each weight is the reciprocal of the
                // clipped count. With Len 10, r 4 and i 0, the window is 0..4 and each weight is
                // 1/5, so edge windows are one-sided. An empty array returns an empty array.
                int jmin = ((i_dA - r) > 0 ? (i_dA - r) : 0);
                int jmax = ((i_dA + r) < Len ? (i_dA + r) : Len - 1);
                double ass_avr = 1.0 / (jmax - jmin + 1);

                for (int j = jmin; j < jmax + 1; ++j)
                {
                    B[i_dA] += A[j] * ass_avr;
                }
            }

            return B;
        }


        //несимметричный фильтр скользящего среднего 2 пределов (1D)
        public static double[] CenteredAverage(double[] A, int r)
        {
            int Len = A.Length;
            double[] B = new double[Len];


            // The before, centre and after passes together cover jmin..jmax with equal weights, so
            // the result equals MovingAverage for the same input.
            for (int i_dA = 0; i_dA < Len; ++i_dA)
            {
                B[i_dA] = 0;
                int jmin = ((i_dA - r) > 0 ? (i_dA - r) : 0);
                int jmax = ((i_dA + r) < Len ? (i_dA + r) : Len - 1);


                //до-усреднение
                for (int j = jmin; j < i_dA; ++j)
                {
                    double ass_avr = 1.0 / (jmax - jmin + 1);
                    B[i_dA] += ass_avr * A[j];
                }

                //центральные
                B[i_dA] += A[i_dA] / (jmax - jmin + 1);

                //пере-усреднение
                for (int j = i_dA + 1; j < jmax + 1; ++j)
                {
                    double ass_avr = 1.0 / (jmax - jmin + 1);
                    B[i_dA] += ass_avr * A[j];
                }
            }

            return B;
        }




        public static void AppendPeopleCount(int signal, int countersOut, int iInCounter, int iOutCounter)
        {
            // The true argument appends "in+out; signal; countersOut" to the file, creating it if
            // it is absent.
            System.IO.StreamWriter debugFile = new System.IO.StreamWriter("D:\\CustomersCounter\\data\\NumOfPeople.txt", true);
            debugFile.WriteLine(System.Convert.ToString(iInCounter + iOutCounter) + "; " + System.Convert.ToString(signal) + "; " + System.Convert.ToString(countersOut));
            debugFile.Close();
        }


        public static string BuildNumberedName(string filename, int N, string ext)
        {
            string result = filename;
            // N is zero-padded to six digits, so 42 gives filename + "000042" + ext. N of 100000
            // or more returns filename unchanged with no ext, and a negative N falls into the
            // first branch.
            if (N < 10)
            {
                result = filename + "00000" + System.Convert.ToString(N) + ext;
            }
            if ((N > 9) & (N < 100))
            {
                filename = filename + "0000" + System.Convert.ToString(N) + ext;
                result = filename;
            }
            if ((N > 99) & (N < 1000))
            {
                result = filename + "000" + System.Convert.ToString(N) + ext;
            }
            if ((N > 999) & (N < 10000))
            {
                result = filename + "00" + System.Convert.ToString(N) + ext;
            }
            if ((N > 9999) & (N < 100000))
            {
                result = filename + "0" + System.Convert.ToString(N) + ext;
            }
            return result;
        }


        //C# Shift 
        public static void ShiftUp<T0>(ref T0[,] source, int shift, int numRows)
        {
            // Array.Copy and Array.Clear index a 2D array as flat row-major storage. With shift
            // equal to the row length, every row moves up one and the last row is zeroed; for
            // example, a 3x4 array with shift 4 copies 8 elements from index 4 and then clears
            // indices 8 to 11.
            Array.Copy(source, shift, source, 0, shift * (numRows - 1));
            Array.Clear(source, shift * (numRows - 1), shift);
        }
    }
