/*
 * Builds a movement command that appends one byte each for pan, tilt and zoom. SetPanTilt and
 * SetZoom each compose a byte from a direction bit and a speed. The three bytes are kept between
 * calls, so a pan/tilt update leaves the zoom byte as it was, and the reverse is also true.
 * ResetPanTilt and ResetZoom clear the bytes separately.
 */
using System;
using Basic.Device.Ptz.Enums;

 
 internal class PanTiltCommand : BoschCommand
    {
        private Byte _pan;
        private Byte _tilt;
        private Byte _zoom;

        public Byte Pan
        {
            get { return _pan; }

            private set { _pan = value; }
        }

        public Byte Tilt
        {
            get { return _tilt; }

            private set { _tilt = value; }
        }

        public Byte Zoom
        {
            get { return _zoom; }

            private set { _zoom = value; }
        }

        protected override UInt16 Length
        {
            get { return 6; }
        }

        protected override UInt16 Command
        {
            get { return 0x110; }
        }

        protected override Byte Subcode
        {
            get { return 0x85; }
        }

        public override String ToHexString()
        {
            var b = base.ToHexString();
            // The bytes are written in the order pan, tilt, zoom, each as two hex digits.
            b += String.Format("{0:x2}", Pan);
            b += String.Format("{0:x2}", Tilt);
            b += String.Format("{0:x2}", Zoom);

            return b;
        }

        public void SetPanTilt(Int32 pan, Int32 tilt)
        {
            var direction = PtzActionMapper._DXcpWZBvsoDhp3ycOYHVxL2CPhl(pan, tilt);

            // A direction bit of 1 means Left for pan and Down for tilt. Any other mapped
            // direction gives 0.
            var panDirection = direction.HasFlag(PtzMoveDirection.Left) ? 1 : 0;

            var tiltDirection = direction.HasFlag(PtzMoveDirection.Down) ? 1 : 0;

            // The speed comes from the magnitude, because the sign has already set the direction
            // bit. Pan and tilt speeds are scaled into 0..15.
            var panSpeed = ScaleSpeed(Math.Abs(pan), 0, 15);

            var tiltSpeed = ScaleSpeed(Math.Abs(tilt), 0, 15);

            Pan = ComposeByte(panDirection, panSpeed);

            Tilt = ComposeByte(tiltDirection, tiltSpeed);
        }

        public void SetZoom(PtzAction action, Int32 speed)
        {
            Int32 zoomDirection;
            switch (action)
            {
                case PtzAction.ZoomIn:
                    zoomDirection = 1;
                    break;
                case PtzAction.ZoomOut:
                    zoomDirection = 0;
                    break;
                default:
                    throw new NotSupportedException(String.Format("Bosch: Unknown Zoom Team: {0}", action));
            }

            // Zoom speed is scaled into 1..7 and is not made absolute, unlike pan and tilt.
            var zoomSpeed = ScaleSpeed(speed, 1, 7);

            Zoom = ComposeByte(zoomDirection, zoomSpeed);
        }

        public void ResetPanTilt()
        {
            Pan = 0x00;
            Tilt = 0x00;
        }

        public void ResetZoom()
        {
            Zoom = 0x00;
        }

        private static Byte ScaleSpeed(Int32 value, Byte min, Byte max)
        {
            // The helper receives the input range 0..100 and the target range min..max. Its double
            // result is then rounded to the nearest byte; Math.Round rounds midpoints to even.
            var scaled = CoordinateMath._8xzQx3GrB3tQ9B2LwgjmidfA26q(value, 0d, 100d, min, max);

            var result = (Byte)Math.Round(scaled);

            return result;
        }

        private static Byte ComposeByte(Int32 directionBit, Byte speed)
        {
            Byte result = 0;
            // The helper receives bit index 7 together with the direction. The speed is then OR'd
            // in, and speeds up to 15 fit in the low four bits.
            result = (Byte)BitFieldHelper._t7Fcjr5d4ABL63hEt8bMZ1dHN4nA(result, 7, directionBit);
            result |= speed;

            return result;
        }
    }
