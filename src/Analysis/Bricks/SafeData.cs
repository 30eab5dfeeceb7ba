/*
 * Managed wrappers that give indexed access to native-layout structs such as images, masks,
 * contours, rectangle and point arrays, grids, clusters and colours. Each wrapper holds its struct
 * in the inherited Target and exposes its fields under its own property names. Wrappers built from
 * managed arrays pin the array through a PinningHandle and store its address in the struct, and
 * DisposeInternalData releases that handle. Wrappers built from an existing struct or a raw
 * pointer pin nothing, so the memory they point at must outlive them.
 */
using System;

namespace Analysis.Bricks
{
    public class SafeImage : SafeData<Image>
    {
        /// <summary>
        /// Set only by the byte-array constructor; it stays null for the other constructors, so
        /// disposal then releases nothing.
        /// </summary>
        PinningHandle _dataPinner = null;
        internal SafeImage(Image target) : base(target) { }

        public int Width { get { return Target.Width; } }
        public int Height { get { return Target.Height; } }
        public int Stride { get { return Target.Stride; } }
        public UInt64 Time { get { return Target.Time; } }

        /// <summary>
        /// The pointer is stored as given, not pinned or copied, so the caller keeps the pixel
        /// memory valid while this wrapper is in use.
        /// </summary>
        unsafe public SafeImage(IntPtr data, Int32 Width, Int32 Height, Int32 Stride, UInt64 Time)
        {
            Target = new Image
            {
                DataPointer = (Byte*)data.ToPointer(),
                Width = Width,
                Height = Height,
                Stride = Stride,
                Time = Time
            };
        }

        unsafe public SafeImage(Byte[] data, Int32 Width, Int32 Height, Int32 Stride, UInt64 Time)
        {
            Target = new Image
            {
                Width = Width,
                Height = Height,
                Stride = Stride,
                Time = Time
            };

            // The array stays pinned until DisposeInternalData, so the stored pointer stays valid
            // for the wrapper's lifetime.
            _dataPinner = new PinningHandle(data);
            Target.DataPointer = (byte*)_dataPinner.Address;
        }

        protected override void DisposeInternalData()
        {
            // The null check covers wrappers that never pinned anything; clearing the field
            // afterwards makes a second call do nothing.
            if (null != _dataPinner)
                _dataPinner.Dispose();
            _dataPinner = null;
        }

        /// <summary>
        /// index counts bytes from DataPointer and goes through the raw pointer with no range
        /// check, so it must stay inside the buffer the image addresses; the setter writes straight
        /// into that buffer, including a pinned caller array.
        /// </summary>
        public unsafe Byte this[Int32 index]
        {
            get
            {
                return Target.DataPointer[(index)];
            }
            set
            {
                Target.DataPointer[(index)] = value;
            }
        }
    }

    public class SafeMask : SafeData<Cursor>
    {
        public int Width { get { return Target.Width; } }
        /// <summary>
        /// Height is read from Target.Length; the only constructor takes a Cursor, so the bytes
        /// always live in memory supplied with that Cursor.
        /// </summary>
        public int Height { get { return Target.Length; } }
        public unsafe Byte this[Int32 index]
        {
            get
            {
                return Target.Pointer[(index)];
            }
            set
            {
                Target.Pointer[(index)] = value;
            }

        }
        internal SafeMask(Cursor target) : base(target) { }
    }


    public class SafeContour : SafeData<TrackedBlob>
    {
        PinningHandle pinner = null;
        /// <summary>
        /// Count, Area and Length map onto Target.Id, X and Y respectively.
        /// </summary>
        public int Count { get { return Target.Id; } }
        public float Area { get { return Target.X; } }
        public float Length { get { return Target.Y; } }
        /// <summary>
        /// Reads Next[index] through the pointer with no range check, so index must be below Count.
        /// </summary>
        public unsafe Vector2 this[Int32 index]
        {
            get
            {
                return Target.Next[index];
            }
        }
        /// <summary>
        /// The PinningHandle is created before the null check; the count goes into Id and the
        /// pinned address into Next, while X and Y, read by Area and Length, are not set by this
        /// overload.
        /// </summary>
        unsafe public SafeContour(Vector2[] points)
        {
            pinner = new PinningHandle(points);
            if (points != null)
            {
                int N = points.Length;

                Target = new TrackedBlob
                {
                    Id = N,
                    Next = (Vector2*)pinner.Address
                };
            }
        }
        /// <summary>
        /// Same as the previous constructor, but it also stores length in Y and area in X.
        /// </summary>
        unsafe public SafeContour(float length, float area, Vector2[] points)
        {
            pinner = new PinningHandle(points);
            if (points != null)
            {
                int N = points.Length;

                Target = new TrackedBlob
                {
                    Y = length,
                    Id = N,
                    Next = (Vector2*)pinner.Address,
                    X = area
                };
            }
        }
        /// <summary>
        /// Wraps an existing struct without pinning; Next must point at memory that outlives this
        /// wrapper.
        /// </summary>
        internal SafeContour(TrackedBlob target) : base(target) { }

        protected override void DisposeInternalData()
        {
            if (null != pinner)
                pinner.Dispose();
            pinner = null;
        }
    }

