/*
 * Holds a boosted window classifier made of a list of weak features with parallel weights, a
 * decision threshold and a fixed window size. It can be built from training settings, copied,
 * loaded from or saved to a text file, or filled from an ObjectGroup. IsObject scores one window
 * position: it multiplies each feature's ComputeDistance from the frame processor by that
 * feature's weight, adds the results and compares the sum with Threshold. GetObjects runs this
 * check over every position that fits in the image. Before any scan, UpdateRectPos must let the
 * processor Reset each feature for the current image size; that size is cached, and the cache is
 * cleared whenever a feature is added.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Gardalor;
using System.Linq;
using System.Drawing;
using System;
using System.Text;

public class Classifier2 : IFillable<ObjectGroup>
{
  //размер окна
  private int winW;
  private int winH;

  public bool IsEnabled;
  public double Threshold;

  public int WindowWidth
  {
    get { return winW; }
    private set { winW = value; }
  }
  public int WindowHeight
  {
    get { return winH; }
    private set { winH = value; }
  }


  public int FeatureCount => Features.Count;
  // Здесь храним слабые классификаторы.
  public readonly List<LayerStack> Features = new List<LayerStack>();

  /// <summary>
  /// weights[k] scales Features[k], so both lists must always be changed together and kept the same
  /// length.
  /// </summary>
  public readonly List<double> weights = new List<double>(); // Веса для классификаторов.

  /// <summary>
  /// Image size for which the processor last reset the features; -1 means none yet, so the first
  /// UpdateRectPos always resets them.
  /// </summary>
  private int AssumedImgW = -1;
  private int AssumedImgH = -1;

  public Classifier2(TrainingSettings provider)
  {
    WindowWidth = provider.WinW;
    WindowHeight = provider.WinH;
    Threshold = 0.0;
  }

  /// <summary>
  /// Each feature is rebuilt through the LayerStack copy constructor and keeps its weight. The
  /// image-size cache stays at -1, so the copy resets its features the first time it is used.
  /// </summary>
  public Classifier2(Classifier2 src)
  {
    WindowWidth = src.WindowWidth;
    WindowHeight = src.WindowHeight;
    Threshold = src.Threshold;
    for (var i = 0; i < src.Features.Count; ++i)
    {
      var weak = new LayerStack(src.Features[i]);
      Features.Add(weak);
      weights.Add(src.weights[i]);
    }
  }

  /// <summary>
  /// Creates strong classifier from file
  /// </summary>
  /// <param name="path">path to text file created by <see cref="SaveToFile"/></param>
  public Classifier2(string path)
  {
    Features = new List<LayerStack>();
    weights = new List<double>();
    AssumedImgW = -1;
    AssumedImgH = -1;
    StreamReader file;

    var first = true;
    // Expects the format SaveToFile writes: a header "width height count [threshold]", then one
    // "level;rects;weight" line per feature. The count token is not read; every line up to the end
    // of the file becomes a feature.
    using (file = new StreamReader(path))
    {
      string line;
      while ((line = file.ReadLine()) != null)
      {
        if (first)
        {
          var split = line.Split(' ');
          if (split.Length >= 3)
          {
            WindowWidth = Convert.ToInt32(split[0]);
            WindowHeight = Convert.ToInt32(split[1]);
            Threshold = split.Length >= 4 ? Convert.ToDouble(split[3], CultureInfo.InvariantCulture) : 0;
            first = false;
          }
          else
          {
            // A header with fewer than three tokens ends loading with no features, a zero window
            // size and a zero threshold.
            return;
          }
        }
        else
        {
          var featureContainer = new LayerStack();
          var splitted = line.Split(';');
          featureContainer.level = int.Parse(splitted[0]);
          var rects = splitted[1].Split(',');
          featureContainer.rows = new List<int[]>(rects.Length);
          for (var i = 0; i < rects.Length; i++)
          {
            var t = rects[i].Split(' ');
            // Tokens after the first three come in groups of four, and each group goes into a
            // seven-slot block starting at slot 4, 11, 18 and so on; slot 3 is derived. For 7
            // tokens the size is 4 + 4*7/4 = 11, using slots 0..7. For 11 tokens the size is 4 +
            // 8*7/4 = 18, using slots 0..7 and 11..14.
            featureContainer.rows.Add(new int[4 + ((t.Length - 2 - 1) * 7 / 4)]);
            var j = 0;
            foreach (var w in t)
            {
              featureContainer.rows[i][j] = int.Parse(w);
              if (j == 2)
              {
                // Slot 3 is not stored in the file. It is the integer part of log2 of slot 0,
                // minus one; for example, 16 gives 3.
                featureContainer.rows[i][3] = (int) Math.Log(featureContainer.rows[i][0], 2) - 1;
                j = 4;
              }
              else if (j >= 7 && (j - 7) % 7 == 0)
              {
                // After the last slot of a group (7, 14, 21 ...), skips the three slots that stay
                // zero and moves to the next block.
                j += 4;
              }
              else
              {
                ++j;
              }
            }
          }
          Features.Add(featureContainer);
          // Weights are parsed with the invariant culture, matching how SaveToFile writes them, so
          // the file reads the same under any locale.
          weights.Add(Convert.ToDouble(splitted[2], CultureInfo.InvariantCulture));
        }
      }
      file.Close();
    }
  }

  public void AddStageClassifier(LayerStack classifier,
                                 double weight)
  {
    var newClassifier = new LayerStack(classifier);
    Features.Add(newClassifier);
    weights.Add(weight);
    // Clearing the size cache makes the next UpdateRectPos reset every feature, including this new
    // one.
    AssumedImgW = -1;
    AssumedImgH = -1;
  }

  public void RemoveLastFeature()
  {
    // Drops the newest feature and its weight together. Throws on an empty classifier, because
    // index -1 is out of range.
    Features.RemoveAt(Features.Count - 1);
    weights.RemoveAt(weights.Count - 1);
  }

  /// <summary>
  /// Вычисляет сумму слабых классификаторов, умноженных на их вес, для изображения
  /// Если score не больше Threshold, то на изображении объект не найден
  /// </summary>
  /// <returns>
  /// Если на изображении объект найден => 1,&score
  /// Иначе => -1,&score
  /// </returns>
  public int IsObject(IFrameProcessor acc, int i, int j, double scale, out double score)
  {
    return IsObject(acc, i, j, scale, out score, null);
  }

  /// <summary>
  /// A feature is added to classifiers when its own response is positive, whether or not the window
  /// passes overall. Example: distances 1 and -0.2 with weights 0.5 and 2 give 0.5 - 0.4 = 0.1,
  /// which passes a threshold of 0. A sum exactly equal to Threshold fails.
  /// </summary>
  public int IsObject(IFrameProcessor acc, int i, int j, double scale, out double score, List<LayerStack> classifiers)
  {
    double sum = 0;
    for (var index = 0; index < FeatureCount; ++index)
    {
      var curSum = acc.ComputeDistance(i, j,
        Features[index]);
      sum += curSum * weights[index];
      if (classifiers != null)
      {
        if (curSum > 0)
          classifiers.Add(Features[index]);
      }
    }
    score = sum;
    return sum > Threshold ? 1 : -1;
  }

  public int IsObject(IFrameProcessor acc, int i, int j, double scale, ref string p)
  {
    double sum = 0;
    for (var index = 0; index < FeatureCount; ++index)
    {
      var curSum = acc.ComputeDistance(i, j,
        Features[index]);
      sum += curSum * weights[index];
    }
    // Appends the score with three decimals and a separator, so repeated calls build up a trace of
    // scores.
    p += sum.ToString("0.000") + "; ";
    return sum > Threshold
      ? 1
      : -1;
  }

  /// <summary>
  /// Перебирает позиции и ищет объекты
  /// (изображения, на которых стадии усиленного классификатора дали положительный ответ)
  /// </summary>
  /// <returns> список объектов (прямоугольников) </returns>
  public List<Rectangle> GetObjects(IFrameProcessor acc, int w, int h)
  {
    // Features must be reset for this image size before any window is scored.
    UpdateRectPos(acc);
    var result = new List<Rectangle>();

    //по всем позициям
    for (var j = 0; j < h - WindowHeight + 1; ++j)
    {
      for (var i = 0; i < w - WindowWidth + 1; ++i)
      {
        if (IsObject(acc, i, j, 1,
          out var sum) == 1)
        {
          var r = new Rectangle(i, j, WindowWidth, WindowHeight);
          // Overlapping hits are all kept, in row-major order; nothing merges them.
          result.Add(r);
        }
      }
    }
    return result;
  }

  public void MarkObjects(Bitmap img, int minW, int minH, int level)
  {
    foreach (var feature in Features)
    {
      FeatureDrawingExtensions.DrawFeatures(feature, img, minW, minH, level);
    }
  }

  public void SaveToFile(string path)
  {
    StreamWriter file;
    var result = new StringBuilder();

    // The header matches what the loading constructor expects; the count is written but ignored on
    // reading.
    result.AppendFormat("{0} {1} {2} {3}{4}", WindowWidth, WindowHeight, FeatureCount,
      Threshold.ToString(CultureInfo.InvariantCulture), Environment.NewLine);
    for (var index = 0; index < FeatureCount; index++)
    {
      var rectsLine = "";
      var container = Features[index];
      foreach (var rectInfo in container.rows)
      {
        var rec = "";
        for (var x = 0; x <= 2; x++)
        {
          rec = rec + rectInfo[x] + " ";
        }
        // Writes slots 0..2 and then each four-slot group starting at 4+7k. Slot 3 and the zero
        // gap slots are left out because loading rebuilds them.
        for (var x = 0; x < rectInfo.Length - 7; x += 7)
        {
          for (var y = x + 4; y <= x + 7; y++)
          {
            rec = rec + rectInfo[y] + " ";
          }
        }
        rec = rec.TrimEnd(' ');
        rectsLine = rectsLine + rec + ",";
      }
      rectsLine = rectsLine.TrimEnd(',');
      result.AppendFormat("{0};{1};{2}{3}",
        container.level, rectsLine, weights[index].ToString(CultureInfo.InvariantCulture), Environment.NewLine);
    }
    // Overwrites any existing file and writes it as ASCII.
    using (file = new StreamWriter(path, false, System.Text.Encoding.ASCII))
    {
      file.Write(result.ToString());
      file.Close();
    }
  }

  public void UpdateRectPos(IFrameProcessor acc)
  {
    //assuming image now has same widht & height
    if (acc.ImageWidth == AssumedImgW && acc.ImageHeight == AssumedImgH)
    {
      return;
    }
    foreach (var weak in Features)
    {
      acc.Reset(weak);
    }
    AssumedImgW = acc.ImageWidth;
    AssumedImgH = acc.ImageHeight;
  }

  public void Fill(ObjectGroup info)
  {
    // Tracks are appended to any features already present rather than replacing them; a null track
    // list changes only the threshold.
    Threshold = info.threshold;
    if (info.tracks == null)
      return;
    foreach (var c in info.tracks)
    {
      AddStageClassifier(c.Item, c.Weight);
    }
  }
}
