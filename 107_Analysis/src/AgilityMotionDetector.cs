using System;
using System.Collections.Generic;

using Gardalor.Analysis;

/// <summary>
/// The detection of the motion detector plug-in (E867C520; its fields and background export stand in
/// MacroscopMotionDetector.cs): the "Agility" algorithm over elements of 9x12 pixels. Each element's mean brightness is
/// compared with the element's learned background; an element of a zone whose brightness is further from its background
/// than the zone's noise level plus the element's learned deviation moves. Elements that do not move learn (their
/// background and deviation follow the picture, an eighth a frame); an element moving without a break for longer than
/// the long period (60 s) is taken into the background (a thing put down and left). The moving elements joined by a side
/// or a corner are one object, its pixels those of its elements inside the zone; an object narrower or lower than its
/// zone's minimum is dropped. The first frame (and the first after a change of size or a frame whose time does not move
/// forward) only learns the background. Full analysis runs at most fullAnalyzeFPS times a second: a frame sooner after
/// the last analysed one gets that one's motion.
/// </summary>
public partial class MacroscopMotionDetector
{
    /// <summary>The share of the difference the background and the deviation learn from each frame.</summary>
    private const float LearningRate = 1f / 8;

    private int frameWidth;
    private int frameHeight;

    /// <summary>The zone each element is in (the zone under its centre), -1 for none; null after the zones change.</summary>
    private int[,] elementZones;

    private MotionMap lastMotionMap;

    public override MotionMap Detect(IFrame frame)
    {
        var time = frame is ITimestampedFrame ? ((ITimestampedFrame)frame).GetTimestamp() : DateTime.Now;
        if (!isReady || frame.GetWidth() != frameWidth || frame.GetHeight() != frameHeight || time <= lastTime)
        {
            Learn(frame, time);
            return null;
        }

        if (fullAnalyzeFPS > 0 && (time - lastTime).TotalSeconds < 1.0 / fullAnalyzeFPS)
            return lastMotionMap;
        lastTime = time;

        ReadElements(frame);
        if (elementZones == null)
            elementZones = GetElementZones();

        isPresent = false;
        for (var row = 0; row < AGL_MOTION_ROWS; row++)
        {
            for (var col = 0; col < AGL_MOTION_COLS; col++)
            {
                var zone = elementZones[row, col];
                var difference = Math.Abs(thisData[row, col] - bgData[row, col]);
                var moves = zone >= 0 && difference > Zones[zone].NoiseLevel + variances[row, col];
                motionMask[row, col] = moves;
                framesSincePresence[row, col] = !moves;
                if (moves)
                {
                    isPresent = true;
                    if (!motionState[row, col])
                        timeLastMotion[row, col] = time;
                    motionState[row, col] = true;
                    if (time - timeLastMotion[row, col] > longPeriod)
                        TakeIntoBackground(row, col, time);
                }
                else
                {
                    motionState[row, col] = false;
                    timeNoMotion[row, col] = time;
                    LearnElement(row, col, difference);
                }
            }
        }

        lastMotionMap = isPresent ? BuildMotionMap() : null;
        return lastMotionMap;
    }

    public override void ReadBackgroundBytes(byte[] background, int[] mask)
    {
        for (var y = 0; y < frameHeight; y++)
        {
            var row = (int)(y / AGL_ELEMENT_HEIGHT);
            for (var x = 0; x < frameWidth; x++)
            {
                var col = (int)(x / AGL_ELEMENT_WIDTH);
                var pixel = y * frameWidth + x;
                background[3 * pixel] = background[3 * pixel + 1] = background[3 * pixel + 2] = bgData[row, col];
                mask[pixel] = framesSincePresence[row, col] ? 1 : 0;
            }
        }
    }

    protected override void OnZonesChanged()
    {
        elementZones = null;
    }

    /// <summary>Starts over on this frame: its elements are the background, nothing moves.</summary>
    private void Learn(IFrame frame, DateTime time)
    {
        frameWidth = frame.GetWidth();
        frameHeight = frame.GetHeight();
        AGL_MOTION_COLS = (int)Math.Ceiling(frameWidth / AGL_ELEMENT_WIDTH);
        AGL_MOTION_ROWS = (int)Math.Ceiling(frameHeight / AGL_ELEMENT_HEIGHT);
        AGL_FRAMES_COUNT = 0;
        thisData = new float[AGL_MOTION_ROWS, AGL_MOTION_COLS];
        element_mass = new float[AGL_MOTION_ROWS, AGL_MOTION_COLS];
        bgData = new byte[AGL_MOTION_ROWS, AGL_MOTION_COLS];
        variances = new byte[AGL_MOTION_ROWS, AGL_MOTION_COLS];
        motionMask = new bool[AGL_MOTION_ROWS, AGL_MOTION_COLS];
        motionState = new bool[AGL_MOTION_ROWS, AGL_MOTION_COLS];
        framesSincePresence = new bool[AGL_MOTION_ROWS, AGL_MOTION_COLS];
        timeLastMotion = new DateTime[AGL_MOTION_ROWS, AGL_MOTION_COLS];
        timeNoMotion = new DateTime[AGL_MOTION_ROWS, AGL_MOTION_COLS];
        elementZones = null;
        lastMotionMap = null;
        isPresent = false;

        ReadElements(frame);
        for (var row = 0; row < AGL_MOTION_ROWS; row++)
        {
            for (var col = 0; col < AGL_MOTION_COLS; col++)
            {
                bgData[row, col] = ToByte(thisData[row, col]);
                variances[row, col] = LOWVARCOEFF;
                framesSincePresence[row, col] = true;
                timeNoMotion[row, col] = time;
            }
        }
        lastTime = time;
        isReady = true;
    }