    public class SafeRectArray : SafeData<CountedRef>
    {
        PinningHandle _rectsPinner = null;
        public int RectsCount { get { return Target.Count; } }

        public unsafe MotionVector this[Int32 index]
        {
            get
            {
                return Target.Target[index];
            }
        }

        unsafe public SafeRectArray(MotionVector[] rects)
        {
            // Target is set before the null check, so a null array yields a wrapper with nothing
            // pinned and whatever count a new CountedRef holds.
            Target = new CountedRef();
            if (rects != null)
            {
                int N = rects.Length;

                _rectsPinner = new PinningHandle(rects);

                // Pointer and count come from the same pinned array, so valid indexer arguments
                // run from 0 to N - 1.
                Target.Target = (MotionVector*)_rectsPinner.Address;
                Target.Count = N;
            }
        }

        internal SafeRectArray(CountedRef target) : base(target) { }

        protected override void DisposeInternalData()
        {
            if (null != _rectsPinner)
            {
                _rectsPinner.Dispose();
                _rectsPinner = null;
            }
        }
    }

    public class SafeAbsVectorMatrix : SafeData<VectorGrid>
    {
        /// <summary>
        /// Width and Height read Columns and Rows; the indexer takes the row first and the column
        /// second.
        /// </summary>
        public Int32 Width { get { return Target.Columns; } }
        public Int32 Height { get { return Target.Rows; } }

        public unsafe Size2 this[Int32 row, Int32 column]
        {
            // The cell offset is column plus row times Columns; for example, row 2, column 1 with 5
            // columns gives cell 11.
            get { return Target.Cells[column + row * Target.Columns]; }
        }

        internal SafeAbsVectorMatrix(VectorGrid target) : base(target) { }
    }

    public class SafeCluster : SafeData<NodeLink>
    {
        internal unsafe SafeCluster(NodeLink cluster)
        {
            // Builds a new NodeLink from the given one's Target and Payload only.
            Target = new NodeLink {
                Target = cluster.Target,
                Payload = cluster.Payload
            };
        }

        public Vector2 ClusterCenter { get { return Target.Payload; } }

        public unsafe SafeContour ClusterContour
        {
            get
            {
                // Each read dereferences Target.Target and wraps the pointed-to TrackedBlob in a
                // new, unpinned SafeContour, so the native contour must still be alive.
                return new SafeContour(*Target.Target);
            }
        }
    }

    public class SafeFloatImage : SafeData<FloatImage>
    {
        PinningHandle _pinner = null;
        internal unsafe SafeFloatImage(FloatImage image)
        {
            // Copies the dimensions and sample pointer without pinning; _pinner stays null, so
            // disposal leaves the native samples alone.
            Target = new FloatImage
            {
                XMin = image.XMin,
                YMin = image.YMin,
                Samples = image.Samples
            };
        }

        /// <summary>
        /// width goes into XMin and height into YMin, which Width and Height read back; data should
        /// hold at least width * height floats for the two-argument indexer to stay inside it, so 4
        /// by 3 needs 12.
        /// </summary>
        public unsafe SafeFloatImage(Int32 width, Int32 height, float[] data)
        {
            _pinner = new PinningHandle(data);
            Target = new FloatImage {
                XMin = width,
                YMin = height,
                Samples = (float*)_pinner.Address
            };
        }

        public int Width { get { return Target.XMin; } }
        public int Height { get { return Target.YMin; } }

        public unsafe float this[int index]
        {
            // Flat index into Samples with no range check.
            get { return Target.Samples[index]; }
        }

        public unsafe float this[Int32 row, Int32 column]
        {
            // The row step is XMin (width); for example, row 1, column 2 in an image of width 4
            // gives index 6.
            get { return Target.Samples[column + row * Target.XMin]; }
        }

        protected override void DisposeInternalData()
        {
            if (null != _pinner)
                _pinner.Dispose();
            _pinner = null;
        }
    }

    public class SafePointArray : SafeData<SizedBuffer>
    {
        PinningHandle _pinner = null;
        public unsafe SafePointArray(Vector2[] points)
        {
            // A null array returns before Target is set or anything is pinned, so
            // DisposeInternalData later finds _pinner null.
            if (points == null)
            {
                return;
            }
            Target = new SizedBuffer();
            int N = points.Length;
            _pinner = new PinningHandle(points);
            Target.Data = (Vector2*)_pinner.Address;
            Target.Length = N;
        }

        internal SafePointArray(SizedBuffer target) : base(target) { }

        public int PointsCount { get { return Target.Length; } }

        public unsafe Vector2 this[Int32 index]
        {
            get
            {
                return Target.Data[index];
            }
            set
            {
                // Writes through the pinned address, so it changes the caller's array element as
                // well.
                Target.Data[index] = value;
            }
        }

        protected override void DisposeInternalData()
        {
            if (null != _pinner)
            {
                _pinner.Dispose();
                _pinner = null;
            }
        }
    }

    public class SafeClusterColor : SafeData<Vector3>
    {
        internal SafeClusterColor(Vector3 target)
        {
            // Copies the three components; R, G and B read X, Y and Z.
            this.Target = new Vector3 { X = target.X, Y = target.Y, Z = target.Z };
        }

        public float R { get { return Target.X; } }
        public float G { get { return Target.Y; } }
        public float B { get { return Target.Z; } }
    }
}
