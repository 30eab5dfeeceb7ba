/*
 * Holds the current frame, a region of interest and a nine-plane int buffer, which it passes to
 * FeatureSearch.Process, and then scores detector rows against that buffer. ProcessFrame must come
 * first for each frame: it grows the buffer, picks the region and calls UpdateIntegralImages.
 * Reset turns each rectangle's x, y and plane into a cached right edge and row offsets based on
 * the current integral size. ComputeDistance adds those offsets to a window position to read
 * rectangle sums. TryMatch checks rectangles against a byte mask of frame size, and
 * ValidateIntegralImage checks cell values in debug builds.
 */
using System;
using System.Diagnostics;
using System.Drawing;

// feature detector working on integral images

public class IntegralImageScanner : IFrameProcessor
{
    /// <summary>
    /// Array from the last ProcessFrame call; the reference is stored, not copied.
    /// </summary>
    byte[] pixelBuffer;
    int[] integral = null;
    /// <summary>
    /// -1 makes the first frame allocate, since any positive size exceeds it.
    /// </summary>
    int integralCapacity = -1;

    int frameWidth;
    int frameHeight;

    /// <summary>
    /// One more than the largest frame width and height seen; neither shrinks for smaller frames,
    /// so the plane layout stays that of the largest frame.
    /// </summary>
    int integralWidth;
    int integralHeight;

    int roiX;
    int roiY;
    int roiWidth;
    int roiHeight;
    int stride;
    int varianceOffset; // int offset of the variance plane in the integral buffer

    FeatureSearch search; // detector
    
    public byte[] GetPixelBuffer() { return this.pixelBuffer; }
    public int GetIntegralWidth() { return integralWidth; }
    public int GetIntegralHeight() { return integralHeight; }
    // The feature offsets cached by Reset follow the integral layout, so callers compare these sizes.
    public int ImageWidth { get { return integralWidth; } }
    public int ImageHeight { get { return integralHeight; } }

    public void ProcessFrame(byte[] pixels, int width, int height, int rowStride, IObjectList searchModel, Rectangle roi)
    {
	    // The cast throws InvalidCastException for a model that is not a FeatureSearch, and an
	    // unconfigured one is refused before any state changes.
	    search = (FeatureSearch) searchModel;

	    if (!search.IsConfigured)
  	    {
	        throw new InvalidOperationException();
	    }

	    pixelBuffer = pixels;

	    // keep sizes of detector & resize internal buffers
	    if (!(frameWidth == width && frameHeight == height))
	    {
	        frameWidth = width;
	        frameHeight = height;

	        if (frameWidth + 1 > this.integralWidth)
            {
		        integralWidth = frameWidth + 1;
	        }

	        if (frameHeight + 1 > this.integralHeight)
            {
		        integralHeight = frameHeight + 1;
            }
		
	        // Nine planes of integralWidth * integralHeight ints, the last being the variance
	        // plane; a 640x480 frame needs 9 * 641 * 481 = 2,774,889 ints.
	        int newBuffSize = 9 * integralWidth * integralHeight;

            // The array is replaced only when it must grow; a smaller frame reuses the larger one.
            if (newBuffSize > this.integralCapacity)
            {
    	        this.integral = new int[newBuffSize];
    	        this.integralCapacity = newBuffSize;
            }
		    this.varianceOffset = this.integralWidth * this.integralHeight * 8;
	    }
		
	    // An empty rectangle selects the whole frame; any other region is used as given, without
	    // clipping to the frame.
	    if (roi == Rectangle.Empty)
	    {
	        roiX = 0;
	        roiY = 0;

            roiWidth = width;
	        roiHeight = height;
	    }
	    else
	    {
	        roiX = roi.X;
	        roiY = roi.Y;
	        roiWidth = roi.Width;
	        roiHeight = roi.Height;
	    }

        stride = rowStride;

	    this.UpdateIntegralImages();
    }

