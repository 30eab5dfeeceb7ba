/*
 * Turns a '|'-separated text message into System.Windows.Rect values scaled to fractions and
 * passes them to a result callback. If the message is the single byte 0, it calls a clear callback
 * instead. Each segment is parsed by ScreenRegion2.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Windows;

public class RegionUpdateParser
{
    const int STUN_PORT = 0;

    private Action<Rect[]> _resultAction;
    private Action _clearAction;

    private double _getPointXWidth(double value)
    {
        // Divides by 704, so an X of 352 becomes 0.5.
        return value / 704;
    }

    private double _getPointYWidth(double value)
    {
        // Divides by 576, so a Y of 288 becomes 0.5.
        return value / 576;
    }

    public RegionUpdateParser(Action<Rect[]> resultAction, Action clearAction)
    {
        _resultAction = resultAction;
        _clearAction = clearAction;
    }

    public void Receive(byte[] recBytes)
    {

        // A one-byte zero message means clear, and no rectangles are parsed.
        if (recBytes.Length == 1 && recBytes[0] == 0)
        {
            _clearAction();
            return;
        }
        string[] data = Encoding.ASCII.GetString(recBytes).Split('|');
        if (data.Length > 0)
        {
            var rect = new System.Collections.Generic.List<System.Windows.Rect>(data.Length - 1);
            // The last segment is skipped, so messages are expected to end with '|'. For example,
            // "a|b|" splits into three parts and two are parsed.
            for (int i = 0; i < data.Length - 1; i++)
            {
                ScreenRegion2 info = new ScreenRegion2(data[i]);
                // Width and height are the scaled end minus the scaled start. X 176 with Width 352
                // gives 0.25 and a width of 0.5.
                rect.Add(
                    new System.Windows.Rect(_getPointXWidth(info.X),
                                            _getPointYWidth(info.Y),
                                            _getPointXWidth(info.X + info.Width) - _getPointXWidth(info.X),
                                            _getPointYWidth(info.Y + info.Height) - _getPointYWidth(info.Y)
                                            )
                    );
            }
            // No result callback is made when no segment was parsed.
            if (rect.Count > 0)
            {
                _resultAction(rect.ToArray());
            }
        }
    }
}
