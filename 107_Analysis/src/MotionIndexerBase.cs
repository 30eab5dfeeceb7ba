/*
 * Turns one detected motion object into a clustered appearance index, records it in a track
 * archive, and draws cluster statistics for one body part. Subclasses supply the description and
 * index factories. IndexMotionObject calls CreateDescription, then CreateIndex, clusters the
 * object's pixels, keeps only active clusters, then stores the index with a cropped bitmap in
 * Store. Clusterer and Store are instance fields, so the archive builds up across calls on one
 * indexer. Norms are calibrated, saved, refined for human descriptions and calibrated again, in
 * that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.Clustering;
using Gardalor.Analysis.ObjectIndexing;
using System.Drawing;
using System.Windows;

public abstract class MotionIndexerBase
{
    /// <summary>
    /// Passed unchanged to every Clusterizer call as its size argument.
    /// </summary>
    protected int ClusterSize = 5;

    protected MotionClusterer Clusterer =
        new MotionClusterer();

    /// <summary>
    /// Shared by every call on this instance: each call that keeps at least one cluster trims it
    /// and then registers one more object.
    /// </summary>
    protected TrackArchive Store =
        new TrackArchive();

    /// <summary>
    /// Returning null makes IndexMotionObject stop before clustering, leaving the description's
    /// index and the archive unchanged.
    /// </summary>
    protected abstract ObjectIndex CreateIndex(IMotionObjectDescription description);

    /// <summary>
    /// Returning null ends IndexMotionObject at once, before any index is created.
    /// </summary>
    protected abstract MotionObjectDescription CreateDescription(MotionObject motionObject);

    /// <summary>
    /// Create clasification for motion object
    /// </summary>
    /// <param name="motionObjectIndex">Index of motion object in motionMap.motionObjects</param>
    /// <param name="image">Imege the motion object enveloped</param>
    /// <param name="motionMap">All detected motion objects</param>
    /// <param name="background">Background image</param>
    public void IndexMotionObject(int motionObjectIndex, MotionMap motionMap, ImageData image,
        BackgroundImage background)
    {
        // Runs on every call, even when the method later returns early.
        ColorConverter.Initialize();
        MotionObject motionObjectRust = motionMap.motionObjects[motionObjectIndex];
        // The same rectangle is used to normalize the kept clusters, to crop the stored bitmap and
        // to register the object in Store.
        Rect rect = motionObjectRust.GetRect();

        MotionObjectDescription motionObject = CreateDescription(motionObjectRust);
        if (motionObject == null)
            return;

        ObjectIndex classificationData = CreateIndex(motionObject);
        if (classificationData == null)
            return;

        Clusterer.SetMethod(
            classificationData.IsFlagged
                ? ClusterizationMethod.Centroids
                : ClusterizationMethod.Centroids);

        // The clustering result replaces the index's Parts list; the filtering loop below then
        // works on it.
        classificationData.Parts = Clusterer.Clusterizer(
            motionObjectIndex, image, motionMap, motionObject.GetTopology(), ClusterSize,
            background);

        //отбрасываем кластера, не подходящие
        for (int i = classificationData.Parts.Count - 1; i >= 0; i--)
        {
            // Walks backwards so RemoveAt does not shift clusters not yet visited: with three
            // clusters and index 1 inactive, removing it moves the old index 2 into slot 1, which
            // is already done.
            ClusterStatistics pixelCluster = classificationData.Parts[i];
            if (pixelCluster.IsActive)
            {
                pixelCluster.NormalizeToBounds(rect);
            }
            else //delete
            {
                classificationData.Parts.RemoveAt(i);
            }
        }

        //if last cluster deleted
        if (0 == classificationData.Parts.Count)
        {
            // With no active cluster left, the description gets a null index and the archive is
            // neither trimmed nor extended.
            motionObject.SetIndex(null);
            return;
        }
        // The new index is created from whether the motion map is segmented, and it carries the
        // filtered clusters as its Pattern.
        motionObject.SetIndex(new MacroscopIndex(MotionGeometry.IsSegmented(motionMap)));
        ((MacroscopIndex)(motionObject.GetIndex())).
            Pattern = classificationData;
        //по нормам и центроидам кластеров определяем индекс
        Store.TrimOldest();

        // The casts truncate the double bounds, for example Left 10.7 becomes 10 and Width 20.9
        // becomes 20.
        var rectangle = new Rectangle((int)rect.Left, (int)rect.Top, (int)rect.Width, (int)rect.Height);

        Bitmap objImageBitmap =
            ImageConversion.ImageRegionToBitmap(image, rectangle);

        // The returned position selects this object's group in Store.Groups. That group is read on
        // the next step, and the timestamp is local time.
        int indexInIndexbase = Store.RegisterObject(rect, DateTime.Now,
            motionObject.GetIndex(), objImageBitmap);

        // The group's latest-frame index must be of the same index type, or the cast throws
        // InvalidCastException.
        MacroscopIndex mo =
            (MacroscopIndex)MotionFeatureExtractor2.TrackLatestFrame(Store.Groups[indexInIndexbase]);

        MotionClusterer.CalibrateNorms(mo.Pattern.Parts);

        // If the group's latest index still has clusters, it replaces the fresh index, and the
        // later steps work on it. Otherwise the fresh index stays, and FilterClusters runs on its
        // clusters.
        if (mo.Pattern.Parts.Count > 0)
        {
            motionObject.SetIndex(mo);
        }
        else
        {
            MotionClusterer.FilterClusters(((MacroscopIndex)(motionObject.GetIndex())).
           Pattern.Parts, motionObjectRust, false);
        }

        //отвечает за сохранение норм КЛАСТЕРОВ объектов, УЖЕ НАХОДЯЩИХСЯ в базе классификации объектов (в PictureBox-ах)
        MotionClusterer.SaveClusterNorms(((MacroscopIndex)(motionObject.GetIndex())).
            Pattern.Parts);

        // Body-part refinement applies only to human descriptions. It runs after the norms are
        // saved, so the saved norms are the unrefined ones, and the final CalibrateNorms sees the
        // refined clusters.
        if (motionObject is HumanDescription)
        {
            //меняем/добавляем пиксели на КОНКРЕТНЫХ частях тела для последующей классификации (палец-голова,локти-торс, колени-ноги)
            MotionClusterer.RefineBodyParts(((MacroscopIndex)(motionObject.GetIndex())).
            Pattern.Parts);
        }

        //(recalculated) калибровка норм
        //уже после того, как на объекте и его кластерных нормах поработала RefineBodyParts
        MotionClusterer.CalibrateNorms(((MacroscopIndex)(motionObject.GetIndex())).
            Pattern.Parts);
    }

    /// <summary>
    /// Draws objectName, then one square per cluster whose ClusterId equals part. Each square is
    /// filled with the cluster's mean colour and has a side of 40 * sqrt(Density / highest
    /// Density). For example, 0.1 against a highest density of 0.4 gives 40 * 0.5 = 20 px.
    /// </summary>
    public static void DrawPartBars(Bitmap bitmap, int imageWidth, int imageHeight,
        int norm_x, int norm_y, List<ClusterStatistics> clusters, HumanIndex.HumanParts part,
        int zoom, string objectName, System.Drawing.Pen[] table_clusters_color)
    {
        // Slot width: the n-th matching cluster starts n * 40 px to the right of norm_x * zoom.
        const int clusterSizeOnDraw = 40;
        Graphics graphics = Graphics.FromImage(bitmap);
        int skipped = 0;
        // The highest density is taken over all clusters, including other parts and inactive ones,
        // so square sizes compare across parts.
        double centroidBestCorrelation = 0.0d;
        for (int id = 0; id < clusters.Count; id++)
        {
            if (clusters[id].Density >
                centroidBestCorrelation)
            {
                centroidBestCorrelation = clusters[id].Density;
            }
        }
        graphics.DrawString(objectName, new System.Drawing.Font("Arial", 10),
    new System.Drawing.SolidBrush(System.Drawing.Color.White), norm_x * zoom, norm_y * zoom);
        for (int id = 0; id < clusters.Count; id++)
        {
            if (clusters[id].ClusterId ==
                (byte)part)
            {
                // A white frame one pixel wider on each side is painted behind the coloured
                // square.
                graphics.FillRectangle(new SolidBrush(Color.White), norm_x * zoom + skipped * clusterSizeOnDraw + 1, norm_y * zoom + 19,
                    clusterSizeOnDraw + 2, clusterSizeOnDraw + 2);
                // Color.FromArgb throws ArgumentException if any mean component, after the int
                // cast, is outside 0..255.
                graphics.FillRectangle(new SolidBrush(Color.FromArgb(
                    0xFF,
                    (int)clusters[id].MeanRed,
                    (int)clusters[id].MeanGreen,
                    (int)clusters[id].MeanBlue)),
                    norm_x * zoom + skipped * clusterSizeOnDraw + 2, norm_y * zoom + 20, (int)(clusterSizeOnDraw * System.Math.Sqrt(clusters[id].Density / centroidBestCorrelation)), (int)(clusterSizeOnDraw * System.Math.Sqrt(clusters[id].Density / centroidBestCorrelation)));
                System.Drawing.Pen color = System.Drawing.Pens.Black;
                // The pen is chosen by the cluster's position in the whole list, not among
                // matching clusters; positions past the table use black.
                if (id < table_clusters_color.Length)
                {
                    color = table_clusters_color[id];
                }
                graphics.DrawLine(color, norm_x * zoom + skipped * clusterSizeOnDraw + 2, norm_y * zoom + 19,
                    norm_x * zoom + skipped * clusterSizeOnDraw + 2 + clusterSizeOnDraw, norm_y * zoom + 19);
                // Density is printed with three decimals, for example 0.1234 as "0.123".
                graphics.DrawString(clusters[id].Density.ToString("0.000")
                    , new System.Drawing.Font("Arial", 6),
                    new System.Drawing.SolidBrush(System.Drawing.Color.Black), norm_x * zoom + skipped * clusterSizeOnDraw + 2, norm_y * zoom + 12 + clusterSizeOnDraw);
                // Inactive clusters get a 10 px red cross in the square's top-left corner.
                if (!clusters[id].IsActive)
                {
                    graphics.DrawLine(System.Drawing.Pens.Red,
          norm_x * zoom + skipped * clusterSizeOnDraw + 3, norm_y * zoom + 3 + 20, norm_x * zoom + skipped * clusterSizeOnDraw + 13, norm_y * zoom + 13 + 20);
                    graphics.DrawLine(System.Drawing.Pens.Red,
                         norm_x * zoom + skipped * clusterSizeOnDraw + 3, norm_y * zoom + 13 + 20, norm_x * zoom + skipped * clusterSizeOnDraw + 13, norm_y * zoom + 3 + 20);
                }
                // Counts the clusters drawn so far, which moves the next match one slot to the
                // right.
                skipped++;
            }
        }
        graphics.Dispose();
    }

    /// <summary>
    /// нарисовать кружки в центрах кластеров поверх переданных картинок пронумерованных норм кластера
    /// </summary>
    /// <param name="bitmap">картинка с нормой кластера</param>
    /// <param name="imageWidth">норма ширины</param>
    /// <param name="imageHeight">норма высоты</param>
    /// <param name="clusters">список кластеров</param>
    /// <param name="part">часть тела. HEAD, TORSO или LEGS</param>
    /// <param name="objectName">имя объекта, для автоматической генерации имени эталона</param>
    /// <param name="table_clusters_color">цвет кластера</param>
    public static void DrawPartCircles(Bitmap bitmap, int imageWidth, int imageHeight,
        List<ClusterStatistics> clusters, HumanIndex.HumanParts part,
       int zoom, string objectName, System.Drawing.Pen[] table_clusters_color)
    {
        // Draws one 5 px circle in the mean colour for each active cluster of the given part.
        Graphics graphics = Graphics.FromImage(bitmap);
        for (int id = 0; id < clusters.Count; id++)
        {
            ClusterStatistics cluster = clusters[id];
            if (clusters[id].IsActive && cluster.ClusterId == (byte)part)
            {
                // Gives a circle whose area is Density times imageWidth * imageHeight. For
                // example, 100 x 100 with Density 0.1 gives area 1000 and a diameter of about 35.
                int diam = (int)(2 * System.Math.Sqrt(imageWidth * imageHeight * cluster.Density / System.Math.PI));
                System.Drawing.Pen pen = new System.Drawing.Pen(new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(
                0xFF,
                (int)cluster.MeanRed,
                (int)cluster.MeanGreen,
                (int)cluster.MeanBlue)));
                pen.Width = 5;
                // The normalized point becomes the circle's bounding-box corner, so the circle
                // extends right and down from it.
                graphics.DrawEllipse(pen, (int)(cluster.NormalizedX * imageWidth), (int)(cluster.NormalizedY * imageHeight), diam, diam);
                // Disposed each pass, because a new pen is made for every drawn cluster.
                pen.Dispose();
            }
        }
        graphics.Dispose();
    }

}
