/*
 * Builds, queries and serializes MotionMap instances, each a short grid where cells carry a
 * 1-based object index (0 is left for unlabelled cells), plus a list of MotionObject pixel sets.
 * Factory methods create maps covering the whole frame or given normalized regions. Extension
 * methods project per-object data into arrays in list order or score zones by overlap, and helpers
 * merge rectangles and estimate pixel spread. SerializeMap and SerializeObject write a flat binary
 * layout that DeserializeMap reads back in the same field order, so the three must change
 * together.
 */
using Gardalor.Analysis;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

public static partial class MotionMapFactory {

  /// <summary>
  /// Marks every cell with object index 1 and gives the single object all width*height coordinates
  /// in row-major order; coordinates are held as short, so each dimension must stay within the
  /// short range.
  /// </summary>
  public static MotionMap CreateFullCoverageMap(int width, int height)
  {
    short[,] map = new short[height, width];
    List<MotionObject> objects = new List<MotionObject>();
    List<short> xs = new List<short>();
    List<short> ys = new List<short>();
    for (short y = 0; y < height; y += 1)
    {
      for (short x = 0; x < width; x += 1)
      {
        map[y, x] = 1;
        xs.Add(x);
        ys.Add(y);
      }
    }
    MotionObject item = new MotionObject(xs.ToArray(), ys.ToArray(), (short)width, (short)height);
    objects.Add(item);
    return new MotionMap(map, objects);
  }

  /// <summary>
  /// Regions are in normalized 0..1 frame coordinates; each is scaled about its centre by scaleX
  /// and scaleY, clipped to the frame, converted to pixels and painted into the grid with its
  /// 1-based position in the list.
  /// </summary>
  public static MotionMap CreateFromRegions(int width, int height, List<Rect> regions, double scaleX, double scaleY)
  {
    short[,] map = new short[height, width];
    List<MotionObject> objects = new List<MotionObject>();
    short objectIndex = 0;
    IEnumerator<Rect> enumerator = regions.GetEnumerator();
    while (enumerator.MoveNext())
    {
      Rect current = enumerator.Current;
      objectIndex += 1;
      List<short> xs = new List<short>();
      List<short> ys = new List<short>();
      // Inflate grows each side by half the extra size, so the total width becomes Width*scaleX
      // around the same centre; for example Rect(0.4,0.4,0.2,0.2) with scale 1.5 becomes
      // Rect(0.35,0.35,0.3,0.3), which at width 100 covers columns 35 to 64.
      current.Inflate(current.Width * (scaleX - 1.0) / 2.0, current.Height * (scaleY - 1.0) / 2.0);
      // Clamping before scaling keeps indices inside the grid, and the casts truncate toward zero;
      // a region lying wholly outside the frame leaves the loops empty and yields an object with
      // no pixels.
      short left = (short)(Math.Max(current.Left, 0.0) * width);
      short top = (short)(Math.Max(current.Top, 0.0) * height);
      short right = (short)(Math.Min(current.Right, 1.0) * width);
      short bottom = (short)(Math.Min(current.Bottom, 1.0) * height);
      for (short y = top; y < bottom; y += 1)
      {
        for (short x = left; x < right; x += 1)
        {
          // Where regions overlap, a later region overwrites the earlier label in the grid, but
          // the earlier object keeps those pixels in its own coordinate lists.
          map[y, x] = objectIndex;
          xs.Add(x);
          ys.Add(y);
        }
      }
      MotionObject item = new MotionObject(xs.ToArray(), ys.ToArray(), (short)width, (short)height);
      objects.Add(item);
    }
    return new MotionMap(map, objects);
  }

  /// <summary>
  /// One entry per motion object in list order, so for maps built here index i belongs to grid
  /// label i+1.
  /// </summary>
  public static Rect[] GetRelativeResponses(this MotionMap map)
  {
    List<MotionObject> motionObjects = map.motionObjects;
    Rect[] responses = new Rect[motionObjects.Count];
    for (int i = 0; i < responses.Length; i++)
    {
      MotionObject motionObject = motionObjects[i];
      responses[i] = motionObject.GetRelativeResponse();
    }
    return responses;
  }

  public static Guid[] GetObjectIds(this MotionMap map)
  {
    List<MotionObject> motionObjects = map.motionObjects;
    Guid[] ids = new Guid[motionObjects.Count];
    for (int i = 0; i < ids.Length; i++)
    {
      ids[i] = motionObjects[i].id;
    }
    return ids;
  }

