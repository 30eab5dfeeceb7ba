using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Motion blur: the client plug-in (046's MotionBlurPlugin), loaded by the server's plug-in host (PluginFactory)
    // from the library, registers its analyst client and visualizer; the visualizer's blur transformer on pictures made
    // here (its settings window and the visualizer's drawing are WPF, which does not run under Mono); the analyst
    // (062), run by a channel's analyser wired as ServerHost.InitOneChannel wires one, answers the client's mask
    // request.
    public class MotionBlurPluginTests
    {
        [Fact]
        public void MotionBlurClientPluginRegistersItsAnalystClientAndVisualizer()
        {
            var registry = PluginFactory.GetDeviceRegistry();

            var client = registry.AnalystClientTypes.Single(t => t.Name == "MotionBlurAnalystClient");
            Assert.Equal(new Guid("9B4CFCBB-8144-4F27-865D-D5DFAA8C44F9"), client.GUID);
            var visualizer = registry.RTVisualizers.Single(p => p.Key.Name == "MotionBlurVisualizer");
            Assert.Equal(new[] { client.GUID }, visualizer.Value);
        }

        private sealed class BgrFrame : IReferencedImage, IUnsafeBytes
        {
            private GCHandle _pin;

            public BgrFrame(int width, int height)
            {
                Size = new Size(width, height);
                Bytes = new byte[width * height * 3];
            }

            public byte[] Bytes { get; private set; }
            public Size Size { get; private set; }
            public int Stride { get { return Size.Width * 3; } }
            public int BitPerPixel { get { return 24; } }
            public IntPtr Ptr { get { return _pin.AddrOfPinnedObject(); } }
            public int Length { get { return Bytes.Length; } }
            public IUnsafeBytes CreateSubBytes(int offset) { throw new NotSupportedException(); }

            public IUnsafeBytes TryGetUnsafeBytes()
            {
                _pin = GCHandle.Alloc(Bytes, GCHandleType.Pinned);
                return this;
            }

            public void Dispose()
            {
                _pin.Free();
            }

            public byte Blue(int x, int y) { return Bytes[(y * Size.Width + x) * 3]; }
            public byte Green(int x, int y) { return Bytes[(y * Size.Width + x) * 3 + 1]; }
        }

        private static IVideoTransformer CreateBlurTransformer(short[,] mask)
        {
            // 046's transformer as the motion blur visualizer makes it, the client's scaler its resizer (no requester:
            // the mask is the one the analyst would answer).
            var type = typeof(IImageResizer).Assembly.GetType("BlurTransformer", true);
            var transformer = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { null, ImageResizerProvider.GetResizer() }, null);
            type.GetProperty("BlurOptions").SetValue(transformer, MotionBlur.Common.BlurOptions.Low);
            // The mask is for the frame size: it comes (the visualizer's timer) after the first frame has set it.
            ((IVideoTransformer)transformer).TransformFrame(Gradient(), new BgrFrame(32, 32));
            type.GetProperty("MotionMask").SetValue(transformer, mask);
            return (IVideoTransformer)transformer;
        }

        private static BgrFrame Gradient()
        {
            var frame = new BgrFrame(32, 32);
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    frame.Bytes[(y * 32 + x) * 3] = (byte)x;
                    frame.Bytes[(y * 32 + x) * 3 + 1] = (byte)y;
                }
            return frame;
        }

        // A mask cell (8x8 pixels) with motion is pixelated: its pixels take the colour of their block's top-left
        // pixel (blocks of 12 at the low level); cells without motion keep the scaled frame.
        [Fact]
        public void BlurTransformerPixelatesOnlyTheCellsWithMotion()
        {
            var mask = new short[4, 4];
            mask[0, 0] = 1;
            var transformer = CreateBlurTransformer(mask);
            var target = new BgrFrame(32, 32);

            Assert.True(transformer.TransformFrame(Gradient(), target).IsTransformed);

            Assert.Equal(0, target.Blue(5, 3));
            Assert.Equal(0, target.Green(5, 3));
            Assert.Equal(20, target.Blue(20, 9));
            Assert.Equal(9, target.Green(20, 9));
        }

        // Until the analyst's mask has come the frame is blacked out, not shown unblurred.
        [Fact]
        public void BlurTransformerBlacksOutTheFrameWithoutAMask()
        {
            var transformer = CreateBlurTransformer(null);
            var target = new BgrFrame(32, 32);

            Assert.True(transformer.TransformFrame(Gradient(), target).IsTransformed);

            Assert.Equal(0, target.Blue(20, 9));
            Assert.Equal(0, target.Green(20, 9));
        }

        // A cell with motion in the frame's bottom-right corner is pixelated up to the last row and column.
        [Fact]
        public void BlurTransformerPixelatesTheLastRowAndColumn()
        {
            var mask = new short[4, 4];
            mask[3, 3] = 1;
            var transformer = CreateBlurTransformer(mask);
            var target = new BgrFrame(32, 32);

            Assert.True(transformer.TransformFrame(Gradient(), target).IsTransformed);

            Assert.Equal(24, target.Blue(31, 31));
            Assert.Equal(24, target.Green(31, 31));
        }

        // Without a mask the last row and column are blacked out too.
        [Fact]
        public void BlurTransformerBlacksOutTheLastRowAndColumnWithoutAMask()
        {
            var transformer = CreateBlurTransformer(null);
            var target = new BgrFrame(32, 32);

            Assert.True(transformer.TransformFrame(Gradient(), target).IsTransformed);

            Assert.Equal(0, target.Blue(31, 9));
            Assert.Equal(0, target.Green(20, 31));
        }

        // The motion blur analyst (062): the client's request for its mask (MaskRequester's command, as the server hands
        // a client's command to the channel's analyst) gets the channel's zone as 8x8 cells and the zone's blur level.
        [Fact]
        public void MotionBlurMaskCoversTheChannelsBlurZone()
        {
            var analystId = new Guid("9B4CFCBB-8144-4F27-865D-D5DFAA8C44F9");
            var zone = new MotionBlur.Common.BlurZone(Guid.NewGuid(), new[] { new System.Windows.Point(0.5, 0), new System.Windows.Point(1, 0.5) }, "z");
            var settings = new MotionBlur.Common.ChannelSpecificSettings(new System.Collections.Generic.List<MotionBlur.Common.BlurZone> { zone }, MotionBlur.Common.BlurOptions.High);
            using (var channel = new SmokeFireDetectorPluginTests.AnalysedChannel(analystId, settings))
            {
                var result = Assert.IsType<MotionBlur.Common.MotionBlurGetMaskAndSettingsCommandResult>(
                    channel.Command(analystId, new MotionBlur.Common.MotionBlurGetMaskAndSettingsCommand(SmokeFireDetectorPluginTests.Width, SmokeFireDetectorPluginTests.Height)));
                Assert.Equal(MotionBlur.Common.BlurOptions.High, result.BlurOptions);
                Assert.Equal(new[] { 6, 8 }, new[] { result.MotionMask.GetLength(0), result.MotionMask.GetLength(1) });
                Assert.Equal(1, result.MotionMask[0, 7]);
                Assert.Equal(1, result.MotionMask[2, 4]);
                Assert.Equal(0, result.MotionMask[0, 3]);
                Assert.Equal(0, result.MotionMask[3, 7]);
            }
        }
    }
}
