// Stands in for the vendor's face recognition SDK (FRsdk, namespaces Cognitec.FRsdk and .Enrollment) that 031's engine calls: it finds no eyes of its own (the whole picture is taken as one face, its eyes where a face filling it has them), makes a template from the picture's grey levels (16x16 cells, normalized) and matches templates by their correlation.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Cognitec.FRsdk
{
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public interface Image
    {
        IntPtr colorRepresentation();
        IntPtr grayScaleRepresentation();
        uint height();
        bool isColor();
        string name();
        uint width();
    }

    /// <summary>The SDK's configuration: its "key = value" lines, each value settable.</summary>
    public class Configuration
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public Configuration(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var i = line.IndexOf('=');
                    if (i > 0 && !line.TrimStart().StartsWith("#"))
                        _values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
        }

        public void setValue(string key, string value)
        {
            _values[key] = value;
        }

        public string getValue(string key)
        {
            string value;
            if (!_values.TryGetValue(key, out value))
                throw new Exception("no configuration value " + key);
            return value;
        }
    }

    /// <summary>A face template: the picture's normalized grey levels over 16x16 cells.</summary>
    public class FIR
    {
        internal const int Size = 16;
        internal readonly float[] Features;

        internal FIR(float[] features)
        {
            Features = features;
        }

        /// <summary>The bytes serialize writes.</summary>
        public uint size()
        {
            return (uint)(4 + Features.Length * 4);
        }

        public void serialize(Stream stream)
        {
            var writer = new BinaryWriter(stream);
            writer.Write(Features.Length);
            foreach (var f in Features)
                writer.Write(f);
            writer.Flush();
        }

        /// <summary>The template of an RGB24 (or grey) picture of the given size.</summary>
        internal static FIR FromPixels(byte[] pixels, int width, int height, int bytesPerPixel)
        {
            var cells = new float[Size * Size];
            var counts = new int[Size * Size];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                {
                    var p = (y * width + x) * bytesPerPixel;
                    var grey = bytesPerPixel == 1 ? pixels[p] : (pixels[p] + pixels[p + 1] + pixels[p + 2]) / 3f;
                    var cell = y * Size / height * Size + x * Size / width;
                    cells[cell] += grey;
                    counts[cell]++;
                }
            for (var i = 0; i < cells.Length; i++)
                cells[i] = counts[i] == 0 ? 0 : cells[i] / counts[i];
            var mean = cells.Average();
            var deviation = (float)Math.Sqrt(cells.Sum(c => (c - mean) * (c - mean)) / cells.Length);
            for (var i = 0; i < cells.Length; i++)
                cells[i] = deviation == 0 ? 0 : (cells[i] - mean) / deviation;
            return new FIR(cells);
        }

        internal static FIR FromImage(Image image)
        {
            int width = (int)image.width(), height = (int)image.height();
            var bytesPerPixel = image.isColor() ? 3 : 1;
            var pixels = new byte[width * height * bytesPerPixel];
            Marshal.Copy(image.isColor() ? image.colorRepresentation() : image.grayScaleRepresentation(), pixels, 0, pixels.Length);
            return FromPixels(pixels, width, height, bytesPerPixel);
        }

        /// <summary>The templates' correlation taken to 0..1 (1: the same grey pattern).</summary>
        internal float Similarity(FIR other)
        {
            var sum = 0f;
            for (var i = 0; i < Features.Length; i++)
                sum += Features[i] * other.Features[i];
            return (sum / Features.Length + 1) / 2;
        }
    }

    public class FIRBuilder
    {
        public FIRBuilder(Configuration configuration)
        {
        }

        public FIR build(Stream stream)
        {
            var reader = new BinaryReader(stream);
            var features = new float[reader.ReadInt32()];
            for (var i = 0; i < features.Length; i++)
                features[i] = reader.ReadSingle();
            return new FIR(features);
        }
    }

    public class Population
    {
        internal readonly List<KeyValuePair<string, FIR>> Members = new List<KeyValuePair<string, FIR>>();

        public Population(Configuration configuration)
        {
        }

        public void append(FIR fir, string name)
        {
            Members.Add(new KeyValuePair<string, FIR>(name, fir));
        }

        public void remove(string name)
        {
            Members.RemoveAll(m => m.Key == name);
        }
    }

    public struct Score
    {
        public float value;
    }

    /// <summary>The score a false acceptance rate asks for: the stand-in's scores are similarities 0..1, so a rate of
    /// r takes the matches of similarity 1 - r and more.</summary>
    public class ScoreMappings
    {
        public ScoreMappings(Configuration configuration)
        {
        }

        public Score requestFAR(float far)
        {
            return new Score { value = 1 - far };
        }
    }

    public class Match
    {
        public string name;
        public Score score;
    }

    public class FacialMatchingEngine
    {
        public FacialMatchingEngine(Configuration configuration)
        {
        }

        /// <summary>The population's best matches of the template, at least the given score, best first.</summary>
        public Match[] bestMatches(FIR fir, Population population, Score score, uint count)
        {
            return population.Members
                .Select(m => new Match { name = m.Key, score = new Score { value = fir.Similarity(m.Value) } })
                .Where(m => m.score.value >= score.value)
                .OrderByDescending(m => m.score.value)
                .Take((int)count)
                .ToArray();
        }
    }

    /// <summary>A JPEG picture decoded to RGB24.</summary>
    public static class Jpeg
    {
        public static Image load(Stream stream)
        {
            using (var bitmap = new Bitmap(stream))
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                var pixels = new byte[bitmap.Width * bitmap.Height * 3];
                for (var y = 0; y < bitmap.Height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * bitmap.Width * 3, bitmap.Width * 3);
                bitmap.UnlockBits(data);
                return new DecodedImage(pixels, bitmap.Width, bitmap.Height);
            }
        }

        private sealed class DecodedImage : Image
        {
            private readonly GCHandle _handle;
            private readonly int _width;
            private readonly int _height;

            public DecodedImage(byte[] pixels, int width, int height)
            {
                _handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                _width = width;
                _height = height;
            }

            ~DecodedImage()
            {
                _handle.Free();
            }

            public IntPtr colorRepresentation() { return _handle.AddrOfPinnedObject(); }
            public IntPtr grayScaleRepresentation() { return IntPtr.Zero; }
            public uint height() { return (uint)_height; }
            public bool isColor() { return true; }
            public string name() { return string.Empty; }
            public uint width() { return (uint)_width; }
        }
    }

    public class Sample
    {
        internal readonly Image Image;

        public Sample(Image image)
        {
            Image = image;
        }

        public Sample(AnnotatedImage image) : this(image.Image)
        {
        }
    }

    /// <summary>A picture with the places of its eyes.</summary>
    public class AnnotatedImage
    {
        internal readonly Image Image;
        internal readonly Eyes.Location Eyes;

        public AnnotatedImage(Image image, Eyes.Location eyes)
        {
            Image = image;
            Eyes = eyes;
        }
    }

    public class VideoFormat
    {
        public VideoFormat(Stream stream)
        {
        }
    }

    public interface CaptureDevice
    {
        Image capture();
        void ReportEyeLocations(Image img, Eyes.Location[] eyes);
        bool configure();
        uint exposure();
        uint gain();
        VideoFormat getVideoFormat();
        Image release();
        bool setVideoFormat(VideoFormat v);
        bool videoFormatDialog();
        void control(Image img, Face.Location[] faces);
    }
}

