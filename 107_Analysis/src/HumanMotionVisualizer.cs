/*
 * Indexes human motion objects and renders a debug bitmap of them. DrawHumanOverlay scales the
 * image up and outlines the given rectangles. For each object with a human description, it paints
 * active sample points in per-sample colours, outlines head and torso bands taken from the
 * description's grid region, and adds labelled part bars to the right. CreateIndex and
 * CreateDescriptor override the base indexer hooks and accept only human descriptions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.ObjectIndexing;
using System.Runtime.CompilerServices;

public class HumanMotionVisualizer : MotionIndexer
{
    public HumanMotionVisualizer()
        : base()
    {
        // Both settings are assigned after base() runs, so these values are the ones the instance
        // ends up with.
        this.MinimumClusterSize = 5;

        this.Clusterer = new ClusterOperations();
    }

    // Формирование выходной картинки (отладочной)  
    public static Bitmap DrawHumanOverlay(ImageData image, MotionMap motionMap, int scale, List<Rectangle> rectangles)
    {
        int width = image.Size.Width;
        int height = image.Size.Height;

        // Every coordinate drawn below is multiplied by scale, because the bitmap is built at the
        // scaled size.
        Bitmap bitmap = BitmapFactory.CreateBitmap(width, height, image.Data, scale);
        Graphics graphics = Graphics.FromImage(bitmap);

        if (rectangles != null)
        {
            for (int i = 0; i < rectangles.Count; i++)
            {
                // The second rectangle is inset by one pixel on each side, which gives each given
                // rectangle a two-pixel green border.
                graphics.DrawRectangle(Pens.Green, rectangles[i].Left * scale, rectangles[i].Top * scale, rectangles[i].Width * scale, rectangles[i].Height * scale - 1);  
                graphics.DrawRectangle(Pens.Green, rectangles[i].Left * scale + 1, rectangles[i].Top * scale + 1, rectangles[i].Width * scale - 2, rectangles[i].Height * scale - 3);
                  
            }
        }

        if (motionMap != null)
        {
            // Each sample index j takes pens[j]. Samples past the end of the array keep the last
            // pen assigned, or black if the array is empty.
            Pen[] array = ColorConverter.CreatePens();   // Подготовка цветов отладочной картинки

            foreach (MotionObject motionObject in motionMap.motionObjects)
            {
                if (motionObject.ObjectDescription is HumanDescription)   // for Human
                {
                    HumanDescription humanDescription = (HumanDescription)motionObject.ObjectDescription;
                    System.Windows.Rect bounds = humanDescription.Response;

                    Pen pen2 = Pens.Black;

                    ObjectIndex objectIndex = ((CandidateHolder)humanDescription.GetCandidateHolder()).Index;

                    for (int j = 0; j < objectIndex.Samples.Count; j++)
                    {
                        // Клеим столько цветов, сколько есть
                        if (j < array.Length) 
                        {
                            pen2 = array[j];
                        }

                        ClusterSummary summary = objectIndex.Samples[j];

                        // Inactive samples and samples with zero weight are not drawn, but they
                        // still advance the pen choice.
                        if (summary.IsActive && summary.Weight != 0)
                        {
                            for (int k = 0; k < summary.PointCount; k++)
                            {
                                // Points with a negative coordinate are skipped. Each remaining
                                // point becomes a scale-by-scale square at its scaled position.
                                if (summary.PointsX[k] >= 0 && summary.PointsY[k] >= 0)
                                {
                                    graphics.DrawRectangle(pen2, summary.PointsX[k] * scale, summary.PointsY[k] * scale, scale, scale);
                                }
                            }
                        }
                    }

                    // The region's StartRow and Row split the response box vertically into head
                    // and torso bands.
                    GridRegion head = humanDescription.GetRegion() as GridRegion;
                    // For example, with bounds Y=10 and Height=60, StartRow=2 and Row=12, the head
                    // is Y=12 with height 10 and the torso is Y=22 with height 48.
                    MotionRegionInfo face = new MotionRegionInfo { Part = HumanIndex.HumanParts.Head, Bounds = new Rectangle((int)bounds.X, (int)bounds.Y + head.StartRow, (int)bounds.Width, head.Row - head.StartRow) };
                    MotionRegionInfo body = new MotionRegionInfo { Part = HumanIndex.HumanParts.Torso, Bounds = new Rectangle((int)bounds.X, (int)bounds.Y + head.Row, (int)bounds.Width, (int)bounds.Height - head.Row) };

                    graphics.DrawRectangle(Pens.Yellow, face.Bounds.Left * scale, face.Bounds.Top * scale, face.Bounds.Width * scale, face.Bounds.Height * scale - 1);
                    graphics.DrawRectangle(Pens.Aqua, body.Bounds.Left * scale, body.Bounds.Top * scale, body.Bounds.Width * scale, body.Bounds.Height * scale - 1);

                    // The three bar groups sit just right of the response box, 20 and 40 units
                    // apart, for torso, legs and the unknown part.
                    MotionIndexer.DrawPartBars(bitmap, width, height, (int)bounds.Right + 1, (int)bounds.Top, objectIndex.Samples, HumanIndex.HumanParts.Torso, scale, Localization.Strings.Tracker.Plugins.Body, array);
                    MotionIndexer.DrawPartBars(bitmap, width, height, (int)bounds.Right + 1, (int)bounds.Top + 20, objectIndex.Samples, HumanIndex.HumanParts.Legs, scale, Localization.Strings.Tracker.Plugins.Legs, array);
                    MotionIndexer.DrawPartBars(bitmap, width, height, (int)bounds.Right + 1, (int)bounds.Top + 40, objectIndex.Samples, HumanIndex.HumanParts.Unknown, scale, Localization.Strings.Tracker.Plugins.Back, array);
                }
            }
        }
        // The graphics object is disposed here, but the bitmap is returned to the caller, who then
        // owns it.
        graphics.Dispose();
        return bitmap;
    }

    protected override ObjectIndex CreateIndex(IMotionObjectDescription description)
    {
        // Any description that is not a HumanDescription yields a null index.
        HumanDescription humanDescription = description as HumanDescription;
        ObjectIndex result;
        if (humanDescription == null)
        {
            result = null;
        }
        else
        {
            // The new index copies the description's dense-clustering flag and finalized flag, and
            // takes its classifier weight as Score.
            result = new HumanIndex
            {
                UseDenseClustering = humanDescription.GetUseDenseClustering(),
                IsFinalized = humanDescription.GetIsFinalized(),
                Score = humanDescription.ClassifierWeight
            };
        }
        return result;
    }

    protected override MotionDescriptionBase CreateDescriptor(MotionObject motionObject)
    {
        // The "as" cast returns null when the object's description is not a HumanDescription.
        return motionObject.ObjectDescription as HumanDescription;
    }
}
