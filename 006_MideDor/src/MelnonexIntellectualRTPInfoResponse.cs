/*
 * Turns a text payload of '|'-terminated zone records into rectangles given as fractions, and
 * reports them through the callback passed to the constructor. A payload of exactly one zero byte
 * calls the dispose callback instead. MultiZoneInfo parses a single '-'-separated record into the
 * integers that the parser scales.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

public class RegionMapParser
{
    const int EMPTY_PACKAGE = 0;

    Action<Rect[]> _rtpInfoN;
    Action _rtpInfoDispose;

    /// <summary>
    /// Turns a pixel value into a fraction of 704, e.g. 352 becomes 0.5; the height helper below
    /// does the same with 576.
    /// </summary>
    private double scaleWidthMotionDetection(double width)
    {
        return width / (double)704.0;
    }

    private double scaleheightMotionDetection(double height)
    {
        return height / (double)576.0;
    }

    public RegionMapParser(Action<Rect[]> action, Action disposeAction)
    {
        _rtpInfoN = action;
        _rtpInfoDispose = disposeAction;
    }

    public void ParseRTPInfoResponse(Byte[] dataToParse)
    {
        // Only a one-byte payload holding 0 counts as empty; an empty array falls through and
        // produces no rectangles.
        if (dataToParse.Length == 1 && dataToParse[0] == EMPTY_PACKAGE)
        {
            _rtpInfoDispose();
            return;
        }

        String package = Encoding.ASCII.GetString(dataToParse);
        
        string[] zones = package.Split('|');

        if (zones.Length != 0)
        {
            List<Rect> ggg = new List<Rect>(zones.Length - 1);

            // Stops one short of the last split piece, which is whatever follows the final '|';
            // "a-1-2-3-4|" gives one zone, while text without any '|' gives none.
            for (int i = 0; i < zones.Length - 1; i++)
            {
                MultiZoneInfo mzInfo = new MultiZoneInfo(zones[i]);

                // Width and height are the scaled end minus the scaled start: Column 1 and
                // ColumnSpan 3 give x = 1/704 and width = 3/704.
                ggg.Add(
                    new Rect(
                        scaleWidthMotionDetection(mzInfo.Column), 
                        scaleheightMotionDetection(mzInfo.Row), 
                        scaleWidthMotionDetection(mzInfo.Column + mzInfo.ColumnSpan) - scaleWidthMotionDetection(mzInfo.Column), 
                        scaleheightMotionDetection(mzInfo.Row + mzInfo.RowSpan) - scaleheightMotionDetection(mzInfo.Row)
                        )
                    );
            }

            // The callback is skipped when no zone was parsed.
            if (ggg.Count > 0)
            {
                Rect[] zrr = new Rect[ggg.Count];
                ggg.CopyTo(zrr);

                _rtpInfoN(zrr);
            }
        }
    }
}

public class MultiZoneInfo
{
    public readonly int Column;
    public readonly int Row;
    public readonly int ColumnSpan;
    public readonly int RowSpan;
    public MultiZoneInfo(string package)
    {
        // Piece 0 is ignored; fields that are absent stay 0, and TryParse also stores 0 when a
        // piece isn't an integer.
        string[] zoneArguments = package.Split('-');

        if (zoneArguments.Length > 1)
            int.TryParse(zoneArguments[1], out Column);
        if (zoneArguments.Length > 2)
            int.TryParse(zoneArguments[2], out Row);
        if (zoneArguments.Length > 3)
            int.TryParse(zoneArguments[3], out ColumnSpan);
        if (zoneArguments.Length > 4)
            int.TryParse(zoneArguments[4], out RowSpan);
    }
}
