// Stand-in for SlimDX's DirectInput (not served here; Windows only): the game controllers are the joysticks Linux
// lists (/dev/input/js*, their names and ids from /sys/class/input), read through the Linux joystick interface; the
// first six axes are X, Y, Z and the rotations, scaled to the range set on them; no point-of-view hats.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SlimDX
{
    /// <summary>The outcome of a DirectInput call; <see cref="Last"/> is the outcome of the last call made.</summary>
    public struct Result
    {
        [ThreadStatic] private static Result _last;

        private Result(bool isFailure)
        {
            IsFailure = isFailure;
        }

        public bool IsFailure { get; }

        public bool IsSuccess => !IsFailure;

        public static Result Last => _last;

        internal static Result Record(bool isFailure) => _last = new Result(isFailure);
    }
}

namespace SlimDX.DirectInput
{
    public enum DeviceClass { All = 0, GameControl = 4 }

    public enum DeviceEnumerationFlags { AllDevices = 0, AttachedOnly = 1 }

    [Flags]
    public enum CooperativeLevel { Exclusive = 1, Nonexclusive = 2, Foreground = 4, Background = 8 }

    /// <summary>An object's kind (low byte) and instance number (above it), as GetObjectPropertiesById takes it.</summary>
    [Flags]
    public enum ObjectDeviceType { Axis = 3, Button = 12, PointOfViewController = 16 }

    public static class ObjectGuid
    {
        public static readonly Guid XAxis = new Guid("5c2a7e01-0000-4000-8000-000000000001");
        public static readonly Guid YAxis = new Guid("5c2a7e01-0000-4000-8000-000000000002");
        public static readonly Guid ZAxis = new Guid("5c2a7e01-0000-4000-8000-000000000003");
        public static readonly Guid RotationalXAxis = new Guid("5c2a7e01-0000-4000-8000-000000000004");
        public static readonly Guid RotationalYAxis = new Guid("5c2a7e01-0000-4000-8000-000000000005");
        public static readonly Guid RotationalZAxis = new Guid("5c2a7e01-0000-4000-8000-000000000006");
        internal static readonly Guid[] Axes = { XAxis, YAxis, ZAxis, RotationalXAxis, RotationalYAxis, RotationalZAxis };
    }

