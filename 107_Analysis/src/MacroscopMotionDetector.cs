/*
 * Declares part of a zone-based motion detector plugin. It holds per-element state for a grid of 9
 * by 12 pixel elements, the plugin's identity, and a way to export the background grid as an
 * image. The constructor sets base-class decoding flags and creates the two empty queues; the
 * grids and their row and column counts are filled elsewhere. GetBackgroundImage reads bgData and
 * framesSincePresence, so both must already hold AGL_MOTION_ROWS by AGL_MOTION_COLS cells.
 * Initialize hands the class's type to the host.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Analysis;

using CommonTools;
using System.Drawing.Imaging;
using System.IO;

using Common;
using Analysis.Bricks;

#region Motion detector

public partial class MacroscopMotionDetector : ZoneDetectorBase, IPlugin
{
    private const byte LOWVARCOEFF = 10;

    /// <summary>
    /// Алгоритм Agility:
    /// элемент = 9*12 пикселей
    /// </summary>
    private const float AGL_ELEMENT_WIDTH = 9;
    private const float AGL_ELEMENT_HEIGHT = 12;

    /// <summary>
    /// Grid dimensions in elements; they stay 0 until assigned, so len in GetBackgroundImage is 0
    /// before then.
    /// </summary>
    private int AGL_FRAMES_COUNT;
    private int AGL_MOTION_ROWS;
    private int AGL_MOTION_COLS;

    private bool isReady;
    private float areaThreshold;
    private int randomOffset;
    private int deviationDivisor;
    private short[] pastImage;
    private short[] presentImage;

    /// <summary>
    /// Два буфера хранения осн. состояний.
    /// </summary>
    private Queue<byte[]> bfrData;

    private Queue<byte[]> pastData;

    private float[,] thisData;

    private bool[,] motionMask;
    private bool[,] motionState;

    private byte[] MirroredAgility;
    private byte[] Agility;
    private byte[] varCoeff;

    private byte[,] bgData;
    private byte[,] variances;
    private byte[,] tmpVariances;
    private byte[] updatedMask_motion;

    private bool[,] framesSincePresence;
    private DateTime[,] timeLastMotion;
    private DateTime[,] timeInitVariance;
    private DateTime[,] timeNoMotion;

    private float[,] element_mass;
    private bool[,] running_now;
    private DateTime lastTime;

    private byte[] lumaBuffer;
    private byte[] prevLumaBuffer;
    private byte[] diffBuffer;
    private float[] elementWeights;
    private byte[] tempBuffer1;
    private byte[] tempBuffer2;
    private byte[] tempBuffer3;
    private byte[] tempBuffer4;
    private byte[] tempBuffer5;
    private byte[] tempBuffer6;

    /// <summary>
    /// These spans are static and shared by all instances: 5 s, 60 s and 1 s.
    /// </summary>
    private static TimeSpan shortPeriod = TimeSpan.FromMilliseconds(5000);
    private static TimeSpan longPeriod = TimeSpan.FromMilliseconds(60000);
    private static TimeSpan tickPeriod = TimeSpan.FromMilliseconds(1000);

    public byte[,] BackgroundPixels
    {
        get
        {
            return bgData;
        }
    }

    public bool[,] MotionMask
    {
        get
        {
            return motionMask;
        }
    }

    private bool isPresent;

    public bool IsPresent
    {
        get
        {
            return isPresent;
        }
    }

    public bool UseAreaDetection
    {
        get
        {
            return useAreaDetection;
        }

        set
        {
            useAreaDetection = value;
        }
    }

    private bool useAreaDetection;

    /// <summary>
    /// Built once, when the instance is created, so one detector's log path carries its creation
    /// time down to the second.
    /// </summary>
    private string LogName = Path.Combine(AppInfo.GetAppPath(), @"!TestMotionDetector\" + DateTime.Now.ToString("yyyy.MM.dd HH.mm.ss"));
    public float maxMotionScore = 100;
    public const int MaxQueueLength = 10;
    int randomization_level = 6;
    private int skipCounter;
    private DateTime setInitialVariancesTime = DateTime.MinValue;
    DateTime lastUpdateTime = DateTime.MinValue;

    public MacroscopMotionDetector()
        : base()
    {
        isMcMotionDetector = true;
        isFullDecode = false;
        isPresentMV = false;
        fullAnalyzeFPS = 5;
        isNeedFullDecode = false;
        bfrData = new Queue<byte[]>();
        pastData = new Queue<byte[]>();

        lastTime = DateTime.MinValue;

        // rnd.Next(6) yields 0 to 5, so each detector gets its own offset below
        // randomization_level.
        Random rnd = new Random();
        randomOffset = rnd.Next(randomization_level);
    }

    public override BackgroundImage GetBackgroundImage()
    {
        // len counts grid cells; for example, 40 columns by 30 rows gives 1200 values in each flat
        // array.
        int len = AGL_MOTION_COLS * AGL_MOTION_ROWS;
        byte[] brr = ToFlatArray<byte>(bgData, len);
        bool[] brr2 = ToFlatArray<bool>(framesSincePresence, len);

        return ZoneDetectorBase.CreateGreyBackgroundImage(AGL_MOTION_COLS, AGL_MOTION_ROWS, brr, brr2);
    }

    /// <summary>
    /// Buffer.BlockCopy counts bytes, not elements, so the element size is chosen per type. A 2D
    /// array is copied in row-major order, so the cell at row r and column c lands at r*columns+c.
    /// For any type other than float, bool or byte, size_of stays 0 and the result keeps default
    /// values. For example, 12 floats copy 48 bytes.
    /// </summary>
    T0[] ToFlatArray<T0>(T0[,] data, int len)
    {
        int size_of = 0;
        if (typeof(T0) == typeof(float))
        {
            size_of = sizeof(float);
        }

        if (typeof(T0) == typeof(bool))
        {
            size_of = sizeof(byte);
        }

        if (typeof(T0) == typeof(byte))
        {
            size_of = sizeof(byte);
        }

        T0[] arr = new T0[len];
        Buffer.BlockCopy(data, 0, arr, 0, len * size_of);
        return arr;
    }

    #region IPlugin Members

    public Guid Id
    {
        // A fixed value, so every call returns an equal Guid even though a new struct is built
        // each time.
        get { return new Guid("E867C520-AC1E-4443-AC04-781DA54104FA"); }
    }

    public string Name
    {
        get { return "Macroscop Motion Detector"; }
    }

    public string Vendor
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        // Passes the runtime type rather than this instance.
        host.RegisterMotionDetector(this.GetType());
    }

    #endregion
}

#endregion
