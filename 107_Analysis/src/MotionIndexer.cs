/*
 * Builds a clustered point index for one detected motion object and records it as a new track. It
 * then replaces the object's cluster with a merged, normalized set of samples. Subclasses decide
 * how the object is described and which index type it gets. ProcessMotionObject runs a fixed
 * order: describe, index, clusterize, drop invalid clusters, record the track, then merge, refine
 * people and normalize. The static helpers draw per-part cluster summaries onto a bitmap for
 * visual checking.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;

using ArchiveChannel;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.Sync;
using Gardalor.Analysis.Clustering;
using Gardalor.Analysis.ObjectIndexing;

/// <summary>
/// Определение и уточнение объекта 
/// </summary>
public abstract class MotionIndexer
{
	#region Переменные

	protected int MinimumClusterSize = 5;
	/// <summary>
	/// Локально-чувствительное кластеризованное описание объектов
	/// </summary>
	protected ClusterOperations Clusterer =
		new ClusterOperations();

	protected TrackRegistry Recorder =
		new TrackRegistry();

	#endregion

	#region Методы
	protected abstract ObjectIndex CreateIndex(IMotionObjectDescription description);

	protected abstract MotionDescriptionBase CreateDescriptor(MotionObject motionObject);

	/// <summary>
	/// Returns early without touching the description's cluster when either factory method yields
	/// null. When clustering leaves no valid samples, the cluster is set to null instead.
	/// </summary>
	public void ProcessMotionObject(int objectNumber, MotionMap motionMap, ImageData image, BackgroundImage background)
	{
		ColorConverter.Initialize();
		MotionObject motionObject = motionMap.motionObjects[objectNumber];
		Rect objectRect = motionObject.GetRect();
		MotionDescriptionBase description = CreateDescriptor(motionObject);

		if (description == null)
		{
			return;
		}

		ObjectIndex index = CreateIndex(description);

		if (index == null)
		{
			return;
		}

		// Dense indexes use threshold clustering; all others use pair clustering.
		Clusterer.SetMethod(
			index.UseDenseClustering ?
				ClusterizationMethod.Threshold :
				ClusterizationMethod.Pair);

		index.Samples = Clusterer.Clusterize(
			objectNumber, 
			image, 
			motionMap, 
			description.GetPoints(),
			MinimumClusterSize,
			background);

		// Walks backwards so that RemoveAt does not shift entries still to be visited. Kept
		// summaries are aligned to the object's rectangle.
		for (int summaryIndex = index.Samples.Count - 1; summaryIndex >= 0; summaryIndex--)
		{
			ClusterSummary summary = index.Samples[summaryIndex];

			if (summary.IsValid)
			{
				summary.AlignToRect(objectRect);
			}
			else
			{
				index.Samples.RemoveAt(summaryIndex);
			}
		}

		if (index.Samples.Count == 0)
		{
			description.SetCluster(null);
			return;
		}

		// The holder built from the motion map carries this index, so the track recorded below
		// stores it.
		description.SetCluster(new CandidateHolder(IndexBuilder.Build(motionMap)));

		((CandidateHolder)description.GetCluster()).Index = index;

		// Tracks are trimmed before AddTrack, so the number it returns is used on the list in its
		// trimmed state.
		Recorder.TrimTracks();

		Rectangle bounds = new Rectangle((int)objectRect.Left, (int)objectRect.Top, (int)objectRect.Width, (int)objectRect.Height);
		Bitmap objectImage = BitmapFactory.Crop(image, bounds);

		int trackNumber = Recorder.AddTrack(
			objectRect,
			System.DateTime.Now,
			description.GetCluster(),
			objectImage);

		// A holder is rebuilt from the stored track. If its normalized samples are non-empty it
		// becomes the object's cluster; otherwise the original holder's samples are restored
		// against the motion object.
		Cluster cluster =
			HolderFactory.Create(Recorder.Tracks[trackNumber]);

		ClusterOperations.Normalize(((CandidateHolder)cluster).Index.Samples);

		if (((CandidateHolder)cluster).Index.Samples.Count > 0)
		{
			description.SetCluster(cluster);
		}
		else
		{
			ClusterOperations.Restore(((CandidateHolder)description.GetCluster()).Index.Samples, 
				motionObject, 
				false);
		}

		// Whichever holder the branch above left in place gets close clusters merged, human
		// refinement for a HumanDescription, and a final normalization.
		ClusterOperations.MergeClose(((CandidateHolder)description.GetCluster()).Index.Samples);

		if (description is HumanDescription)
		{
			ClusterOperations.RefineHuman(((CandidateHolder)description.GetCluster()).Index.Samples);
		}

		ClusterOperations.Normalize(((CandidateHolder)description.GetCluster()).Index.Samples);
	}

	/// <summary>
	/// Вывод информации о типах точек - для визуализации процесса описания 
	/// распознавания объекта и проверки корректности способа описания объекта
	/// </summary>
	public static void DrawPartBars(Bitmap bitmap, 
		int width, 
		int height, 
		int column, 
		int row, 
		List<ClusterSummary> summaries, 
		HumanIndex.HumanParts part, 
		int cellSize, 
		string caption, 
		Pen[] pens)
	{
		// Each bar takes a barSize-wide slot. drawnCount, not n, picks the slot, so only the
		// requested part's summaries are packed left to right.
		int barSize = 40;

		Graphics graphics = Graphics.FromImage(bitmap);

		int drawnCount = 0;
		double maxWeight = 0;

		// The largest weight across all summaries, not just this part, sets the scale.
		for (int k = 0; k < summaries.Count; k++)
		{
			if (summaries[k].Weight > maxWeight)
			{
				maxWeight = summaries[k].Weight;
			}
		}

		using (Font captionFont = new Font("Arial", 10))
		{
			graphics.DrawString(caption, 
				captionFont,
				Brushes.White,
				column * cellSize, 
				row * cellSize);
		}

		for (int n = 0; n < summaries.Count; n++)
		{
			if (summaries[n].PartId == (byte)part)
			{
				graphics.FillRectangle(Brushes.White,
					column * cellSize + drawnCount * barSize + 1,
					row * cellSize + 19,
					barSize + 2,
					barSize + 2);

				using (SolidBrush weightBrush = new SolidBrush(
						Color.FromArgb(
							255,
							(int)summaries[n].Red,
							(int)summaries[n].Green,
							(int)summaries[n].Blue)))
				{
					// The side is barSize times the square root of the weight ratio, so area
					// tracks weight. For example, a quarter of maxWeight gives a 20-pixel square.
					graphics.FillRectangle(weightBrush,
						column * cellSize + drawnCount * barSize + 2,
						row * cellSize + 20,
						(int)(barSize * Math.Sqrt(summaries[n].Weight / maxWeight)),
						(int)(barSize * Math.Sqrt(summaries[n].Weight / maxWeight)));
				}

				Pen pen = Pens.Black;

				// Pens are picked by position in the full list; summaries beyond the array's
				// length get black.
				if (n < pens.Length)
				{
					pen = pens[n];
				}

				graphics.DrawLine(pen,
					column * cellSize + drawnCount * barSize + 2,
					row * cellSize + 19,
					column * cellSize + drawnCount * barSize + 2 + barSize,
					row * cellSize + 19);

				using (Font weightFont = new Font("Arial", 6))
				{
					graphics.DrawString(summaries[n].Weight.ToString("0.000"),
						weightFont,
						Brushes.Black,
						column * cellSize + drawnCount * barSize + 2,
						row * cellSize + 12 + barSize);
				}

				// Invalid summaries get a red cross in the top-left 10-pixel corner of their
				// square.
				if (!summaries[n].IsValid)
				{
					graphics.DrawLine(Pens.Red,
						column * cellSize + drawnCount * barSize + 3,
						row * cellSize + 3 + 20,
						column * cellSize + drawnCount * barSize + 13,
						row * cellSize + 13 + 20);

					graphics.DrawLine(Pens.Red,
						column * cellSize + drawnCount * barSize + 3,
						row * cellSize + 13 + 20,
						column * cellSize + drawnCount * barSize + 13,
						row * cellSize + 3 + 20);
				}
				drawnCount++;
			}
		}

		graphics.Dispose();
	}

	public static void DrawPartEllipses(Bitmap bitmap, 
		int width, 
		int height, 
		List<ClusterSummary> summaries, 
		HumanIndex.HumanParts part,
		int cellSize,
		string caption,
		Pen[] pens)
	{
		Graphics graphics = Graphics.FromImage(bitmap);
		for (int n = 0; n < summaries.Count; n++)
		{
			ClusterSummary summary = summaries[n];
			if (summaries[n].IsValid && summary.PartId == (byte)part)
			{
				// The circle's area equals Weight times width·height. With width 100, height 100
				// and Weight 0.04 the diameter is 22 after truncation.
				int diameter = (int)(2 * Math.Sqrt(width * height * summary.Weight / Math.PI));

				Pen pen = new Pen(
					Color.FromArgb(
						255, 
						(int)summary.Red, 
						(int)summary.Green, 
						(int)summary.Blue));

				pen.Width = 5;

				// X and Y are scaled by the bitmap size and used as the top-left corner of the
				// bounding box, not the centre.
				graphics.DrawEllipse(pen,
					(int)(summary.X * width),
					(int)(summary.Y * height),
					diameter, diameter);

				pen.Dispose();
			}
		}

		graphics.Dispose();
	}
	#endregion
}