    unsafe void UpdateIntegralImages()
    {
	    // integral + integralSq for sums and vars

        fixed (byte* pb = pixelBuffer)
        {
            // Pixels take three bytes each, so the region's first pixel lies roiY rows of stride
            // bytes plus roiX * 3 bytes in.
            byte* u = pb + roiY * stride + roiX * 3;
		    fixed (int* pi = integral)
		    {
			    // The integral pointer starts at the same region corner in plane 0, with
			    // integralWidth ints per row.
			    int* v = pi + roiY * integralWidth + roiX;

                // Process gets the plane size in ints and integralWidth * 4, the byte length of
                // one integral row.
                search.Process(frameWidth, frameHeight, stride, u, roiWidth, roiHeight, v, integralWidth * integralHeight, integralWidth * 4);
		    }
        }
    }

    /// <summary>
    /// Calls to this method compile away unless DEBUG is defined.
    /// </summary>
    [Conditional("DEBUG")]
    public void ValidateIntegralImage()
    {
        int frame_size = integralWidth * integralHeight;
        int g = 0;
        for (; g < 8; ++g)
        {
            // Starting one past the region's top and left keeps y - 1 and x - 1 inside the region.
            for (int y = roiY + 1; y < roiY + roiHeight; ++y)
            {
                for (int x = roiX + 1; x < roiX + roiWidth; ++x)
                {
                    int frame_shift = frame_size * g;
                    int y_shift = y * integralWidth;
                    // The four-corner difference recovers one cell's value; in planes 0 to 7 it
                    // must lie in 0 to 255, or ArgumentOutOfRangeException is thrown.
                    int c = this.integral[frame_shift + y_shift + x] + this.integral[frame_shift + y_shift - integralWidth + (x - 1)] - this.integral[frame_shift + y_shift - integralWidth + x] - this.integral[frame_shift + y_shift + (x - 1)];
                    if (c < 0 || c >= 256)
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }
        // The variance plane allows cell values up to 2047.
        g = 8;
        for (int i = roiY + 1; i < roiY + roiHeight; ++i)
        {
            for (int j = roiX + 1; j < roiX + roiWidth; ++j)
            {
                int k = this.integral[frame_size * g + i * integralWidth + j] + this.integral[frame_size * g + (i - 1) * integralWidth + (j - 1)] - this.integral[frame_size * g + (i - 1) * integralWidth + j] - this.integral[frame_size * g + i * integralWidth + (j - 1)];
                if (k < 0 || k >= 2048)
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when every rectangle it reaches lies inside the frame and covers at least
    /// one non-zero mask byte. The first rectangle that falls outside, or covers only zero bytes,
    /// ends the search with false. A stack with no rows returns true. The mask is read with
    /// frameWidth bytes per row, and bs is used unscaled.
    /// </summary>
    public bool TryMatch(byte[] mask, LayerStack attr)
    {
        bool rejected = true;
        int k = 0;
        while (rejected && k < attr.rows.Count)
        {
            int[] features = attr.rows[k++];
            int bs = features[0];
            int c = 0;
            int count = features.Length - 4;
            
            while (rejected && c < count) 
            {
                // Strict less-than means a block ending exactly on the last row or column counts
                // as outside.
                if (features[c + 5] + bs < frameHeight && features[c + 4] + bs < frameWidth)
                {
                    rejected = false;
                    int i_offset = features[c + 5] * frameWidth + features[c + 4];
                    int _y = 0;
                    while (!rejected && _y < bs)
                    {
                        for (int _x = 0; !rejected && _x < bs; ++_x)
                        {
                            rejected = mask[i_offset] > 0;
                            ++i_offset;
                        }
                        ++_y;
                        // After bs bytes, the offset skips the rest of the mask row to reach the
                        // block's next row.
                        i_offset += frameWidth - bs;
                    }
                    c += 7;
                }
                else
                {
                    rejected = false;
                }
            }
        }
        return rejected;
    }

    /// <summary>
    /// Fills indices c + 8 to c + 10 of each 7-int block with the right edge x + bs and the top and
    /// bottom row offsets inside the plane named at c + 7. These offsets depend on integralWidth
    /// and integralHeight, so Reset must run after those are final and before ComputeDistance uses
    /// them.
    /// </summary>
    public void Reset(LayerStack attr)
    {
        foreach (int[] features in attr.rows)
        {
            int bs = features[0];
            for (int c = 0; c < features.Length - 7; c += 7)
            {
                features[c + 8] = features[c + 4] + bs;
                // With integral size 641 x 481, y 20, plane 2 and bs 8, the top offset is (20 +
                // 962) * 641 = 629,462 and the bottom offset is 629,462 + 5,128 = 634,590.
                features[c + 9] = (features[c + 5] + features[c + 7] * integralHeight) * integralWidth;
                features[c + 10] = features[c + 9] + bs * integralWidth;
            }
        }
    }

    /// <summary>
    /// Scores the window whose top-left integral cell is (_x, _y). Each row yields a TanhTable
    /// entry or -1. For level 1 the result is the smallest row value, capped at 1; for other levels
    /// it is the largest, floored at -1.
    /// </summary>
    public double ComputeDistance(int _x, int _y, LayerStack attr)
    {
        double bVal = attr.level == 1 ? 1 : -1;
        int frame_vshift = _y * integralWidth + _x;

        foreach (int[] features in attr.rows)
        {
            // count is the index of the last block relative to 4, so v steps 0, 7 and so on over
            // every rectangle, and c ends as the rectangle count.
            int count = features.Length - 11;
            int c = 0;
            int id_weak_clf = features[1];
            int feature_type = features[2];
            double weakWeight = FeatureSearch.LevelWeights[features[3]];
            double val = 0.0;
            double diffVar = 0.0;
            // compute response
            for (int v = 0; v <= count; v += 7)
            {
                int x_1 = features[v + 4];
                int x_2 = features[v + 8];
                int y_fshift1 = frame_vshift + features[v + 9];
                int y_fshift2 = frame_vshift + features[v + 10];
                // Rectangle sum by four corners: bottom-right plus top-left minus bottom-left
                // minus top-right, in the plane chosen by the cached offsets.
                double summVal = integral[y_fshift2 + x_2] + integral[y_fshift1 + x_1] - integral[y_fshift2 + x_1] - integral[y_fshift1 + x_2];

                if (features[v + 6] == 0)
                {
                    val += summVal;
                }
                else
                {
                    val -= summVal;
                }
                ++c;
            }

            // Calc weak clf value for concrete feature
            // bin feature
            if (feature_type == 0)
            {
                val *= weakWeight;
                // The weighted response is divided by the classifier's step times the rectangle
                // count and taken in hundredths; any negative index gives -1 with no table lookup.
                int valI = (int)(100.0 * val / (FeatureSearch.ScaleSteps[id_weak_clf] * c));
                val = valI < 0 ? -1.0 : FeatureSearch.TanhTable[valI];
            }
            // variance + haar features
            else
            {
                for (int v = 0; v <= count; v += 7)
                {
                    // Subtracting plane * width * height removes the plane part stored in the
                    // cached offsets, so the same rectangle is read from the variance plane.
                    int yf_shift_s = varianceOffset + frame_vshift - features[v + 7] * integralWidth * integralHeight;
                    int x_1 = features[v + 4];
                    int x_2 = features[v + 8];
                    int y_fshift1 = yf_shift_s + features[v + 9];
                    int y_fshift2 = yf_shift_s + features[v + 10];
                    diffVar += integral[y_fshift2 + x_2] + integral[y_fshift1 + x_1] - integral[y_fshift2 + x_1] - integral[y_fshift1 + x_2];
                }

                // A variance sum of at least 8 * val, or below the rectangle count, scores -1;
                // this also keeps diffVar at 1 or more for the division below.
                if (diffVar >= val * 8.0 || diffVar < c)
                {
                    val = -1.0;
                }
                else
                {
                    val *= 8;
                    // Example: val 300 and diffVar 1200 give 8 * 300 / 1200 - 1 = 1; with a
                    // ScaleRatios entry of 0.25 the divisor is 1, so the index is 100.
                    int valI = (int)(100.0 * ((val / diffVar) - 1.0) / (FeatureSearch.ScaleRatios[id_weak_clf] * 8 - 1));
                    val = valI < 0 ? -1.0 : FeatureSearch.TanhTable[valI];
                }
            }
            
            bVal = attr.level == 1 ? Math.Min(bVal, val) : Math.Max(bVal, val);
        }
        return bVal;
    }
}
