/*
 * Builds human-specific indexes and descriptions for the motion indexing base class, and draws a
 * debug bitmap of detections. DrawHumanIndex turns grayscale frame data into a zoomed bitmap and
 * outlines the given rectangles. Then, for each motion object whose description is a
 * HumanDescription, it paints the pixels of its active parts in palette colours, outlines two
 * bands of its response zone and draws part bars beside it. The two overrides give null for
 * objects that do not carry a HumanDescription.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.ObjectIndexing;
using Strings = Localization.Strings;

public class HumanIndexer : MotionIndexerBase
{
    #region Конструкторы

    public HumanIndexer()
    {
        ClusterSize = 5;
        Clusterer = new MotionClusterer();
    }

    #endregion
    #region Функции

    /// <summary>
    /// Returns a new bitmap that the caller owns; frame coordinates are multiplied by zoom, so one
    /// image pixel becomes a zoom-by-zoom block, and a null rectangles list or null result skips
    /// that layer.
    /// </summary>
    public static System.Drawing.Bitmap DrawHumanIndex(ImageData imageData, MotionMap result, int zoom, List<System.Drawing.Rectangle> rectangles)
    {
        var imgHeigth = imageData.Size.Height;
        var imgWidth = imageData.Size.Width;

        var bmp = BitmapFactory.GrayScaleBitmap(imgWidth, imgHeigth, imageData.Data, zoom);
        var imgray = System.Drawing.Graphics.FromImage(bmp);

        if (rectangles != null)
        {
            foreach (var rect in rectangles)
            {
                
            // Two nested outlines, the second inset by one pixel, form a two-pixel green frame;
            // e.g. with zoom 2, a 10x10 rect at (3,4) gives an outer box at (6,8) 20 wide and 19
            // high and an inner box at (7,9) 18 wide and 17 high.
            imgray.DrawRectangle(
                System.Drawing.Pens.Green,
                rect.Left*zoom,
                rect.Top*zoom,
                rect.Width*zoom,
                (rect.Height*zoom)-1
                );
            imgray.DrawRectangle(
                System.Drawing.Pens.Green,
                rect.Left * zoom +1,
                rect.Top * zoom+1,
                rect.Width * zoom -2,
                (rect.Height * zoom)-3
                );
            }
        }

        if (result != null)
        {
            var pens = ColorConversion.GetPalettePens();
            foreach (var obH in result.motionObjects)
            {
                if (obH.ObjectDescription is HumanDescription)
                {
                    var hd = obH.ObjectDescription as HumanDescription;
                    var zone = hd.Response;
                    var redPen = System.Drawing.Pens.Black;
                    // The direct cast throws InvalidCastException if GetIndex returns an index of
                    // another type.
                    var constr = (MacroscopIndex)hd.GetIndex();
                    var hm = constr.Pattern;
                    // Part j uses palette pen j; parts beyond the palette length keep the last pen
                    // assigned, or black if the palette is empty.
                    for (int j = 0; j < hm.Parts.Count; j++)
                    {
                        if (j < pens.Length)
                        {
                            redPen = pens[j];
                        }
                        var phperson = hm.Parts[j];
                        // Only active parts with a nonzero cluster id are painted; entries
                        // negative in either coordinate array are skipped, and each remaining
                        // pixel is drawn as a zoom-sized square.
                        if (phperson.IsActive && phperson.ClusterId != 0)
                        {
                            for (int i = 0; i < phperson.PixelCount; i++)
                            {
                                if (phperson.PixelIndices[i] >= 0 && phperson.PixelOffsets[i] >= 0)
                                    imgray.DrawRectangle(redPen, phperson.PixelIndices[i] * zoom, phperson.PixelOffsets[i] * zoom, zoom, zoom);
                            }
                        }
                    }

                    // Row and Column act as vertical offsets from the top of the response zone:
                    // the yellow band runs from Row to Column, the aqua band from Column to the
                    // zone's bottom, both as wide as the zone.
                    var imt = hd.GetTopology() as GridCell;

                    var im_border_t = new MotionRegion { Channel = 2, Bounds = new System.Drawing.Rectangle((int)zone.X, 
                        (int)zone.Y + imt.Row, (int)zone.Width, imt.Column - imt.Row)};
                    var im_border_l = new MotionRegion { Channel = 3, Bounds = new System.Drawing.Rectangle((int)zone.X, 
                        (int)zone.Y + imt.Column, (int)zone.Width, (int)zone.Height - imt.Column)};

                    imgray.DrawRectangle(
                        System.Drawing.Pens.Yellow,
                        im_border_t.Bounds.Left * zoom,
                        im_border_t.Bounds.Top * zoom,
                        im_border_t.Bounds.Width * zoom,
                        (im_border_t.Bounds.Height * zoom) - 1
                    );
                    imgray.DrawRectangle(
                        System.Drawing.Pens.Aqua,
                        im_border_l.Bounds.Left * zoom,
                        im_border_l.Bounds.Top * zoom,
                        im_border_l.Bounds.Width * zoom,
                        (im_border_l.Bounds.Height * zoom) - 1
                        );
                    


                    // The three bar rows start one unit right of the zone and are 20 image units
                    // apart vertically.
                    DrawPartBars(bmp, imgWidth, imgHeigth, (int) zone.Right + 1, (int) zone.Top, hm.Parts,
                        HumanIndex.HumanParts.Torso, zoom,
                        Strings.Tracker.Plugins.Body, pens);
                    DrawPartBars(bmp, imgWidth, imgHeigth, (int) zone.Right + 1, (int) zone.Top + 20, hm.Parts,
                        HumanIndex.HumanParts.Legs, zoom,
                        Strings.Tracker.Plugins.Legs, pens);

                    DrawPartBars(bmp, imgWidth, imgHeigth, (int) zone.Right + 1, (int) zone.Top + 40, hm.Parts,
                        HumanIndex.HumanParts.Unknown, zoom,
                        Strings.Tracker.Plugins.Back, pens);
                }
            }
        }
        imgray.Dispose();
        return bmp;
    }

    protected override ObjectIndex CreateIndex(IMotionObjectDescription description)
    {
        var hd = description as HumanDescription;
        // The index copies the user-drawn flag, the mixture-distribution flag and the classifier
        // weight from the description.
        return hd == null ? null : new HumanIndex
        {
            IsFlagged = hd.IsDrawnByUser(),
            IsComplete = hd.IsObtainedByMixtureDistribution(),
            Score = hd.ClassifierWeight
        };
    }

    protected override MotionObjectDescription CreateDescription(MotionObject mo)
    {
        return (mo.ObjectDescription as HumanDescription);
    }
    #endregion
}
