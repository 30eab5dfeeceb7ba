/*
 * Parses one dash-separated region record into X, Y, Width and Height, read from fields 1 to 4;
 * field 0 is ignored.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Security.Cryptography;

public class ScreenRegion2
{
    public readonly int X;
    public readonly int Y;
    public readonly int Width;
    public readonly int Height;

    public ScreenRegion2(string data)
    {
        String[] pairs = data.Split('-');
        // With fewer than five fields, or when a field fails to parse, the values stay 0.
        if (pairs.Length < 5)
        {
            return;
        }
        int.TryParse(pairs[1], out X);
        int.TryParse(pairs[2], out Y);
        int.TryParse(pairs[3], out Width);
        int.TryParse(pairs[4], out Height);
    }

}