    public class DirectInputException : Exception
    {
        public DirectInputException(string message) : base(message) { }
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; internal set; }
        public Guid ProductGuid { get; internal set; }
        public string ProductName { get; internal set; }
        public string InstanceName { get; internal set; }
        internal string Path { get; set; }
        /// <summary>The absolute axis codes the device has, in the order the joystick interface numbers them.</summary>
        internal List<int> AbsoluteAxes { get; set; }
    }

    public class DeviceObjectInstance
    {
        public ObjectDeviceType ObjectType { get; internal set; }
        public Guid ObjectTypeGuid { get; internal set; }
    }

    public class ObjectProperties
    {
        internal int Minimum = -32767, Maximum = 32767;

        public void SetRange(int minimum, int maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
    }

    public class DirectInput : IDisposable
    {
        private const string SysInput = "/sys/class/input";
        private readonly List<DeviceInstance> _known = new List<DeviceInstance>();

        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            var devices = new List<DeviceInstance>();
            if (deviceClass != DeviceClass.GameControl && deviceClass != DeviceClass.All || !Directory.Exists(SysInput))
                return devices;
            foreach (var dir in Directory.GetDirectories(SysInput, "js*").OrderBy(d => d))
            {
                var name = System.IO.Path.GetFileName(dir);
                var device = new DeviceInstance
                {
                    ProductName = Read(dir, "device/name") ?? name,
                    ProductGuid = ProductGuidOf(Read(dir, "device/id/vendor"), Read(dir, "device/id/product")),
                    Path = "/dev/input/" + name,
                    AbsoluteAxes = AxesOf(Read(dir, "device/capabilities/abs")),
                };
                device.InstanceName = device.ProductName;
                device.InstanceGuid = new Guid(device.ProductGuid.ToByteArray().Take(15).Concat(new[] { (byte)devices.Count }).ToArray());
                devices.Add(device);
            }
            lock (_known)
            {
                _known.Clear();
                _known.AddRange(devices);
            }
            return devices;
        }

        internal DeviceInstance Find(Guid id)
        {
            lock (_known)
                return _known.FirstOrDefault(d => d.InstanceGuid == id) ?? _known.FirstOrDefault(d => d.ProductGuid == id);
        }

        private static string Read(string dir, string file)
        {
            var path = System.IO.Path.Combine(dir, file);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        // The capability bitmap in hexadecimal words, the highest first.
        private static List<int> AxesOf(string bitmap)
        {
            var codes = new List<int>();
            var words = (bitmap ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Reverse().ToArray();
            for (int w = 0; w < words.Length; w++)
            {
                ulong bits = Convert.ToUInt64(words[w], 16);
                for (int b = 0; b < 64; b++)
                    if ((bits & (1UL << b)) != 0)
                        codes.Add(w * 64 + b);
            }
            return codes;
        }

        // The vendor and product ids in the guid's first four bytes, as DirectInput's product guids keep them.
        private static Guid ProductGuidOf(string vendor, string product)
        {
            int vid = vendor == null ? 0 : Convert.ToInt32(vendor, 16), pid = product == null ? 0 : Convert.ToInt32(product, 16);
            return new Guid((pid << 16) | vid, 0, 0, 0, 0, (byte)'P', (byte)'I', (byte)'D', (byte)'V', (byte)'I', (byte)'D');
        }

        public void Dispose() { }
    }

    public class JoystickState
    {
        internal readonly int[] Axes = new int[6];
        internal bool[] Buttons = new bool[0];

        public int X => Axes[0];
        public int Y => Axes[1];
        public int Z => Axes[2];
        public int RotationX => Axes[3];
        public int RotationY => Axes[4];
        public int RotationZ => Axes[5];

        public bool[] GetButtons() => (bool[])Buttons.Clone();

        public int[] GetPointOfViewControllers() => new int[0];
    }

    /// <summary>A joystick read through the Linux joystick interface (8-byte events: time, value, type, number).</summary>
    public class Joystick : IDisposable
    {
        private readonly DeviceInstance _device;
        private readonly ObjectProperties[] _ranges = Enumerable.Range(0, 6).Select(i => new ObjectProperties()).ToArray();
        private readonly int[] _raw = new int[6];
        private readonly object _sync = new object();
        private bool[] _buttons = new bool[0];
        private FileStream _stream;

        public Joystick(DirectInput directInput, Guid id)
        {
            _device = directInput.Find(id);
            if (_device == null)
                throw new DirectInputException("No joystick " + id);
        }

        public Result SetCooperativeLevel(IntPtr window, CooperativeLevel level) => Result.Record(false);

        public IList<DeviceObjectInstance> GetObjects()
        {
            return _device.AbsoluteAxes.Where(code => code < 6).Select(code => new DeviceObjectInstance
            {
                ObjectType = (ObjectDeviceType)((code << 8) | (int)ObjectDeviceType.Axis),
                ObjectTypeGuid = ObjectGuid.Axes[code],
            }).ToList();
        }

        public ObjectProperties GetObjectPropertiesById(int objectType) => _ranges[(objectType >> 8) % 6];

        public Result Acquire()
        {
            lock (_sync)
            {
                if (_stream == null)
                {
                    try
                    {
                        _stream = new FileStream(_device.Path, FileMode.Open, FileAccess.Read);
                    }
                    catch (IOException)
                    {
                        return Result.Record(true);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        return Result.Record(true);
                    }
                    var stream = _stream;
                    new Thread(() => ReadLoop(stream)) { IsBackground = true, Name = "Joystick " + _device.Path }.Start();
                }
            }
            return Result.Record(false);
        }

        public Result Unacquire()
        {
            lock (_sync)
            {
                _stream?.Dispose();
                _stream = null;
            }
            return Result.Record(false);
        }

        public Result Poll() => Result.Record(_stream == null);

        public JoystickState GetCurrentState()
        {
            var state = new JoystickState();
            lock (_sync)
            {
                for (int i = 0; i < 6; i++)
                    state.Axes[i] = Scale(_raw[i], _ranges[i]);
                state.Buttons = (bool[])_buttons.Clone();
            }
            Result.Record(_stream == null);
            return state;
        }

        private static int Scale(int value, ObjectProperties range)
        {
            return range.Minimum + (int)Math.Round((value + 32767) * (double)(range.Maximum - range.Minimum) / 65534);
        }

        private void ReadLoop(FileStream stream)
        {
            var buffer = new byte[8];
            try
            {
                while (stream.Read(buffer, 0, 8) == 8)
                    lock (_sync)
                        Apply(buffer);
            }
            catch (Exception) { } // closed by Unacquire, or the device went away
        }

        private void Apply(byte[] e)
        {
            int value = BitConverter.ToInt16(e, 4), type = e[6] & 0x7F, number = e[7];
            if (type == 2)
            {
                int code = number < _device.AbsoluteAxes.Count ? _device.AbsoluteAxes[number] : -1;
                if (code >= 0 && code < 6)
                    _raw[code] = value;
            }
            else if (type == 1)
            {
                if (number >= _buttons.Length)
                    Array.Resize(ref _buttons, number + 1);
                _buttons[number] = value != 0;
            }
        }

        public void Dispose() => Unacquire();
    }
}