  public static string[] GetObjectInfos(this MotionMap map)
  {
    List<MotionObject> motionObjects = map.motionObjects;
    string[] infos = new string[motionObjects.Count];
    for (int i = 0; i < infos.Length; i++)
    {
      infos[i] = motionObjects[i].Info;
    }
    return infos;
  }

  /// <summary>
  /// Scores each zone by the fraction of its active cells that fall inside motion object bounding
  /// rectangles, after rescaling those rectangles from map pixels to the zone's grid; each object
  /// adds its own coverage, so overlapping objects can push a score above 1.
  /// </summary>
  public static TrackingSample[] CalculateZoneResponses(this MotionMap map, List<MDZone> zones)
  {
    TrackingSample[] samples = new TrackingSample[zones.Count];
    double[] responses = new double[zones.Count];
    int[] zoneCellCounts = new int[zones.Count];
    for (int zoneIndex = 0; zoneIndex < zones.Count; zoneIndex++)
    {
      MDZone zone = zones[zoneIndex];
      for (int y = 0; y < zone.MapHeight; y++)
      {
        for (int x = 0; x < zone.MapWidth; x++)
        {
          if (zone.Map[y, x] > 0)
          {
            zoneCellCounts[zoneIndex]++;
          }
        }
      }
      // A zone grid may differ in resolution from the map: a 40-wide zone over a 320-wide map
      // gives scaleX 0.125, so an object spanning columns 80 to 160 covers zone columns 10 to 20.
      double scaleX = (double)zone.MapWidth / (double)map.Width;
      double scaleY = (double)zone.MapHeight / (double)map.Height;
      foreach (MotionObject motionObject in map.motionObjects)
      {
        Rect rect = motionObject.GetRect();
        Rect zoneRect = new Rect(rect.Left * scaleX, rect.Top * scaleY, rect.Width * scaleX, rect.Height * scaleY);
        for (int y = 0; y < zone.MapHeight; y++)
        {
          for (int x = 0; x < zone.MapWidth; x++)
          {
            // Bounds are inclusive at both ends, and the 1/count term is reached only for active
            // cells, so a zone with no active cells keeps response 0 without dividing by zero;
            // with 4 active cells, 2 of them inside a rect add 0.5.
            if (zone.Map[y, x] > 0 && x >= zoneRect.Left && x <= zoneRect.Right && y >= zoneRect.Top && y <= zoneRect.Bottom)
            {
              responses[zoneIndex] += 1.0 / zoneCellCounts[zoneIndex];
            }
          }
        }
      }
    }
    for (int k = 0; k < zones.Count; k++)
    {
      // Each sample is stamped with local time, marked not valid and keyed by the zone id.
      samples[k].Confidence = responses[k];
      samples[k].Timestamp = DateTime.Now;
      samples[k].IsValid = false;
      samples[k].ObjectId = zones[k].ZoneId;
    }
    return samples;
  }

  /// <summary>
  /// Merges any pair whose intersection has positive width into their union until no such pair is
  /// left; rectangles that only touch along an edge stay separate.
  /// </summary>
  public static Rect[] MergeIntersectingRects(IEnumerable<Rect> rects)
  {
    List<Rect> mergedRects = new List<Rect>(rects);
    for (int i = 0; i < mergedRects.Count; i++)
    {
      int j = i + 1;
      while (j < mergedRects.Count)
      {
        if (Rect.Intersect(mergedRects[i], mergedRects[j]).Width > 0.0)
        {
          Rect merged = mergedRects[i];
          merged.Union(mergedRects[j]);
          mergedRects[i] = merged;
          mergedRects.RemoveAt(j);
          // Setting i to -1 restarts the outer scan at index 0 after the increment, because the
          // enlarged rectangle may now overlap rectangles already checked.
          i = -1;
          break;
        }
        j++;
      }
    }
    return mergedRects.ToArray();
  }

  public static bool IsTrackedSource(this MotionMap map)
  {
    return map.Source == MotionMapSource.Plugin;
  }

  /// <summary>
  /// Returns a box centred on the pixel mean that reaches two population standard deviations each
  /// way; x values 0 and 2 give mean 1 and variance 4/2-1=1, so the box spans x from -1 to 3. An
  /// object with no pixels gives Rect.Empty.
  /// </summary>
  public static Rect GetSigmaBounds(this MotionObject motionObject)
  {
    if (motionObject.motionX.Length == 0)
    {
      return Rect.Empty;
    }
    double count = 0.0;
    double sumX = 0.0;
    double sumY = 0.0;
    double sumXX = 0.0;
    double sumYY = 0.0;
    for (int i = 0; i < motionObject.motionX.Length; i++)
    {
      count += 1.0;
      short x = motionObject.motionX[i];
      short y = motionObject.motionY[i];
      sumX += x;
      sumY += y;
      sumXX += x * x;
      sumYY += y * y;
    }
    double meanX = sumX / count;
    double meanY = sumY / count;
    double varianceX = sumXX / count - meanX * meanX;
    double varianceY = sumYY / count - meanY * meanY;
    double halfWidth = 2.0 * Math.Sqrt(varianceX);
    double halfHeight = 2.0 * Math.Sqrt(varianceY);
    return new Rect(meanX - halfWidth, meanY - halfHeight, halfWidth * 2.0, halfHeight * 2.0);
  }