namespace Cognitec.FRsdk.Eyes
{
    public struct Position
    {
        public float x;
        public float y;
    }

    public struct Location
    {
        public Position first;
        public Position second;
        public float firstConfidence;
        public float secondConfidence;
    }
}

namespace Cognitec.FRsdk.Face
{
    public struct Location
    {
    }
}

namespace Cognitec.FRsdk.Enrollment
{
    public interface Feedback
    {
        void start();
        void processingImage(Image img);
        void eyesFound(Eyes.Location eyes);
        void eyesNotFound();
        void success(FIR fir);
        void failure();
        void end();
    }

    /// <summary>Enrolls faces: from the pictures of a capture device (one a call) or from samples (one template of all).</summary>
    public class Processor
    {
        public Processor(Configuration configuration)
        {
        }

        public void process(CaptureDevice device, Feedback feedback)
        {
            var image = device.capture();
            if (image.width() == 0 || image.height() == 0 || image.colorRepresentation() == IntPtr.Zero)
                return;
            feedback.start();
            Enroll(new[] { image }, feedback);
        }

        public void process(Sample[] samples, Feedback feedback)
        {
            feedback.start();
            Enroll(samples.Select(s => s.Image).ToArray(), feedback);
        }

        private static void Enroll(Image[] images, Feedback feedback)
        {
            var templates = new List<FIR>();
            foreach (var image in images)
            {
                feedback.processingImage(image);
                float width = image.width(), height = image.height();
                feedback.eyesFound(new Eyes.Location
                {
                    first = new Eyes.Position { x = width / 3, y = height * 2 / 5 },
                    second = new Eyes.Position { x = width * 2 / 3, y = height * 2 / 5 },
                    firstConfidence = 1,
                    secondConfidence = 1
                });
                templates.Add(FIR.FromImage(image));
            }
            if (templates.Count == 0)
                feedback.failure();
            else
                feedback.success(new FIR(Enumerable.Range(0, templates[0].Features.Length).Select(i => templates.Average(t => t.Features[i])).ToArray()));
            feedback.end();
        }
    }
}
