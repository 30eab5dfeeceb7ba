/*
 * Holds drawing and lookup helpers for people counting. ArcPointCalculator places an arrow with
 * barb points across the middle of a counting line and sizes it by the view height.
 * PeopleCountingHelpers takes the first event from a search result and positions a cluster label
 * beside a line's end point.
 */
using System;
using System.Linq;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using System.Drawing;

/// <summary>
/// Расчет точек дуг стрелочки
/// </summary>
public static class ArcPointCalculator
{
   /// <summary>
   /// Вычисляет координаты точек стрелочки, перпендикулярной отрезку в его середине
   /// </summary>
   /// <param name="LineOri">координаты начала отрезка</param>
   /// <param name="LineEnd">координаты конца отрезка</param>
   /// <param name="ArrowHead1">первый конец перпендикуляра</param>
   /// <param name="ArrowHead2">второй конец перпендикуляра</param>
   public static void CalculateArrowPoints(double MaxArrowAngle, System.Windows.Size vSize, System.Windows.Point LineOri, System.Windows.Point LineEnd, out System.Windows.Point ArrowHead1, out System.Windows.Point ArrowHead2,out System.Windows.Point ArrowHead3, out System.Windows.Point ArrowHead4, out System.Windows.Point ArrowHeadEndCenter1, out System.Windows.Point ArrowHeadEndCenter2)
   {
      // Every output starts at the origin, so a zero-length segment returns all of them there.
      ArrowHead1 = new System.Windows.Point(0, 0);
      ArrowHead2 = new System.Windows.Point(0, 0);
      ArrowHead3 = new System.Windows.Point(0, 0);
      ArrowHead4 = new System.Windows.Point(0, 0);
      ArrowHeadEndCenter1 = new System.Windows.Point(0, 0);
      ArrowHeadEndCenter2 = new System.Windows.Point(0, 0);

      var MidPoint = new System.Windows.Point((LineOri.X + LineEnd.X) / 2, (LineOri.Y + LineEnd.Y) / 2);

      // This is half the segment length, from LineOri to the midpoint, and it is used to normalize
      // the perpendicular.
      double SegmentLength = Math.Sqrt(Math.Pow(LineOri.X - MidPoint.X, 2) + Math.Pow(LineOri.Y - MidPoint.Y, 2));
      if (SegmentLength.Equals(0)) return;
      // (normX, normY) is the unit vector from the midpoint to LineOri turned by 90 degrees.
      // Example: LineOri (0,0) and LineEnd (100,0) give midpoint (50,0), SegmentLength 50 and
      // normal (0,-1).
      double normX = -(LineOri.Y - MidPoint.Y) / SegmentLength;
      double normY = (LineOri.X - MidPoint.X) / SegmentLength;

      // With a view height of 120 the arrow half-length is 10 and the barb radius 5, so the
      // example gives ArrowHead2 (50,-10) and ArrowHead1 (50,10).
      var ArrowHeadLength = vSize.Height / 12;

      double ArrowHeadRadius = ArrowHeadLength / 2;
      
      ArrowHead2 = new System.Windows.Point(MidPoint.X + normX * ArrowHeadLength, MidPoint.Y + normY * ArrowHeadLength);
      ArrowHead1 = new System.Windows.Point(MidPoint.X - normX * ArrowHeadLength, MidPoint.Y - normY * ArrowHeadLength);

      var cos_e_0 = (ArrowHead2.X - ArrowHead1.X) / (ArrowHeadLength * 2);
      // e_0 is the angle of the ArrowHead1-to-ArrowHead2 direction in [0, 2π). Acos covers only
      // [0, π], so a negative Y difference picks the other half; in the example the cosine is 0
      // and dY is -20, which gives 3π/2.
      double e_0 = ArrowHead2.Y - ArrowHead1.Y >= 0 ? Math.Acos(cos_e_0) : 2 * Math.PI - Math.Acos(cos_e_0);

      double a = e_0 + MaxArrowAngle;

      // ArrowHead3 and ArrowHead4 step back from ArrowHead2 by the radius at e_0 plus and minus
      // MaxArrowAngle, and the end centers step forward from ArrowHead1 at the same two angles.
      ArrowHead3.X = ArrowHead2.X - ArrowHeadRadius * Math.Cos(a);
      ArrowHead3.Y = ArrowHead2.Y - ArrowHeadRadius * Math.Sin(a);

      ArrowHeadEndCenter1.X = ArrowHead1.X + ArrowHeadRadius * Math.Cos(a);
      ArrowHeadEndCenter1.Y = ArrowHead1.Y + ArrowHeadRadius * Math.Sin(a);

      double b = e_0 - MaxArrowAngle;

      ArrowHead4.X = ArrowHead2.X - ArrowHeadRadius * Math.Cos(b);
      ArrowHead4.Y = ArrowHead2.Y - ArrowHeadRadius * Math.Sin(b);

      ArrowHeadEndCenter2.X = ArrowHead1.X + ArrowHeadRadius * Math.Cos(b);
      ArrowHeadEndCenter2.Y = ArrowHead1.Y + ArrowHeadRadius * Math.Sin(b);
   }
}

internal static class PeopleCountingHelpers
{
   /// <summary>
   /// Guid PeopleCountingEvent
   /// </summary>
   public static readonly Guid PeopleCountingEventGuid = typeof(PeopleCountingEvent).GUID;

   /// <summary>
   /// Determines and returns the correstponding people couning event type, based on the passed 
   /// search result object
   /// </summary>
   public static PeopleCountingEvent GetCorrectResult(FindSpecialEventsResult raceR)
   {
      // Gives null for a null result, a null event list or no events; otherwise it returns the
      // first event's RawEvent, and a RawEvent of another type makes the cast throw
      // InvalidCastException.
      var alarmEvent = default(PeopleCountingEvent);
      if (raceR != null &&
          raceR.Events != null && raceR.Events.Count() != 0)
      {
         var searchEvent = raceR.Events[0];
         alarmEvent = (PeopleCountingEvent)searchEvent.RawEvent;
      }
      return alarmEvent;
   }

 /// <summary>
 /// Расчет точки плашки с надписью значения кластера
 /// </summary>
 /// <param name="line">линия</param>
 /// <param name="clusterResStr">Строка отображения кластера</param>
 /// <param name="fontSize">Размер шрифта</param>
 /// <returns>Точка для отрисовки</returns>
 public static System.Windows.Point GetLabelPosition(System.Windows.Shapes.Line line, string clusterResStr, double fontSize)
 {
     System.Windows.Point point = new System.Windows.Point();

     fontSize *= 0.75; ///Почему то измерение текста преувеличивает его в размере

     System.Drawing.Size messureRes;
     using (var font = new Font(GUISDK.Themes.StyleDictionary.RegularFontFamily.Source, (float)fontSize))
         messureRes = System.Windows.Forms.TextRenderer.MeasureText(
             clusterResStr,
             font);

     // A line drawn rightward gets its label 5 units past the end; otherwise the label's right
     // edge sits at the end point, clamped at the left edge. Y is 10 above the end point, clamped
     // at 0.
     if (line.X2 > line.X1)
         point.X = line.X2 + 5;
     else
         point.X = Math.Max(line.X2 - messureRes.Width, 0);
     point.Y = Math.Max(line.Y2 - 10, 0);

     // Math.Max returns NaN when a coordinate is NaN, so X has to be reset here.
     if (double.IsNaN(point.X))
         point.X = 0;
     return point;
 }
}