  /// <summary>
  /// Writes width, height, the grid row by row, the object count, then each object's bytes back to
  /// back with no length prefix; a null map returns null and any failure is rethrown wrapped.
  /// </summary>
  public static byte[] SerializeMap(MotionMap map)
  {
    try
    {
      if (map != null)
      {
        using (MemoryStream stream = new MemoryStream())
        {
          using (BinaryWriter writer = new BinaryWriter(stream))
          {
            writer.Write(map.Width);
            writer.Write(map.Height);
            for (int i = 0; i < map.Height; i++)
            {
              for (int j = 0; j < map.Width; j++)
              {
                writer.Write(map.motionObjectMap[i, j]);
              }
            }
            writer.Write(map.MotionObjectsCount);
            foreach (MotionObject motionObject in map.motionObjects)
            {
              byte[] objectData = SerializeObject(motionObject);
              writer.Write(objectData, 0, objectData.Length);
            }
          }
          stream.Flush();
          return stream.ToArray();
        }
      }
    }
    catch (Exception ex)
    {
      throw new Exception("Ошибка при серилизации MotionMap", ex);
    }
    return null;
  }

  /// <summary>
  /// Input of 16 bytes or fewer returns null; otherwise fields are read in exactly the order
  /// SerializeMap and SerializeObject write them, and each object's pixel count tells how many x
  /// values, then y values, follow.
  /// </summary>
  public static MotionMap DeserializeMap(byte[] data)
  {
    try
    {
      if (data != null && data.Length > 16)
      {
        using (MemoryStream stream = new MemoryStream(data))
        {
          using (BinaryReader reader = new BinaryReader(stream))
          {
            int width = reader.ReadInt32();
            int height = reader.ReadInt32();
            short[,] objectMap = new short[height, width];
            for (int i = 0; i < height; i++)
            {
              for (int j = 0; j < width; j++)
              {
                objectMap[i, j] = reader.ReadInt16();
              }
            }
            List<MotionObject> objects = new List<MotionObject>();
            int objectCount = reader.ReadInt32();
            for (int k = 0; k < objectCount; k++)
            {
              short mapWidth = reader.ReadInt16();
              short mapHeight = reader.ReadInt16();
              int pixelCount = reader.ReadInt32();
              short[] xs = new short[pixelCount];
              short[] ys = new short[pixelCount];
              for (int l = 0; l < pixelCount; l++)
              {
                xs[l] = reader.ReadInt16();
              }
              for (int m = 0; m < pixelCount; m++)
              {
                ys[m] = reader.ReadInt16();
              }
              MotionObject item = new MotionObject(xs, ys, mapWidth, mapHeight);
              objects.Add(item);
            }
            return new MotionMap(objectMap, objects);
          }
        }
      }
    }
    catch (Exception ex)
    {
      throw new Exception("Ошибка при десериализации MotionMap", ex);
    }
    return null;
  }

  /// <summary>
  /// Writes map width and height, the pixel count, then all x values followed by all y values,
  /// matching the read loop in DeserializeMap.
  /// </summary>
  private static byte[] SerializeObject(MotionObject motionObject)
  {
    try
    {
      if (motionObject != null)
      {
        using (MemoryStream stream = new MemoryStream())
        {
          using (BinaryWriter writer = new BinaryWriter(stream))
          {
            writer.Write(motionObject.MapWidth);
            writer.Write(motionObject.MapHeight);
            writer.Write(motionObject.ObjectPixelsCount);
            for (int i = 0; i < motionObject.ObjectPixelsCount; i++)
            {
              writer.Write(motionObject.motionX[i]);
            }
            for (int j = 0; j < motionObject.ObjectPixelsCount; j++)
            {
              writer.Write(motionObject.motionY[j]);
            }
          }
          stream.Flush();
          return stream.ToArray();
        }
      }
    }
    catch (Exception ex)
    {
      throw new Exception("Ошибка при серилизации MotionObject", ex);
    }
    return null;
  }
}
