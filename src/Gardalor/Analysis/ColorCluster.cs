using System.Collections.Generic;
using System.IO;

namespace Gardalor.Analysis
{
    /// <summary>
    /// A cluster of an object's pixels of one colour, as the colour clusterers build it: its pixels
    /// (clpix), the running sums of their positions and colours (x1, y1, r1, g1, b1), the means and
    /// bounds derived from them, and the descriptor the index keeps (s*: position, colour, share of
    /// the object's pixels and radius, scaled to the object).
    /// </summary>
    public class ColorCluster
    {
        public List<PixelPoint> clpix = new List<PixelPoint>();
        // Pixels of clpix from this position on are still to be grown from.
        public int clpixPos0;
        public double clpixXMin, clpixXMax, clpixYMin, clpixYMax;

        public int objix;
        public int mrg;
        public int BaseColorNum;
        public bool active;
        public bool isgrey;

        public double x1, y1, r1, g1, b1;
        public double x, y, r, g, b;
        public double rc, gc, bc;
        public double sx, sy, sr, sg, sb, sn, srad;
        public double sh, ss, sv;
        public double rad, rad1, dy_del_dx;
        public double ymin, ymax;
        public byte rMin, rMax, gMin, gMax, bMin, bMax;

        public System.Drawing.Color Maxclustercolor;
        public cSpotClr[] ColorSpotCenters = new cSpotClr[6];
        public ClusterColor Color;
        // The colour class of the mean colour (ColorConverter.ClassifyColor).
        public ColorFlags Hue;

        /// <summary>
        /// Writes the descriptor, its length first, so that a reader can take the bytes of one
        /// cluster and hand them to Deserialize.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter body = new BinaryWriter(ms))
                {
                    body.Write(objix);
                    body.Write(sx);
                    body.Write(sy);
                    body.Write(sr);
                    body.Write(sg);
                    body.Write(sb);
                    body.Write(sn);
                    body.Write(srad);
                    body.Write(active);
                }
                byte[] bytes = ms.ToArray();
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
        }

        public void Deserialize(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                objix = reader.ReadInt32();
                sx = reader.ReadDouble();
                sy = reader.ReadDouble();
                sr = reader.ReadDouble();
                sg = reader.ReadDouble();
                sb = reader.ReadDouble();
                sn = reader.ReadDouble();
                srad = reader.ReadDouble();
                active = reader.ReadBoolean();
            }
        }
    }
}
