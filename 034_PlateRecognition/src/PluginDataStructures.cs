using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


using Gardalor.Analysis;


using System.Windows;




#region структуры и интерфейсы

/// <summary>
/// Класс с определённым порядком полей для прямой записи в массив байт.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public class IntRect
{
    /// <summary>
    /// Конструктор по умолчанию, все поля равны нулю.
    /// </summary>
    public IntRect()
    {
        X = 0;
        Y = 0;
        Width = 0;
        Height = 0;
    }

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="i">Координата X бокса.</param>
    /// <param name="j">Координата Y бокса.</param>
    /// <param name="k">Ширина бокса.</param>
    /// <param name="t">Высота бокса.</param>
    public IntRect(int i, int j, int k, int t)
    {
        X = i;
        Y = j;
        Width = k;
        Height = t;
    }

    /// <summary>
    /// These four fields are laid out in this order and must not be reordered, since the sequential
    /// layout is what lets the object be written straight into a byte array.
    /// </summary>
    public int X;
    public int Y;
    public int Width;
    public int Height;
}

/// <summary>
/// Класс со всеми данными, связанными с кадром. Вместе с регионами движения. <br/>
/// </summary>
public class MotionFrame
{
    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="timestamp">Время, в которое был захвачен кадр.</param>
    /// <param name="channelId">Идентификатор канала.</param>
    /// <param name="width">Ширина кадра.</param>
    /// <param name="height">Высота кадра.</param>
    /// <param name="imageData">Массив байт кадра.</param>
    /// <param name="motionMap">Мушн мап с кадра.</param>
    public MotionFrame(DateTime timestamp, int channelId, int width, int height, byte[] imageData, MotionMap motionMap)
    {
        // The frame keeps its own copy of the pixels, so the caller may reuse or overwrite its
        // buffer after this constructor returns; a null imageData throws here.
        byte[] temp = new byte[imageData.Length];
        Buffer.BlockCopy(imageData, 0, temp, 0, imageData.Length);

        Timestamp = timestamp;
        ChannelId = channelId;
        Width = width;
        Height = height;
        ImageData = temp;

        // With no motion map, MotionRegions stays null rather than empty, so readers must check
        // for null before iterating.
        if (motionMap != null)
        {
            // Capacity matches the object count, so the list is filled without regrowing; an empty
            // map gives an empty list, not null.
            MotionRegions = new List<Rect>(motionMap.motionObjects.Count);
            foreach (MotionObject obj in motionMap.motionObjects)
            {
                // Each region is stored in the relative form returned by GetRelativeResponse, not
                // in the pixel units of Width and Height.
                MotionRegions.Add(obj.GetRelativeResponse());
            }
        }
    }

    /// <summary>
    /// Время, в которое был захвачен текущий кадр.<br/>
    /// </summary>
    public DateTime Timestamp;
    /// <summary>
    /// Идентификатор канала.
    /// </summary>
    public int ChannelId;
    /// <summary>
    /// Ширина кадра.
    /// </summary>
    public int Width;
    /// <summary>
    /// Высота кадра.
    /// </summary>
    public int Height;
    /// <summary>
    /// Массив байт кадра.
    /// </summary>
    public byte[] ImageData;
    /// <summary>
    /// Список регионов кадра, где обнаружено движение.
    /// </summary>
    public List<Rect> MotionRegions;
}

#endregion
