/*
 * Shared state of a detected object: a bounding box, an optional silhouette byte mask, a weight, a
 * score and an Id, with read-only coordinate accessors and a mark flag; each subclass turns this
 * state into its own description type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Gardalor.Analysis.ObjectIndexing;
using Gardalor.Analysis;

using System.Drawing;


public abstract class DetectedObjectBase
{
    public Rectangle Bounds;
    public byte[] silhouette;
    public List<LayerStack> layers;
    public double weight;
    /// <summary>
    /// Stays -1 only when the parameterless constructor is used.
    /// </summary>
    public readonly int Id = -1;
    public double score;
    private bool isMarked;

    public abstract IMotionObjectDescription CreateDescription(bool tracked);

    protected DetectedObjectBase()
    {
    }

    protected DetectedObjectBase(int x, int y, int width, int height, double probability, int index, double area)
    {
        Bounds = new Rectangle(x, y, width, height);
        silhouette = null;
        Id = index;
        // The probability is kept as weight and the area as score.
        weight = probability;
        score = area;
    }

    /// <summary>
    /// Stores the array reference as given; HasSilhouette checks its contents.
    /// </summary>
    public void SetSilhouette(byte[] silhouette)
    {
        this.silhouette = silhouette;
    }

    public int X
    {
        get
        {
            return Bounds.Left;
        }
    }
    public int Y
    {
        get
        {
            return Bounds.Top;
        }
    }
    public int Width
    {
        get
        {
            return Bounds.Width;
        }
    }
    public int Height
    {
        get
        {
            return Bounds.Height;
        }
    }

    public bool HasSilhouette()
    {
        if (silhouette == null)
            return false;

        // An all-zero mask counts the same as no mask.
        return silhouette.Any(t => t > 0);
    }

    public bool IsMarked
    {
        get
        {
            return isMarked;
        }
        set
        {
            this.isMarked = value;
        }
    }
}
