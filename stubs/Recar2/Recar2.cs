// Stand-in for the Recar2 plate recognition engine (a vendor's .NET library, loaded from the engine's folder) and
// the image matrix of its imaging library: a channel takes the frames its video source hands it and reports the
// plate that is in sight (told to the stand-in through PlateInSight, since it reads no text from pixels) once, on
// the first frame after it was told.
using System;
using System.Drawing;

namespace Mallenom.Imaging
{
    /// <summary>A picture as the engine takes it: its size, row length and bytes.</summary>
    public class Matrix
    {
        public Matrix(int width, int height, int stride, byte[] data)
        {
            Width = width;
            Height = height;
            Stride = stride;
            Data = data;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Stride { get; private set; }
        public byte[] Data { get; private set; }
    }
}

namespace Recar2
{
    using Mallenom.Imaging;

    public enum MovementDirection
    {
        Unknown,
        Up,
        Down
    }

    /// <summary>A plate the engine read: its text ("-" when it found a plate but no text), where and when.</summary>
    public class RecognizedNumber
    {
        public string Text { get; set; }
        public string NumberType { get; set; }
        public DateTime BestFrameTimeStamp { get; set; }
        public Rectangle Zone { get; set; }
        public double Reliability { get; set; }
        public MovementDirection MovementDirection { get; set; }
    }

    public class NumberRecognizedEventArgs : EventArgs
    {
        public NumberRecognizedEventArgs(VideoChannel channel, RecognizedNumber number, Matrix matrix)
        {
            Channel = channel;
            Number = number;
            Matrix = matrix;
        }

        public VideoChannel Channel { get; private set; }
        public RecognizedNumber Number { get; private set; }
        public Matrix Matrix { get; private set; }
    }

    /// <summary>Where a channel's frames come from: the program's side pushes them with PushFrame.</summary>
    public abstract class VideoSource
    {
        internal VideoChannel Channel;

        protected void PushFrame(Matrix frame, DateTime timeStamp)
        {
            var channel = Channel;
            if (channel != null)
                channel.Process(frame, timeStamp);
        }
    }

    /// <summary>One camera's recognition: its frames come from its video source.</summary>
    public class VideoChannel
    {
        private readonly object _sync = new object();
        private RecognizedNumber _inSight;

        public VideoChannel(string name, VideoSource source)
        {
            Id = Guid.NewGuid();
            Name = name;
            VideoSource = source;
            source.Channel = this;
        }

        public Guid Id { get; private set; }
        public string Name { get; private set; }
        public VideoSource VideoSource { get; private set; }

        public event EventHandler<NumberRecognizedEventArgs> NumberRecognized;

        /// <summary>The stand-in's input: the plate (text, zone on the frame, motion) that the camera shows now.</summary>
        public void PlateInSight(string text, Rectangle zone, MovementDirection direction)
        {
            lock (_sync)
                _inSight = new RecognizedNumber { Text = text, NumberType = "", Zone = zone, Reliability = 1.0, MovementDirection = direction };
        }

        internal void Process(Matrix frame, DateTime timeStamp)
        {
            RecognizedNumber number;
            lock (_sync)
            {
                number = _inSight;
                _inSight = null;
            }
            if (number == null)
                return;
            number.BestFrameTimeStamp = timeStamp;
            var handler = NumberRecognized;
            if (handler != null)
                handler(this, new NumberRecognizedEventArgs(this, number, frame));
        }
    }
}
