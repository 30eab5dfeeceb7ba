/*
 * Saves debug bitmaps of one track cluster into a new numbered subfolder under a fixed directory.
 * Each export writes one image of the whole centroid path and one image per sample showing that
 * sample's pixels, each optionally with the crossing line drawn over the frame. Private fields of
 * TrackCluster and CrossingLine are read through reflection, so renaming those fields breaks the
 * export at run time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Alrelin.ZalraRo.ClusterTracking;
using Gardalor;
using Alrelin.ZalraRo.OpticalFlow.Logic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows;

static class TrackImageExporter
{
	const string dirName = @"D:\temp\ColorTracks";
	const string bmpExt = ".bmp";
	const string wholeTrackFileName = "whole_track";

	/// <summary>
	/// Starts at -1 so the first increment tests subfolder 0.
	/// </summary>
	static int trackNumber = -1;
	const int threadNumber = 1;

	static Pen trackPen = new Pen(Color.MediumVioletRed, 3);
	static Pen partPen = new Pen(Color.Blue, 2);

	/// <summary>
	/// Runs the number search once when the type is first used.
	/// </summary>
	static TrackImageExporter()
	{
		SelectFreeTrackNumber();
	}

	/// <summary>
	/// Always increments before checking, so the current number is never reused; it stops at the
	/// first number whose subfolder does not exist. Example: if folders 0 and 1 exist and the
	/// counter is -1, it tests 0, then 1, and stops at 2.
	/// </summary>
	private static void SelectFreeTrackNumber()
	{
		string path;
		bool subDirExists = true;
		while(subDirExists)
		{
			Interlocked.Increment(ref trackNumber);
			path = Path.Combine(dirName, trackNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
			subDirExists = Directory.Exists(path);
		}
	}

	/// <summary>
	/// Needs the private field _clusters to hold a List&lt;TimedSample&gt;; otherwise the cast
	/// throws.
	/// </summary>
	public static void ExportTracks(this TrackCluster cluster, ImageData actualImage, CrossingLine stopLine = null)
	{
		SelectFreeTrackNumber();
		string dirPath = Path.Combine(dirName, trackNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
		Directory.CreateDirectory(dirPath);

		Type objectClusterType = typeof(TrackCluster);
		FieldInfo clustersField = objectClusterType.GetField("_clusters", BindingFlags.NonPublic | BindingFlags.Instance);
		if(clustersField == null) throw new Exception("Не удалось получить доступ к полю _clusters");

		List<TimedSample> clusters = (List<TimedSample>)clustersField.GetValue(cluster);

		string path = Path.Combine(dirPath, wholeTrackFileName + bmpExt);
		// The whole-track image is written before the per-sample images.
		using(var wholeTrackBitmap = ConvertToBitmap(clusters, actualImage, stopLine))
			wholeTrackBitmap.Save(path);

		// Per-sample files are named by list position, giving 0.bmp, 1.bmp and so on.
		for(int i = 0; i < clusters.Count; i++)
		{
			var objects = clusters[i].Target;
			using(var bitmap = ConvertToBitmap(objects, actualImage, stopLine))
			{
				path = Path.Combine(dirPath, i.ToString(System.Globalization.CultureInfo.InvariantCulture) + bmpExt);
				bitmap.Save(path);
			}
		}
	}

	private static Bitmap ConvertToBitmap(List<TimedSample> clusterList, ImageData actualImage, CrossingLine stopLine = null)
	{
		var width = actualImage.Size.Width;
		var height = actualImage.Size.Height;
		var bitmap = BitmapFactory.ConvertToBitmap(width, height, actualImage.Data, threadNumber);

		using(var g = Graphics.FromImage(bitmap))
		{
			g.DrawStopLine(stopLine);
			g.DrawClusterCentroids(clusterList);
		}

		return bitmap;
	}

	/// <summary>
	/// A null line leaves the image unchanged.
	/// </summary>
	private static void DrawStopLine(this Graphics graphics, CrossingLine stopLine = null)
	{
		if(stopLine == null) return;

		Type stopLineType = typeof(CrossingLine);
		var field = stopLineType.GetField("_point1", BindingFlags.NonPublic | BindingFlags.Instance);
		if(field == null) throw new Exception("Не удалось получить доступ к полю _point1");

		var field2 = stopLineType.GetField("_point2", BindingFlags.NonPublic | BindingFlags.Instance);
		if(field2 == null) throw new Exception("Не удалось получить доступ к полю _point2");

		var p1 = (System.Windows.Point)field.GetValue(stopLine);
		var p2 = (System.Windows.Point)field2.GetValue(stopLine);

		// Multiplying by 1 leaves the points unscaled, so line coordinates are used directly as
		// pixel positions.
		var x = (float)p1.X * 1;
		var y = (float)p1.Y * 1;
		var x1 = (float)p2.X * 1;
		var y1 = (float)p2.Y * 1;

		graphics.DrawLine(trackPen, x, y, x1, y1);
	}

	/// <summary>
	/// Joins each centroid to the next one. With fewer than two samples the loop does not run and
	/// nothing is drawn.
	/// </summary>
	private static void DrawClusterCentroids(this Graphics graphics, List<TimedSample> clusterList)
	{
		for(int i = 0; i < clusterList.Count - 1; i++)
		{
			float x1 = (float)clusterList[i].Target.CenterX * 1;
			float y1 = (float)clusterList[i].Target.CenterY * 1;
			float x2 = (float)clusterList[i + 1].Target.CenterX * 1;
			float y2 = (float)clusterList[i + 1].Target.CenterY * 1;

			graphics.DrawLine(partPen, x1, y1, x2, y2);
		}
	}

	/// <summary>
	/// Paints each listed pixel as a 1×1 rectangle in the region's colour. Color.FromArgb throws if
	/// any channel falls outside 0 to 255.
	/// </summary>
	private static Bitmap ConvertToBitmap(ClusterPixels region, ImageData actualImage, CrossingLine stopLine = null)
	{
        int _width = actualImage.Size.Width;
        int _height = actualImage.Size.Height;
		var bitmap = BitmapFactory.ConvertToBitmap(_width, _height, actualImage.Data, threadNumber);

		// The loop count comes from the X list, so the Y list must be at least as long.
		var listSize = region.GetXListCopy().Length;
		var color = Color.FromArgb((int)region.R, (int)region.G, (int)region.B);
		using(Brush brush = new SolidBrush(color))
		using(var g = Graphics.FromImage(bitmap))
		{
			g.DrawStopLine(stopLine);
			for(int i = 0; i < listSize; i++)
			{
				var x = region.GetXListCopy()[i];
				var y = region.GetYListCopy()[i];
				g.FillRectangle(brush, x, y, 1, 1);
			}
		}
		return bitmap;
	}
}
