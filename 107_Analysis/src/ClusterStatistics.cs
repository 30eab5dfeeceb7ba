/*
 * Holds the summary of one color cluster: pixel-weighted mean position and color, a color triple
 * derived from those means by ColorConverter.ToLab, a density, and two parallel int arrays of
 * pixel coordinates. Instances are built from a ColorCluster, copied, merged pairwise when both
 * share an ObjectIndex, or rebuilt from a byte record. NormalizeToBounds fills the normalized
 * position and density relative to a rectangle. ToBytes and the byte[] constructor exchange only
 * the normalized, color and density fields plus ClusterId, never the pixel arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Analysis;

public class ClusterStatistics
{
	public const int DefaultCapacity = (int)'I';

    public double MeanRed, MeanGreen, MeanBlue;
    public double Hue, Saturation, Brightness;
    public double Density;
    public int ClusterId;
    public int ObjectIndex; //objix
    public double MeanX, MeanY;
    public int PixelCount;
    public double NormalizedX, NormalizedY;
    /// <summary>
    /// Parallel arrays: when filled from a ColorCluster, entry i of _pixelIndices is a pixel column
    /// and the same entry of _pixelOffsets its shifted row; only the first PixelCount entries
    /// count, since the capacity constructor and EnsureCapacity can make them longer.
    /// </summary>
    private int[] _pixelIndices, _pixelOffsets;

	/// <summary>
	/// Both getters hand out the live arrays, so writes through them change this instance.
	/// </summary>
	public int[] PixelIndices
	{
		get { return _pixelIndices;}
	}
	public int[] PixelOffsets
	{
		get { return _pixelOffsets; }
	}
    public int Mark;
	public bool IsSmall
	{
		get { return PixelCount < 4; }
	}
	public bool IsActive = true;

	public ClusterStatistics()
	{
		_pixelIndices = null;
		_pixelOffsets = null;
	}

	/// <summary>
	/// PixelCount stays 0 here; the arrays start zero-filled.
	/// </summary>
	public ClusterStatistics (int capacity)
	{
		_pixelIndices = new int [capacity];
		_pixelOffsets = new int [capacity];
	}

    /// <summary>
    /// Fresh arrays sized exactly to other.PixelCount keep the copy from sharing storage with the
    /// source; if the source arrays are null they stay zero-filled.
    /// </summary>
    public ClusterStatistics (ClusterStatistics other)
    {
        ObjectIndex = other.ObjectIndex;
        MeanX = other.MeanX;
        MeanY = other.MeanY;
        PixelCount = other.PixelCount;
        NormalizedX = other.NormalizedX;
        NormalizedY = other.NormalizedY;
        Density = other.Density;
        MeanRed = other.MeanRed;
        MeanGreen = other.MeanGreen;
        MeanBlue = other.MeanBlue;
        Hue = other.Hue;
        Saturation = other.Saturation;
        Brightness = other.Brightness;

        _pixelIndices = new int[other.PixelCount];
        _pixelOffsets = new int[other.PixelCount];

        if (other.PixelCount > 0 && other._pixelIndices != null && other._pixelOffsets != null)
        {
            // BlockCopy counts bytes, hence the sizeof(int) factor: 5 pixels copy 20 bytes.
            System.Buffer.BlockCopy(other._pixelIndices, 0, _pixelIndices, 0, PixelCount * sizeof(int));
            System.Buffer.BlockCopy(other._pixelOffsets, 0, _pixelOffsets, 0, PixelCount * sizeof(int));
        }

        ClusterId = other.ClusterId;
        IsActive = other.IsActive;
    }

	public ClusterStatistics (ClusterStatistics first, ClusterStatistics second)
	{
        IsActive = true;
        // Clusters of different objects are not merged: the instance keeps default fields except
        // IsActive, which is true.
        if (first.ObjectIndex != second.ObjectIndex) return;
		ObjectIndex = first.ObjectIndex;
		// With pixels on either side, the means are weighted by pixel count. For example, counts 10
		// and 30 with MeanX 2 and 6 give (20 + 180) / 40 = 5.
		if (first.PixelCount > 0 || second.PixelCount > 0)
		{
			// In this branch Density, NormalizedX and NormalizedY stay 0.
			PixelCount = first.PixelCount + second.PixelCount;
			MeanX = (first.MeanX * first.PixelCount + second.MeanX * second.PixelCount) / PixelCount;
			MeanY = (first.MeanY * first.PixelCount + second.MeanY * second.PixelCount) / PixelCount;

			//мат.ожидание
			MeanRed = (first.MeanRed * first.PixelCount + second.MeanRed * second.PixelCount) / PixelCount;
			MeanGreen = (first.MeanGreen * first.PixelCount + second.MeanGreen * second.PixelCount) / PixelCount;
			MeanBlue = (first.MeanBlue * first.PixelCount + second.MeanBlue * second.PixelCount) / PixelCount;
		}
		else
		{
			// With no pixels on either side, Density weights the means instead, and PixelCount,
			// MeanX and MeanY stay 0, which also leaves the pixel arrays null below.
			Density = first.Density + second.Density;
			NormalizedX = (first.NormalizedX * first.Density + second.NormalizedX * second.Density) / Density;
			NormalizedY = (first.NormalizedY * first.Density + second.NormalizedY * second.Density) / Density;

			//мат.ожидание
			MeanRed = (first.MeanRed * first.Density + second.MeanRed * second.Density) / Density;
			MeanGreen = (first.MeanGreen * first.Density + second.MeanGreen * second.Density) / Density;
			MeanBlue = (first.MeanBlue * first.Density + second.MeanBlue * second.Density) / Density;
		}

		ColorConverter.ToLab(MeanRed, MeanGreen, MeanBlue, ref Hue, ref Saturation, ref Brightness);

        // Pixels are concatenated, first then second, only when every source array exists and
        // holds at least its PixelCount entries; otherwise the arrays stay null although
        // PixelCount is the sum.
        if (PixelCount > 0 && first._pixelIndices != null && 
            first._pixelOffsets != null && 
            second._pixelIndices != null && 
            second._pixelOffsets != null &&
            first.PixelCount <= first._pixelIndices.Length &&
            first.PixelCount <= first._pixelOffsets.Length &&
            second.PixelCount <= second._pixelIndices.Length &&
            second.PixelCount <= second._pixelOffsets.Length)
        {
            _pixelIndices = new int[PixelCount];
            _pixelOffsets = new int[PixelCount];
            System.Buffer.BlockCopy(first._pixelIndices, 0, _pixelIndices, 0, first.PixelCount * sizeof(int));
            System.Buffer.BlockCopy(first._pixelOffsets, 0, _pixelOffsets, 0, first.PixelCount * sizeof(int));
            // Second's data lands after first's: with first.PixelCount 10 it starts at byte 40,
            // element 10.
            System.Buffer.BlockCopy(second._pixelIndices, 0, _pixelIndices, first.PixelCount * sizeof(int), second.PixelCount * sizeof(int));
            System.Buffer.BlockCopy(second._pixelOffsets, 0, _pixelOffsets, first.PixelCount * sizeof(int), second.PixelCount * sizeof(int));
        }

        // Identity and the active flag come from first, overriding the IsActive set at the start.
        ClusterId = first.ClusterId;
        IsActive = first.IsActive;

	}

	/// <summary>
	/// NormalizedX, NormalizedY and Density stay 0 until NormalizeToBounds is called.
	/// </summary>
	public ClusterStatistics (Gardalor.Analysis.ColorCluster cluster, int clusterId, int offsetY)
	{
        IsActive = true;

		ObjectIndex = cluster.objix;
		MeanX = cluster.x;
		MeanY = cluster.y;
		MeanRed = cluster.r;
		MeanGreen = cluster.g;
		MeanBlue = cluster.b;

		ColorConverter.ToLab(MeanRed, MeanGreen, MeanBlue, ref Hue, ref Saturation, ref Brightness);

		PixelCount = cluster.clpix.Count;
		_pixelIndices = new int[PixelCount];
		_pixelOffsets = new int[PixelCount];
		for (int i = 0; i < PixelCount; i++)
		{
			_pixelIndices[i] = cluster.clpix[i].Column;
			// Rows are shifted by offsetY: row 3 with offsetY 100 is stored as 103.
			_pixelOffsets[i] = cluster.clpix[i].Row + offsetY;
		}

        IsActive = cluster.active;
        ClusterId = clusterId;
	}

	/// <summary>
	/// The lists are copied into new arrays; count is stored as given and not checked against their
	/// lengths.
	/// </summary>
	public void SetPixels(List<int> indices, List<int> offsets, int count)
	{
		_pixelIndices = indices.ToArray();
		_pixelOffsets = offsets.ToArray();
		PixelCount = count;
	}

	/// <summary>
	/// Example: Left 10, Width 100 and MeanX 60 give NormalizedX 0.5; 200 pixels in a 100 by 50
	/// rectangle give Density 0.04 pixels per unit area.
	/// </summary>
	public void NormalizeToBounds(System.Windows.Rect bounds)
	{
		NormalizedX = (MeanX - bounds.Left) / bounds.Width;
		NormalizedY = (MeanY - bounds.Top) / bounds.Height;
		Density = PixelCount / (bounds.Width * bounds.Height);
	}

	/// <summary>
	/// Grows both arrays to hold extra more entries beyond PixelCount, keeping existing values and
	/// zero-filling the rest; PixelCount itself is unchanged. With PixelCount 5, extra 3 and length
	/// 6, both become length 8; with length 8 or more nothing happens.
	/// </summary>
	public void EnsureCapacity(int extra)
	{
		int required = PixelCount + extra;

		//увеличиваем кол-во элементов в кластере, добавляя пустые
		if (_pixelIndices.Length >= required) return;
		Array.Resize(ref _pixelIndices, required);
		Array.Resize(ref _pixelOffsets, required);
	}

    /// <summary>
    /// Builds an instance from normalized values only: no mean position, pixel count or pixel
    /// arrays.
    /// </summary>
    public ClusterStatistics (double normalizedX, double normalizedY, double red, double green, double blue, double density, int clusterId)
    {
        IsActive = true;
        NormalizedX = normalizedX;
        NormalizedY = normalizedY;
        MeanRed = red;
        MeanGreen = green;
        MeanBlue = blue;
        ColorConverter.ToLab(MeanRed, MeanGreen, MeanBlue, ref Hue, ref Saturation, ref Brightness);
        Density = density;
        ClusterId = clusterId;
    }

    /// <summary>
    /// Reads fields in the order ToBytes writes them; if the data is short the exception is passed
    /// to ErrorLogger.Log and fields read before the failure are kept.
    /// </summary>
    public ClusterStatistics (byte[] data)
    {
        IsActive = true;
        try
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream (data))
	        using (System.IO.BinaryReader reader = new System.IO.BinaryReader (stream))
            {
                NormalizedX = reader.ReadDouble ();
                NormalizedY = reader.ReadDouble ();
                MeanRed = reader.ReadDouble ();
                MeanGreen = reader.ReadDouble ();
                MeanBlue = reader.ReadDouble ();
                Hue = reader.ReadDouble ();
                Saturation = reader.ReadDouble ();
                Brightness = reader.ReadDouble ();
                Density = reader.ReadDouble ();
                ClusterId = (int)reader.ReadByte();
            }
        }
        catch (Exception ex) { ErrorLogger.Log (ex, ""); }
    }

    /// <summary>
    /// The record is nine 8-byte doubles then one byte, 73 bytes in all; on an exception it is
    /// logged and null is returned.
    /// </summary>
    public byte[] ToBytes ()
    {
        try
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream (128))
            using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter (stream))
            {
                writer.Write (NormalizedX);
                writer.Write (NormalizedY);
                writer.Write (MeanRed);
                writer.Write (MeanGreen);
                writer.Write (MeanBlue);
                writer.Write (Hue);
                writer.Write (Saturation);
                writer.Write (Brightness);
                writer.Write (Density);
                // Only ClusterId values 0 to 255 survive the round trip, since one byte is written
                // and ReadByte returns 0 to 255.
                writer.Write ((byte)ClusterId);
                stream.Flush ();
                return stream.ToArray ();
            }
        }
        catch (Exception ex) { ErrorLogger.Log (ex, ""); return null; }
    }
}