    /// <summary>The mean brightness of each element (the picture's Y plane, or its BGR turned into one).</summary>
    private void ReadElements(IFrame frame)
    {
        lumaBuffer = frame.GetYCbCrBytes() ?? FrameBufferFactory.CreateYCbCr(frame.GetBgr24Bytes(), frameWidth, frameHeight);
        Array.Clear(thisData, 0, thisData.Length);
        Array.Clear(element_mass, 0, element_mass.Length);
        for (var y = 0; y < frameHeight; y++)
        {
            var row = (int)(y / AGL_ELEMENT_HEIGHT);
            for (var x = 0; x < frameWidth; x++)
            {
                var col = (int)(x / AGL_ELEMENT_WIDTH);
                thisData[row, col] += lumaBuffer[y * frameWidth + x];
                element_mass[row, col]++;
            }
        }
        for (var row = 0; row < AGL_MOTION_ROWS; row++)
            for (var col = 0; col < AGL_MOTION_COLS; col++)
                thisData[row, col] /= element_mass[row, col];
        AGL_FRAMES_COUNT++;
    }

    private int[,] GetElementZones()
    {
        var result = new int[AGL_MOTION_ROWS, AGL_MOTION_COLS];
        foreach (var zone in Zones)
            zone.InitPixelMap(frameWidth, frameHeight);
        for (var row = 0; row < AGL_MOTION_ROWS; row++)
        {
            for (var col = 0; col < AGL_MOTION_COLS; col++)
            {
                var y = Math.Min(frameHeight - 1, (int)((row + 0.5f) * AGL_ELEMENT_HEIGHT));
                var x = Math.Min(frameWidth - 1, (int)((col + 0.5f) * AGL_ELEMENT_WIDTH));
                result[row, col] = Array.FindIndex(Zones, z => z.pixelMap[y, x] != 0);
            }
        }
        return result;
    }

    private void LearnElement(int row, int col, float difference)
    {
        bgData[row, col] = ToByte(bgData[row, col] + (thisData[row, col] - bgData[row, col]) * LearningRate);
        var variance = variances[row, col] + (difference - variances[row, col]) * LearningRate;
        variances[row, col] = ToByte(Math.Max(LOWVARCOEFF, variance));
    }

    private void TakeIntoBackground(int row, int col, DateTime time)
    {
        bgData[row, col] = ToByte(thisData[row, col]);
        timeLastMotion[row, col] = time;
    }

    /// <summary>The moving elements grouped into objects over the frame's pixels.</summary>
    private MotionMap BuildMotionMap()
    {
        var map = new short[frameHeight, frameWidth];
        var objects = new List<MotionObject>();
        var visited = new bool[AGL_MOTION_ROWS, AGL_MOTION_COLS];
        for (var row = 0; row < AGL_MOTION_ROWS; row++)
        {
            for (var col = 0; col < AGL_MOTION_COLS; col++)
            {
                if (!motionMask[row, col] || visited[row, col])
                    continue;
                var elements = CollectGroup(row, col, visited);
                var motionObject = ToMotionObject(elements);
                var zone = Zones[elementZones[row, col]];
                if (motionObject.ObjectPixelsCount == 0
                    || motionObject.ObjectWidth < zone.MinObjWidth * frameWidth
                    || motionObject.ObjectHeight < zone.MinObjHeight * frameHeight)
                    continue;
                objects.Add(motionObject);
                var number = (short)objects.Count;
                for (var i = 0; i < motionObject.ObjectPixelsCount; i++)
                    map[motionObject.motionY[i], motionObject.motionX[i]] = number;
            }
        }
        return objects.Count == 0 ? null : new MotionMap(map, objects);
    }

    private List<int[]> CollectGroup(int startRow, int startCol, bool[,] visited)
    {
        var group = new List<int[]>();
        var stack = new Stack<int[]>();
        visited[startRow, startCol] = true;
        stack.Push(new[] { startRow, startCol });
        while (stack.Count > 0)
        {
            var element = stack.Pop();
            group.Add(element);
            for (var dr = -1; dr <= 1; dr++)
            {
                for (var dc = -1; dc <= 1; dc++)
                {
                    int r = element[0] + dr, c = element[1] + dc;
                    if (r < 0 || c < 0 || r >= AGL_MOTION_ROWS || c >= AGL_MOTION_COLS || visited[r, c] || !motionMask[r, c])
                        continue;
                    visited[r, c] = true;
                    stack.Push(new[] { r, c });
                }
            }
        }
        return group;
    }

    private MotionObject ToMotionObject(List<int[]> elements)
    {
        var xs = new List<short>();
        var ys = new List<short>();
        foreach (var element in elements)
        {
            var zone = Zones[elementZones[element[0], element[1]]];
            var top = (int)(element[0] * AGL_ELEMENT_HEIGHT);
            var left = (int)(element[1] * AGL_ELEMENT_WIDTH);
            for (var y = top; y < Math.Min(frameHeight, top + (int)AGL_ELEMENT_HEIGHT); y++)
            {
                for (var x = left; x < Math.Min(frameWidth, left + (int)AGL_ELEMENT_WIDTH); x++)
                {
                    if (zone.pixelMap[y, x] == 0)
                        continue;
                    xs.Add((short)x);
                    ys.Add((short)y);
                }
            }
        }
        return new MotionObject(xs.ToArray(), ys.ToArray(), (short)frameWidth, (short)frameHeight);
    }

    private static byte ToByte(float value)
    {
        return (byte)(value < 0 ? 0 : value > 255 ? 255 : Math.Round(value));
    }
}
