/*
 * Counts line crossings frame by frame. The constructor builds a FlowCounter from the first two
 * alert points and object size, after letting optional files under the app path override the move
 * threshold and out-size scale. Each Analyze call downscales the frame, computes a flow profile
 * against the previous downscaled frame, pushes it with its timestamp, and returns the counter's
 * counts. The previous frame and a frame index are the only state kept between calls.
 */
using System;
using System.IO;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using System.Windows;

internal class LineCrossingAnalyzer
{
    /// <summary>
    /// Previous downscaled frame; null until the first Analyze.
    /// </summary>
    private ImageData m_lastBackground;
    /// <summary>
    /// Index passed to ComputeFlowProfile before it is incremented, so the first frame is 0.
    /// </summary>
    private int m_framesNumCounter;

    private readonly FlowCounter m_pcCounter;
    private const long    fPsSkip = 100;
    /// <summary>
    /// Default of 20; the constructor may replace it from the PcThreshold file.
    /// </summary>
    private readonly double MinAcceptableMoveInPixels = 20;

    public LineCrossingAnalyzer(AlertSettings alertSettings)
    {
        var peopleEnter   = alertSettings.IsFirstDirectionEnter_PeopleCounting;
        var objWidth      = alertSettings.ObjWidth_PC;
        var objHeight     = alertSettings.ObjHeight_PC;
        var outSizeScale  = alertSettings.OutSizeScale;

        var size = new Size
                       {
                           Height = objHeight,
                           Width = objWidth
                          };

        // Points must hold at least two entries.
        var loc0      = alertSettings.Points[0];
        var loc1      = alertSettings.Points[1];
        var filename = Path.Combine(AppEnvironment.Instance.AppPath, "PcThreshold");
        LoadParameterFromFile(filename, ref MinAcceptableMoveInPixels);

        // This name is resolved against AppPath, like the threshold file.
        filename = Path.Combine(AppEnvironment.Instance.AppPath, "PcOutSizeScale");
        LoadParameterFromFile(filename, ref outSizeScale);
        m_framesNumCounter = 0; 
        m_pcCounter = new FlowCounter((int) fPsSkip, loc0, loc1,size, peopleEnter, MinAcceptableMoveInPixels, outSizeScale);
    }

    /// <summary>
    /// Reads only the first line; a missing file or an empty first line leaves inputParam
    /// unchanged. Parse failures and an empty file (null line, so Parse throws) are
    /// SystemExceptions and are swallowed, keeping the prior value.
    /// </summary>
    private static void LoadParameterFromFile(string filename, ref double inputParam)
    {
        if (File.Exists(filename))
        {
            try
            {
                using (TextReader reader = new StreamReader(filename))
                {
                    String lineData = reader.ReadLine();
                    if (lineData != "")
                    {
                        inputParam = double.Parse(lineData);
                    }
                }
            }
            catch (SystemException)
            { }
        }
    }
    
    #region Handle Image
    internal PcOperatorOutput Analyze(ImageData srcImage, MotionMap motionMask, BackgroundImage background, DateTime curTimeStamp)
    { 
        ImageData resiziedImage = ImageUtils.DownscaleForAnalysis(srcImage);
        var denseBgfg = new ImageData(); 
        denseBgfg.Timestamp = resiziedImage.Timestamp;
        denseBgfg.BitPerPixel = resiziedImage.BitPerPixel;
        denseBgfg.Data = resiziedImage.Data;
        denseBgfg.Size = resiziedImage.Size;
        denseBgfg.Stride = resiziedImage.Stride;
        var bgfg = denseBgfg;

        // On the first frame the image is compared against itself.
        if (m_lastBackground == null)
            m_lastBackground = resiziedImage; // first frame

        var frame = m_pcCounter.ComputeFlowProfile(bgfg, m_lastBackground, m_framesNumCounter, background);
        m_framesNumCounter++;
        m_pcCounter.PushFrame(frame, curTimeStamp, resiziedImage);
        var output = m_pcCounter.GetCounts();
        // This frame becomes the comparison frame for the next call.
        m_lastBackground = bgfg;

        return output;
    }
    #endregion

}
