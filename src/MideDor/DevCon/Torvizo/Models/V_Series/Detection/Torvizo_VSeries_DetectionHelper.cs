using System;
using System.Text;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

namespace MideDor.DevCon.Torvizo.Models.V_Series.Detection
{
    /// <summary>
    /// The V-series camera's motion messages (TorvizoStreamBase hands on the 122 messages it asked for): no source
    /// gives their layout, so the message is read as its request is written, "122^state": a state other than 0 is
    /// motion over the whole frame, 0 ends the motion reported before.
    /// </summary>
    public class Torvizo_VSeries_DetectionHelper
    {
        private static readonly Rect[] WholeFrame = { new Rect(0, 0, 1, 1) };

        private readonly Action<Rect[]> _onMotion;
        private readonly Action _onMotionEnded;
        private bool _inMotion;

        public Torvizo_VSeries_DetectionHelper(ConnectionParameters conParams, Action<Rect[]> onMotion, Action onMotionEnded)
        {
            _onMotion = onMotion;
            _onMotionEnded = onMotionEnded;
        }

        /// <summary>A new connection starts without motion.</summary>
        public void Initialize()
        {
            _inMotion = false;
        }

        public void ProcessDetectionData(ByteDataChunk chunk)
        {
            var fields = Encoding.UTF8.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length).Split('^');
            int state;
            if (fields.Length < 2 || !int.TryParse(fields[fields.Length - 1].Trim(), out state))
                return;
            if (state != 0)
            {
                _inMotion = true;
                _onMotion(WholeFrame);
            }
            else if (_inMotion)
            {
                _inMotion = false;
                _onMotionEnded();
            }
        }
    }
}
