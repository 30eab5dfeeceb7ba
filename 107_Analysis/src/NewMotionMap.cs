/*
 * Refines per-object motion masks held in a MotionMap: it fills background holes enclosed by each
 * labelled object, closes gaps between an object's pixels along rows and columns, and rebuilds an
 * object from the colour clusters that best match its area and vertical centre.
 * FillMotionObjectHoles walks every object, flood-fills the background from a frame around its
 * bounding box, turns unreached background into object pixels, rebuilds the MotionObject from the
 * label map and then hands it to FilterArtefactsMotionZone for a second, scan-line based fill.
 * NewMapper does a related row-and-column gap fill directly on a flat label buffer, using a
 * caller-owned counter buffer that it leaves zeroed. RefineMotionObject turns an object into a
 * byte region, lets FindBestRegion and findit pick colour clusters, and replaces the object with
 * the chosen pixels. The mask helpers and getInnerObject work on [x, y] byte grids, while the
 * label map is indexed [y, x].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Analysis;
using Gardalor.Analysis.MotionObjectController;
using Macroscop;
using System.Drawing;

public class MotionMapRefiner
{

    /// <summary>
    /// Labels must be 1-based object numbers, so label i in motionObjectMap belongs to
    /// motionObjects[i - 1]. The map is changed in place, and argb is read and written as three
    /// bytes per pixel in rows imageWidth pixels long. Each object is replaced by a new
    /// MotionObject built from its filled pixels.
    /// </summary>
    public static void FillMotionObjectHoles(MotionMap mapper, byte[] argb)
    {
        // Any exception is logged and ends the whole pass, so objects after the failing one keep
        // their old pixels and the map may be left holding negative working values.
        try
        {
            List<MotionObject> objects = mapper.motionObjects;

            // Width and height are narrowed to short, so the coordinates assume an image no larger
            // than 32767 pixels on either side.
            short imageWidth = (short)mapper.Width;
            short imageHeight = (short)mapper.Height;

            // The count is read once, before any object is replaced.
            int objectCount = mapper.MotionObjectsCount;

            for (short i = 1; i <= objectCount; i++)
            {
                // The search box is the object's bounding box grown by one pixel and clamped to
                // the image, so away from the image edges the frame lies outside the object and
                // gives the flood fill a background start. Example: MinX 0 and MaxX 9 in a 20-wide
                // image give xMin 0 and xMax 10.
                short yMin = (short)Math.Max(0, mapper.motionObjects[i - 1].MinY - 1);
                short xMin = (short)Math.Max(0, mapper.motionObjects[i - 1].MinX - 1);
                short yMax = (short)Math.Min(imageHeight - 1, mapper.motionObjects[i - 1].MaxY + 1);
                short xMax = (short)Math.Min(imageWidth - 1, mapper.motionObjects[i - 1].MaxX + 1);

                short[,] labelMap = mapper.motionObjectMap;

                // Used as a FIFO: points are added at the end and removed from the front, giving a
                // breadth-first flood fill bounded by the box.
                LinkedList<Point> queue = new LinkedList<Point>();

                //обработка рамки
                for (int y = yMin; y <= yMax; y++)
                {
                    // Working codes used until the restore pass: -1 is background reached from the
                    // frame, -2 is a pixel of object i touched from outside, -3 marks those edge
                    // pixels after colour repair, and any other positive label v is stored as -v -
                    // 3 (label 4 becomes -7), which keeps it apart from -1 to -3 and lets it be
                    // restored.
                    if (labelMap[y, xMin] != i)
                    {
                        queue.AddLast(new Point(xMin, y));
                        if (labelMap[y, xMin] == 0)
                        {
                            //если ранее 0 то 0 с пометкой о полученном перепаде
                            labelMap[y, xMin] = -1;
                        }
                        else
                        {
                            //если что либо другое то переводим это в отрицательное начение
                            labelMap[y, xMin] = (short)(-labelMap[y, xMin] - 3);
                        }
                    }

                    if (labelMap[y, xMax] != i)
                    {
                        queue.AddLast(new Point(xMax, y));
                        if (labelMap[y, xMax] == 0)
                        {
                            //если ранее 0 то 0 с пометкой о полученном перепаде
                            labelMap[y, xMax] = -1;
                        }
                        else
                        {
                            //если что либо другое то переводим это в отрицательное начение
                            labelMap[y, xMax] = (short)(-labelMap[y, xMax] - 3);
                        }
                    }
                }
                // The top and bottom rows skip the two corner columns, which the column loop above
                // already handled, so each corner is queued once.
                for (int x = xMin + 1; x < xMax; x++)
                {
                    if (labelMap[yMin, x] != i)
                    {
                        queue.AddLast(new Point(x, yMin));
                        if (labelMap[yMin, x] == 0)
                        {
                            //если ранее 0 то 0 с пометкой о полученном перепаде
                            labelMap[yMin, x] = -1;
                        }
                        else
                        {
                            //если что либо другое то переводим это в отрицательное начение
                            labelMap[yMin, x] = (short)(-labelMap[yMin, x] - 3);
                        }
                    }

                    if (labelMap[yMax, x] != i)
                    {
                        queue.AddLast(new Point(x, yMax));
                        if (labelMap[yMax, x] == 0)
                        {
                            //если ранее 0 то 0 с пометкой о полученном перепаде
                            labelMap[yMax, x] = -1;
                        }
                        else
                        {
                            //если что либо другое то переводим это в отрицательное начение
                            labelMap[yMax, x] = (short)(-labelMap[yMax, x] - 3);
                        }
                    }
                }

                // Each dequeued point spreads to its four neighbours inside the box. Only
                // neighbours that are not object i and are still non-negative, meaning not yet
                // visited, are queued, so the fill passes around object i but through the pixels
                // of other objects.
                while (queue.Count != 0)
                {
                    int x = queue.First.Value.X;
                    int y = queue.First.Value.Y;
                    if (y > yMin && labelMap[y - 1, x] != i && labelMap[y - 1, x] >= 0)
                    {
                        queue.AddLast(new Point(x, y - 1));
                        if (labelMap[y - 1, x] == 0)
                        {
                            //если ранее 0 то 0 с пометкой о полученном перепаде
                            labelMap[y - 1, x] = -1;
                        }
                        else
                        {
                            //если что либо другое то переводим это в отрицательное начение
                            labelMap[y - 1, x] = (short)(-labelMap[y - 1, x] - 3);
                        }
                    }
                    if (y < yMax && labelMap[y + 1, x] != i && labelMap[y + 1, x] >= 0)
                    {
                        queue.AddLast(new Point(x, y + 1));
                        if (labelMap[y + 1, x] == 0)
                        {
                            //если ранее 0 то 0 с пометкой о полученном перепаде
                            labelMap[y + 1, x] = -1;
                        }
                        else
                        {
                            //если что либо другое то переводим это в отрицательное начение
                            labelMap[y + 1, x] = (short)(-labelMap[y + 1, x] - 3);
                        }
                    }
                    if (x > xMin && labelMap[y, x - 1] != i && labelMap[y, x - 1] >= 0)
                    {
                        queue.AddLast(new Point(x - 1, y));
                        if (labelMap[y, x - 1] == 0)
                        {
                            //если ранее 0 то 0 с пометкой о полученном перепаде
                            labelMap[y, x - 1] = -1;
                        }
                        else
                        {
                            //если что либо другое то переводим это в отрицательное начение
                            labelMap[y, x - 1] = (short)(-labelMap[y, x - 1] - 3);
                        }
                    }
                    if (x < xMax && labelMap[y, x + 1] != i && labelMap[y, x + 1] >= 0)
                    {
                        queue.AddLast(new Point(x + 1, y));
                        if (labelMap[y, x + 1] == 0)
                        {
                            //если ранее 0 то 0 с пометкой о полученном перепаде
                            labelMap[y, x + 1] = -1;
                        }
                        else
                        {
                            //если что либо другое то переводим это в отрицательное начение
                            labelMap[y, x + 1] = (short)(-labelMap[y, x + 1] - 3);
                        }
                    }

                    // Pixels of object i next to the outside region become -2 instead of being
                    // queued, so the fill stops at the object's outer edge and records which
                    // object pixels face the outside.
                    if (y > yMin && labelMap[y - 1, x] == i)
                    {
                        labelMap[y - 1, x] = -2;
                    }
                    if (y < yMax && labelMap[y + 1, x] == i)
                    {
                        labelMap[y + 1, x] = -2;
                    }
                    if (x > xMin && labelMap[y, x - 1] == i)
                    {
                        labelMap[y, x - 1] = -2;
                    }
                    if (x < xMax && labelMap[y, x + 1] == i)
                    {
                        labelMap[y, x + 1] = -2;
                    }
                    // The point is removed only after its neighbours are handled, because First is
                    // read at the top of each iteration.
                    queue.RemoveFirst();
                }

                //заполняем внтренность объекта
                for (int y = yMin; y <= yMax; y++)
                {
                    // InnerType holds the value of the previous pixel in the row and is reset for
                    // every row, so a fill never carries over from the row above.
                    short InnerType = 0;
                    for (int x = xMin; x <= xMax; x++)
                    {
                        //если мы зашли внутрь объекта
                        if (InnerType == i || InnerType == -2)
                        {
                            //если pix не имеет значения то присваеваем его к объекту
                            if (labelMap[y, x] == 0)
                            {
                                // Zeros left here were never reached by the flood from the frame,
                                // so they are enclosed. A zero right after an object pixel joins
                                // the object, and because InnerType then becomes i, the rest of
                                // that zero run follows. Zeros that follow a pixel of another
                                // object stay 0.
                                labelMap[y, x] = i;
                            }
                        }
                        InnerType = labelMap[y, x];
                    }
                }

                //преобразуем параметры ребра объекта обратно в положительные значения
                for (int y = yMin; y <= yMax; y++)
                {
                    for (int x = xMin; x <= xMax; x++)
                    {
                        if (labelMap[y, x] == -1)
                        {
                            // Outside background goes back to 0, and other objects' labels are
                            // restored by the same -v - 3 mapping, which is its own inverse: -7
                            // gives 7 - 3 = 4.
                            labelMap[y, x] = 0;
                        }
                        else if (labelMap[y, x] < -3)
                        {
                            labelMap[y, x] = (short)(-labelMap[y, x] - 3);
                        }
                        else if (labelMap[y, x] == -2)
                        {
                            // An outer edge pixel takes the colour of the first orthogonal
                            // neighbour, checked left, up, down, right, that still carries label i
                            // and lies strictly inside the box. Neighbours already turned into -3
                            // earlier in this scan no longer match.
                            bool finded = false;
                            for (int i1 = -1; i1 <= 1 && !finded; i1++)
                                for (int i2 = -1; i2 <= 1 && !finded; i2++)
                                    if (i1 * i2 == 0 && i1 != i2 && y + i2 > yMin && y + i2 < yMax && x + i1 > xMin && x + i1 < xMax && labelMap[y + i2, x + i1] == i)
                                    {
                                        // These are byte offsets into argb for this pixel and its
                                        // neighbour, at three bytes per pixel in row-major order.
                                        // For example, y 2 and x 5 in a 100-wide image give (200 +
                                        // 5) * 3 = 615.
                                        int x1 = ((y * imageWidth) + x) * 3;
                                        int x2 = (((y + i2) * imageWidth) + (x + i1)) * 3;
                                        argb[x1] = argb[x2];
                                        argb[x1 + 1] = argb[x2 + 1];
                                        argb[x1 + 2] = argb[x2 + 2];
                                        finded = true;
                                    }

                            // The -3 keeps the pixel apart from label i until the scan is done, so
                            // a later edge pixel never copies colour from an edge pixel repaired
                            // just before it.
                            labelMap[y, x] = -3;
                        }
                    }
                }

                // The count sizes the coordinate arrays exactly, so this scan and the next must
                // use the same box and the same test for label i.
                int motionPixelsCount = 0;
                //переводим значения новых пикселей и устанавливаем количество пикслов объекта
                for (int y = yMin; y <= yMax; y++)
                {
                    for (int x = xMin; x <= xMax; x++)
                    {
                        if (labelMap[y, x] == -3)
                        {
                            labelMap[y, x] = i;
                            motionPixelsCount++;
                        }
                        else if (labelMap[y, x] == i)
                        {
                            motionPixelsCount++;
                        }
                    }
                }


                //формируем координаты пикселей и заносим в объект
                short[] pixelsX = new short[motionPixelsCount];
                short[] pixelsY = new short[motionPixelsCount];

                int index = 0;
                // Coordinates are collected row by row, left to right.
                for (short y = yMin; y <= yMax; y++)
                {
                    for (short x = xMin; x <= xMax; x++)
                    {
                        if (labelMap[y, x] == i)
                        {
                            pixelsX[index] = x;
                            pixelsY[index] = y;
                            index++;
                        }
                    }
                }

                // The rebuilt object replaces the old entry in the list taken from
                // mapper.motionObjects. FilterArtefactsMotionZone then reads the object's bounds
                // and pixels by its zero-based index.
                objects[i - 1] = new MotionObject(pixelsX, pixelsY, imageWidth, imageHeight);

                FilterArtefactsMotionZone(mapper, (short)(i - 1));
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "Ошибка заполнения пустот маски движения");
        }
    }

    //Функция заполняет пустоты на предлагаемых артефактах, путем нахождения границ предлагаемого
    private static void FilterArtefactsMotionZone(MotionMap mapper, short objectNumber)
    {
        // Works only inside the object's own bounding box. The four grids are indexed [x - minX, y
        // - minY] and start with 1 on every object pixel.
        int minX = mapper.motionObjects[objectNumber].MinX;
        int maxX = mapper.motionObjects[objectNumber].MaxX;
        int minY = mapper.motionObjects[objectNumber].MinY;
        int maxY = mapper.motionObjects[objectNumber].MaxY;

        int regionWidth = maxX - minX + 1;
        int regionHeight = maxY - minY + 1;

        byte[,] left = new byte[regionWidth, regionHeight];
        byte[,] right = new byte[regionWidth, regionHeight];
        byte[,] down = new byte[regionWidth, regionHeight];
        byte[,] up = new byte[regionWidth, regionHeight];

        // Each object pixel is assumed to lie within MinX..MaxX and MinY..MaxY; otherwise the grid
        // index goes out of range.
        for (int j = 0; j < mapper.motionObjects[objectNumber].ObjectPixelsCount; j++)
        {
            int xMat = mapper.motionObjects[objectNumber].motionX[j] - minX;
            int yMat = mapper.motionObjects[objectNumber].motionY[j] - minY;
            down[xMat, yMat] = right[xMat, yMat] = left[xMat, yMat] = up[xMat, yMat] = (byte)1;
        }

        //Заливка рамкой объect регион
        for (int x = 0; x < regionWidth; x++)
        {
            // Each scan paints 2 from one side of the box up to the first object pixel: per column
            // from the top into left and from the bottom into right, and per row from the left
            // into up and from the right into down. A column or row with no object pixel is
            // painted from end to end.
            for (int y = 0; y < regionHeight; y++)
            {
                if (left[x, y] == 1)
                    break;

                left[x, y] = 2;
            }

            for (int y = regionHeight - 1; y >= 0; y--)
            {
                if (right[x, y] == 1)
                    break;

                right[x, y] = 2;
            }
        }

        for (int y = 0; y < regionHeight; y++)
        {
            for (int x = 0; x < regionWidth; x++)
            {
                if (up[x, y] == 1)
                    break;

                up[x, y] = 2;
            }

            for (int x = regionWidth - 1; x >= 0; x--)
            {
                if (down[x, y] == 1)
                    break;

                down[x, y] = 2;
            }
        }

        //Формирование нового массива для объекта
        List<short> xCoords = new List<short>();
        List<short> yCoords = new List<short>();
        for (int x = minX; x <= maxX; x++)
        {
            for (int y = minY; y <= maxY; y++)
            {
                // A pixel still 0 in all four grids has object pixels above, below, left and right
                // of it in its own column and row, so it counts as enclosed. Object pixels are 1
                // in the grids and pixels of other objects fail the map test, so only background
                // joins the object. Example: in a ring one pixel wide, the centre stays 0 in all
                // four grids.
                if (up[x - minX, y - minY] == 0 && down[x - minX, y - minY] == 0 && right[x - minX, y - minY] == 0 && left[x - minX, y - minY] == 0 && mapper.motionObjectMap[y, x] == 0)
                {
                    // The label is the one-based object number, which matches the labelling of the
                    // map.
                    mapper.motionObjectMap[y, x] = (short)(objectNumber + 1);
                    xCoords.Add((short)x);
                    yCoords.Add((short)y);
                }
            }
        }
        // New pixels are appended to the existing object; when none are found, empty arrays are
        // passed.
        mapper.motionObjects[objectNumber].AddMotionPixels(xCoords.ToArray(), yCoords.ToArray());
    }

    /// <summary>
    /// Returns 1 for each pixel that either is a region pixel (value 1) or has a region pixel
    /// somewhere above, below, left and right of it on its own column and row. Both region and the
    /// result are indexed [x, y], and any region value other than 1 counts as empty.
    /// </summary>
    public static byte[,] ComputeEnclosedMask(byte[,] region, int width, int height)
    {
        //поиск передела объекта
        byte[,] left = new byte[width, height];
        byte[,] right = new byte[width, height];
        byte[,] down = new byte[width, height];
        byte[,] up = new byte[width, height];
        byte[,] result = new byte[width, height];
        //сверху вниз
        for (int x = 0; x < width; x++)
        {
            // Each scan marks 2 from one border up to the first region pixel, which is left
            // unmarked. A line without any region pixel is marked in full in both directions.
            for (int y = 0; y < height; y++)
            {
                if (region[x, y] == 1)
                    break;

                down[x, y] = 2;
            }

            for (int y = height - 1; y >= 0; y--)
            {
                if (region[x, y] == 1)
                    break;

                up[x, y] = 2;
            }
        }

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (region[x, y] == 1)
                    break;

                right[x, y] = 2;
            }

            for (int x = width - 1; x >= 0; x--)
            {
                if (region[x, y] == 1)
                    break;

                left[x, y] = 2;
            }
        }

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // A sum of 0 means no scan from any of the four borders reached the pixel.
                if ((left[x, y] + right[x, y] + down[x, y] + up[x, y]) == 0)
                {
                    result[x, y] = 1;
                }
            }
        }
        return result;
    }


    /// <summary>
    /// Runs the same four border scans as ComputeEnclosedMask but keeps a pixel when at most one
    /// direction is open, so a kept pixel needs region pixels on at least three of its four sides.
    /// </summary>
    public static byte[,] ComputeNearEnclosedMask(byte[,] region, int width, int height)
    {
        //поиск передела объекта
        byte[,] left = new byte[width, height];
        byte[,] right = new byte[width, height];
        byte[,] down = new byte[width, height];
        byte[,] up = new byte[width, height];
        byte[,] result = new byte[width, height];
        //сверху вниз
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                if (region[x, y] == 1)
                    break;

                down[x, y] = 2;
            }

            for (int y = height - 1; y >= 0; y--)
            {
                if (region[x, y] == 1)
                    break;

                up[x, y] = 2;
            }
        }

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (region[x, y] == 1)
                    break;

                right[x, y] = 2;
            }

            for (int x = width - 1; x >= 0; x--)
            {
                if (region[x, y] == 1)
                    break;

                left[x, y] = 2;
            }
        }

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // Each open direction adds 2, so a limit of 2 allows one. Example: a pixel in a
                // notch open only to the top has down set to 2, sums to 2 and is kept.
                if ((left[x, y] + right[x, y] + down[x, y] + up[x, y]) <= 2)
                {
                    result[x, y] = 1;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Works on a flat row-major label buffer with mapper.Width pixels per row, where label i
    /// belongs to motionObjects[i - 1]. Each object's rectangle from GetRect is scanned with Right
    /// and Bottom as exclusive limits, so the rectangle must lie within the image.
    /// </summary>
    unsafe protected void NewMapper(MotionMap mapper, short* motionChanneBit, ref byte[] tempbyte)
    {
        short x, y, xstart, xend, ystart, yend;
        System.Windows.Rect motionRect = new System.Windows.Rect();
        List<MotionObject> tempMotionObjectStructure = mapper.motionObjects;
        int j = 0;

        int widthOffset = 0;

        // tempbyte is a per-pixel counter that the caller keeps between calls and that is
        // reallocated only when it is missing or the wrong size. The method relies on it being
        // zero inside each rectangle on entry, and the final pass for every object restores that.
        if (tempbyte == null || tempbyte.Length != mapper.Width * mapper.Height)
            tempbyte = new byte[mapper.Width * mapper.Height];

        List<short> motionX = new List<short>();
        List<short> motionY = new List<short>();


        unsafe
        {
            // Pinning lets the counter be addressed by the same index j as the label buffer for
            // the length of the loop.
            fixed (byte* tempBytes = &(tempbyte[0]))
            {
                int objectCount = mapper.MotionObjectsCount;

                // Objects are processed in order, and pixels set to i for one object are seen as
                // label i by the scans of later objects.
                for (short i = 1; i <= objectCount; i++)
                {
                    motionX.Clear();
                    motionY.Clear();

                    //Получение объектов в слоях и объединение объектов в один массив
                    motionRect = tempMotionObjectStructure[i - 1].GetRect();


                    short top = (short)motionRect.Top;
                    short bottom = (short)motionRect.Bottom;
                    short left = (short)motionRect.Left;
                    short right = (short)motionRect.Right;


                    //pl - горизонотальный подъем
                    y = top;
                    widthOffset = y * mapper.Width;
                    while (y < bottom)
                    {
                        // The first scan leaves xstart at the rightmost pixel of label i in the
                        // row and the second leaves xend at the leftmost, because each keeps
                        // overwriting its value. Both stay -1 when the row has no pixel of i.
                        xstart = -1;
                        x = left;
                        j = widthOffset + x;
                        while (x < right)
                        {
                            //ищем правую границу объекта по i
                            if (motionChanneBit[j] == i)
                                xstart = x;

                            x++;
                            j++;
                        }

                        xend = -1;
                        x = (short)(right - 1);
                        j = widthOffset + x;
                        while (x >= left)
                        {
                            //ищем левую границу объекта по i
                            if (motionChanneBit[j] == i)
                                xend = x;

                            x--;
                            j--;
                        }

                        // Every pixel between the leftmost and rightmost object pixels that is not
                        // i gets one vote, and a second vote when both its left and right
                        // neighbours are i. A one-pixel gap such as i 0 i therefore reaches 2 on
                        // the row pass alone.
                        if (xstart != -1 && xend != -1)
                        {
                            x = xend;
                            j = widthOffset + x;
                            while (x <= xstart)
                            {
                                if (motionChanneBit[j] != i)
                                {
                                    tempBytes[j]++;
                                    // The range test keeps j - 1 and j + 1 inside the span of the
                                    // row being scanned.
                                    if ((x - 1 >= xend) && (x + 1 <= xstart))
                                        if ((motionChanneBit[j - 1] == i) && (motionChanneBit[j + 1] == i))
                                            tempBytes[j]++;
                                }
                                x++;
                                j++;
                            }
                        }

                        y++;
                        widthOffset += mapper.Width;
                    }


                    // The column pass repeats the same voting vertically, so a pixel lying between
                    // object pixels in both its row and its column also reaches 2.
                    x = left;
                    //pl - вертикальный подъем
                    while (x < right)
                    {
                        ystart = -1;
                        y = top;
                        j = mapper.Width * y + x;
                        while (y < bottom)
                        {
                            //ищем нижнюю границу объекта по i
                            if (motionChanneBit[j] == i)
                                ystart = y;

                            y++;
                            j += mapper.Width;
                        }

                        yend = -1;
                        y = (short)(bottom - 1);
                        j = mapper.Width * y + x;
                        while (y >= top)
                        {
                            //ищем верхнюю границу объекта по i
                            if (motionChanneBit[j] == i)
                                yend = y;

                            y--;
                            j -= mapper.Width;
                        }

                        if (ystart != -1 && yend != -1)
                        {
                            y = yend;
                            j = mapper.Width * y + x;
                            while (y <= ystart)
                            {
                                if (motionChanneBit[j] != i)
                                {
                                    tempBytes[j]++;
                                    // Here the neighbours are one row up and one row down,
                                    // mapper.Width entries away.
                                    if ((y - 1 >= yend) && (y + 1 <= ystart))
                                        if ((motionChanneBit[j - mapper.Width] == i) && (motionChanneBit[j + mapper.Width] == i))
                                            tempBytes[j]++;
                                }
                                y++;
                                j += mapper.Width;
                            }
                        }

                        x++;
                    }

                    //pl - убираем лишпние пиксели
                    //y перебор по всей высоте зоны
                    y = top;
                    widthOffset = y * mapper.Width;
                    while (y < bottom)
                    {
                        //x перебор по всей ширине зоны
                        x = left;
                        j = widthOffset + x;
                        while (x < right)
                        {
                            // Pixels with at least two votes join object i, including pixels that
                            // carried another label, and are recorded for the object.
                            if (tempBytes[j] >= 2)
                            {
                                if (motionChanneBit[j] != i)
                                {
                                    motionChanneBit[j] = i;
                                    motionX.Add(x);
                                    motionY.Add(y);
                                }
                            }
                            // The counter is cleared for every pixel of the rectangle, not only
                            // for filled ones, so the buffer is zero again for the next object and
                            // the next call.
                            tempBytes[j] = 0;
                            x++;
                            j++;
                        }
                        y++;
                        widthOffset += mapper.Width;
                    }
                    // Only the added pixels are appended, and the label buffer already holds them.
                    tempMotionObjectStructure[i - 1].AddMotionPixels(motionX.ToArray(), motionY.ToArray());
                }
            }
        }
    }

    /// <summary>
    /// Returns 1 after replacing region with the clusters chosen by findit, or -1 when findit
    /// reports status 1 or 2, in which case region is left as it was. Values above 0 mark object
    /// pixels for the bounds and centre, but clusters are kept only by pixels equal to 1.
    /// </summary>
    public static short FindBestRegion(byte[] picture, ref byte[,] region, short regionWidth, short regionHeight, int min_common_line, System.Windows.Rect r, string videoFileName = "", string mapperLog = "")
    {
        //эт. 1
        //Предварительная фильтрация
        double comr = 0;	//сумма координат строк, в которых расположено тело объекта
        int cou = 0;	//сумма пикселов в объекте
        short min_x = regionWidth, newmin_y = regionHeight, max_x = 0, newmax_y = 0;	//границы объекта
        for (short i = 0; i < regionWidth; i++)	//Первый проход ищем точки попавшие в регион объекта и сумму всех координат y этих точек, а так же количество точек региона объекта
        {
            for (short j = 0; j < regionHeight; j++)
            {
                if (region[i, j] > 0)
                {
                    if (i < min_x)
                    {
                        min_x = i;
                    }
                    if (i > max_x)
                    {
                        max_x = i;
                    }


                    if (j < newmin_y)
                    {
                        newmin_y = j;
                    }
                    if (j > newmax_y)
                    {
                        newmax_y = j;
                    }

                    comr += j;
                    cou++;
                }

            }
        }
        // If region has no pixel above 0, cou is 0 and comr becomes NaN from the double division.
        comr /= cou;

        //Вычесляем размер новой рамки
        short old_min_y = newmin_y;
        // The unexpanded row limits are kept because findit measures the centre deviation against
        // this height.
        short old_max_y = newmax_y;
        short width_n = (short)(max_x - min_x + 1);
        short height_n = (short)(newmax_y - newmin_y + 1);

        // The box is widened by a third of its size on each side, using integer division, and
        // clamped to the grid. Example: columns 10 to 39 are 30 wide, so the box grows by 10 to
        // columns 0 to 49.
        min_x = (short)Math.Max(0, min_x - width_n / 3);
        newmin_y = (short)Math.Max(0, newmin_y - height_n / 3);
        max_x = (short)Math.Min(regionWidth - 1, max_x + width_n / 3);
        newmax_y = (short)Math.Min(regionHeight - 1, newmax_y + height_n / 3);

        //Создаем зону
        byte[,] newRegion = new byte[regionWidth, regionHeight];
        // newRegion is a filled rectangle used as the search area for colour clustering.
        for (int j = newmin_y; j <= newmax_y; j++)
        {
            for (int i = min_x; i <= max_x; i++)
            {
                newRegion[i, j] = 1;
            }
        }

        //Выделяем цветовые кластеры в объекте и сохраняем
        List<ColorCluster> ccs = ColorClusterer3.DetectColorClusters(picture, newRegion, min_common_line, regionWidth, regionHeight, 1, r);

        byte[,] region1 = new byte[regionWidth, regionHeight];

        //Заново фильтруем кластеры
        List<ScoredCluster> clsta = new List<ScoredCluster>();
        // Only the part of each cluster that lies in the original region is kept. A cluster
        // survives when that part is non-empty and above 20 percent of the cluster, and that
        // fraction becomes its score. Example: 30 of 120 pixels inside gives a score of 0.25, so
        // the cluster is kept.
        foreach (ColorCluster ccn in ccs)
        {
            List<PixelPoint> cc = new List<PixelPoint>();
            foreach (PixelPoint p in ccn.clpix)
            {
                if (region[p.x, p.y] == 1)
                {
                    cc.Add(p);
                }
            }

            if (cc.Count != 0 && (double)cc.Count / (double)ccn.clpix.Count > 0.2)
            {
                ScoredCluster pr = new ScoredCluster(cc, (double)cc.Count / (double)ccn.clpix.Count);
                clsta.Add(pr);
            }
        }

        // Clusters are passed best score first, together with the mean row and pixel count of the
        // original region. The height is measured as max minus min row, so a three-row object
        // gives 2.
        byte status = findit(clsta.OrderByDescending(cl => cl.Score).ToArray(), comr, cou, (short)(old_max_y - old_min_y), ref region1);

        // A status of 0 or 3 from findit both lead to region being replaced with the chosen
        // pixels.
        switch (status)
        {
            case 1:
                return -1;
            case 2:
                return -1;
        }
        region = region1;
        return 1;

    }

    /// <summary>
    /// Marks the chosen cluster pixels in region. Returns 2 when their mean row stays more than 10
    /// percent of height_n away from comr, 3 when they cover more than 90 percent of cou, and 0
    /// otherwise.
    /// </summary>
    private static byte findit(ScoredCluster[] clsta, double comr, int cou, short height_n, ref byte[,] region)
    {
        double res = 0;
        int j = 0;
        int dobav = 0;
        double dobavcomr = 0;
        // Clusters are taken in order until their sizes add up to at least 69 percent of cou.
        // Example: with cou 100 and clusters of 40, 30 and 20 pixels, the first two are taken
        // (0.4, then 0.7) and j stops at 2.
        for (; j < clsta.Length && res < 0.69; j++)
        {
            foreach (PixelPoint p in clsta[j].Pixels)
            {
                region[p.x, p.y] = 1;
                dobavcomr += p.y;
            }
            res += (double)clsta[j].Pixels.Count / (double)cou;
            dobav += clsta[j].Pixels.Count;
        }
        // With no cluster taken, dobav is 0 and the mean is NaN, so this test is false and the
        // method returns 0 with region unchanged.
        if (Math.Abs(dobavcomr / dobav - comr) / height_n > .1)
        {

            // comrs and coses are trial totals: each further cluster is added to them and kept in
            // region only if it brings the mean row closer to comr. Otherwise it is undone by
            // resetting the totals to the committed values.
            double comrs = dobavcomr;
            int coses = dobav;
            double diff = Math.Abs(dobavcomr / dobav - comr);
            // The search stops as soon as the deviation is within 10 percent of height_n or the
            // clusters run out.
            for (; j < clsta.Length && diff / height_n > .1; j++)
            {
                foreach (PixelPoint p in clsta[j].Pixels)
                {
                    comrs += p.y;
                }

                coses += clsta[j].Pixels.Count;

                if (Math.Abs(comrs / coses - comr) < diff)
                {
                    foreach (PixelPoint p in clsta[j].Pixels)
                    {
                        region[p.x, p.y] = 1;
                    }
                    dobavcomr = comrs;
                    dobav = coses;
                    diff = Math.Abs(dobavcomr / dobav - comr);
                }
                else
                {
                    comrs = dobavcomr;
                    coses = dobav;
                }
            }
            if (diff / height_n > 0.1)
            {
                return 2;
            }
        }
        // Coverage counts all committed pixels, including clusters added by the centre correction.
        if ((double)dobav / cou > 0.90)
        {
            return 3;
        }
        return 0;
    }




    /// <summary>
    /// Differs from findit only in the first loop: it takes every leading cluster scored above 0.75
    /// and then keeps adding clusters until coverage reaches 50 percent. With clusters sorted by
    /// score, once one scores 0.75 or less the score test fails for all that follow.
    /// </summary>
    private static byte findit1(ScoredCluster[] clsta, double comr, int cou, short height_n, ref byte[,] region)
    {

        double res = 0;
        int j = 0;
        int dobav = 0;
        double dobavcomr = 0;

        for (; j < clsta.Length && (clsta[j].Score > 0.75 || res < 0.5); j++)
        {
            foreach (PixelPoint p in clsta[j].Pixels)
            {
                region[p.x, p.y] = 1;
                dobavcomr += p.y;
            }
            res += (double)clsta[j].Pixels.Count / (double)cou;
            dobav += clsta[j].Pixels.Count;
        }
        if (Math.Abs(dobavcomr / dobav - comr) / height_n > .1)
        {

            double comrs = dobavcomr;
            int coses = dobav;
            double diff = Math.Abs(dobavcomr / dobav - comr);
            for (; j < clsta.Length && diff / height_n > .1; j++)
            {
                foreach (PixelPoint p in clsta[j].Pixels)
                {
                    comrs += p.y;
                }

                coses += clsta[j].Pixels.Count;

                if (Math.Abs(comrs / coses - comr) < diff)
                {
                    foreach (PixelPoint p in clsta[j].Pixels)
                    {
                        region[p.x, p.y] = 1;
                    }
                    dobavcomr = comrs;
                    dobav = coses;
                    diff = Math.Abs(dobavcomr / dobav - comr);
                }
                else
                {
                    comrs = dobavcomr;
                    coses = dobav;
                }
            }
            if (diff / height_n > 0.1)
            {
                return 2;
            }
        }
        if ((double)dobav / cou > 0.90)
        {
            return 3;
        }
        return 0;
    }

    /// <summary>
    /// Pairs the kept pixels of a colour cluster with the fraction of that cluster that lies in the
    /// original region; FindBestRegion orders the clusters by this score.
    /// </summary>
    private class ScoredCluster
    {
        public List<PixelPoint> Pixels;
        public double Score;
        public ScoredCluster(List<PixelPoint> pixels, double score)
        {
            Pixels = pixels;
            Score = score;
        }
    }


    /// <summary>
    /// Returns the status from FindBestRegion, or -1 when the final region is empty. When
    /// FindBestRegion returns -1, region1 still holds the object's own pixels, so obj is rebuilt
    /// from the same pixels and -1 is returned. obj is left untouched only when the region ends up
    /// empty.
    /// </summary>
    public static short RefineMotionObject(byte[] picture, ref MotionObject obj, short regionWidth, short regionHeight, int min_common_line, string videoFileName = "", string mapperLog = "")
    {

        // The region spans the whole regionWidth by regionHeight frame, so object coordinates
        // serve directly as [x, y] indices and must lie inside it.
        byte[,] region1 = new byte[regionWidth, regionHeight];

        //создаем регион
        for (int i = 0; i < obj.ObjectPixelsCount; i++)
        {
            region1[obj.motionX[i], obj.motionY[i]] = 1;
        }

        short newMinY = FindBestRegion(picture, ref region1, regionWidth, regionHeight, min_common_line, obj.GetRect(), videoFileName, mapperLog);


        List<short> xList = new List<short>();
        List<short> yList = new List<short>();

        // Pixels are gathered column by column, so the rebuilt object lists them in that order.
        for (short i = 0; i < regionWidth; i++)
        {
            for (short j = 0; j < regionHeight; j++)
            {
                if (region1[i, j] == 1)
                {
                    xList.Add(i);
                    yList.Add(j);
                }
            }
        }

        // An empty result leaves obj untouched.
        if (xList.Count == 0)
        {
            return -1;
        }

        obj = new MotionObject(xList.ToArray(), yList.ToArray(), regionWidth, regionHeight);

        return (newMinY);
    }


    //получить внутреннюю часть объекта
    private static byte[,] getInnerObject(MotionObject obj)
    {
        //создаем карту объекта
        byte[,] objectMap = new byte[obj.ObjectWidth, obj.ObjectHeight];

        // The map covers the object's bounding box and is indexed [x - MinX, y - MinY].
        for (int i = 0; i < obj.ObjectPixelsCount; i++)
        {
            objectMap[obj.motionX[i] - obj.MinX, obj.motionY[i] - obj.MinY] = 1;
        }


        // Object pixels next to an empty pixel inside the box are marked 2 rather than cleared, so
        // pixels stripped in this scan do not in turn strip their own neighbours. The result is a
        // peel of a single pixel.
        for (int i = 0; i < obj.ObjectWidth; i++)
        {
            for (int j = 0; j < obj.ObjectHeight; j++)
            {
                // если это space
                if (objectMap[i, j] == 0)
                {
                    //вокруг box
                    for (int x = -1; x <= 1; x++)
                    {
                        for (int y = -1; y <= 1; y++)
                        {
                            // Only the four orthogonal offsets pass this test, so diagonal
                            // neighbours are ignored.
                            if (Math.Abs(x) + Math.Abs(y) == 1)
                            {
                                //если мы находимся в истинном диапаззоне
                                if (i + x >= 0 && i + x < obj.ObjectWidth && j + y >= 0 && j + y < obj.ObjectHeight)
                                {
                                    //если это box
                                    if (objectMap[i + x, j + y] == 1)
                                    {
                                        objectMap[i + x, j + y] = 2;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        //теперь для каждого пиксела
        for (int i = 0; i < obj.ObjectWidth; i++)
        {
            // Marked edge pixels become empty, so the pixels left are those with no empty
            // orthogonal neighbour inside the box. Pixels on the box border are not stripped by
            // the border itself, because neighbours outside the box are skipped.
            for (int j = 0; j < obj.ObjectHeight; j++)
            {
                //если мы находимся на будующей линии контура то преводим ее в внутрь региона
                if (objectMap[i, j] == 2)
                {
                    objectMap[i, j] = 0;
                }
            }
        }

        return objectMap;
    }
}

public class MotionColorSample
{
    public byte Red;
    public byte Green;
    public byte Blue;
    public Int32 Index;
    public Int32 Total;
    public Int32 Limit;
}
