using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using FishEye;
using Gardalor;
using Xunit;
using Size = System.Drawing.Size;

namespace Backend.Tests
{
    // The fisheye plug-in (020) as the server's plug-in host loads it, and the dewarping its visualizer passes the live
    // frames through (FishEyeVideoTransformer over the dewarping engines); its circle selector, placed in the plug-in's
    // settings editor (FishEyeSettingsEditor) over the editor's view model, whose circle becomes the settings the
    // analyst client hands back. WPF does not run under Mono: the editor is read from its compiled markup, the circle
    // is followed through the view model.
    public class FishEyeTests
    {
        private const int Width = 160, Height = 120;

        internal sealed class Frame : IReferencedImage, IUnsafeBytes
        {
            private GCHandle _pin;

            public Frame(int width, int height)
            {
                Size = new Size(width, height);
                Bytes = new byte[width * height * 4];
            }

            public byte[] Bytes { get; private set; }
            public Size Size { get; private set; }
            public int Stride { get { return Size.Width * 4; } }
            public int BitPerPixel { get { return 32; } }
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

            public byte Blue(double x, double y)
            {
                return Bytes[((int)(y * Size.Height) * Size.Width + (int)(x * Size.Width)) * 4];
            }
        }

        // A fisheye picture of a floor camera whose lens sees blue towards +x (azimuth -90..90 degrees) and red
        // elsewhere, inside the circle the default settings name (centre 0.5, 0.5, radius 0.45 of the picture).
        private static Frame FisheyePicture()
        {
            var frame = new Frame(Width, Height);
            for (var y = 0; y < Height; y++)
                for (var x = 0; x < Width; x++)
                {
                    double dx = (x + 0.5) / Width - 0.5, dy = (y + 0.5) / Height - 0.5;
                    if (Math.Sqrt(dx * dx + dy * dy) > 0.45)
                        continue;
                    frame.Bytes[(y * Width + x) * 4 + (dx > 0 ? 0 : 2)] = 255;
                }
            return frame;
        }

        private static IVideoTransformer Transformer(FishEyeVisMode mode, double phi)
        {
            var assembly = typeof(IVideoTransformer).Assembly;
            var server = FishEyeSettings.DefaultSettings();
            server.Angle0 = phi;
            var settings = Activator.CreateInstance(assembly.GetType("FishEye.FishEyeVisualisatorSettings"), server);
            settings.GetType().GetProperty("Mode").SetValue(settings, mode);
            return (IVideoTransformer)Activator.CreateInstance(assembly.GetType("FishEyeVideoTransformer"), settings);
        }

        [Fact]
        public void PluginRegistersItsClientAndDewarpsTheViewItLooksAt()
        {
            var host = PluginFactory.GetDeviceRegistry();
            var client = host.AnalystClientTypes.Single(t => t.Name == "FishEyeAnalystClient");
            Assert.Equal(new[] { client.GUID }, host.RTVisualizers.Single(p => p.Key.Name == "FishEyeVisualizerPlugin").Value);

            var picture = FisheyePicture();
            var view = new Frame(80, 60);
            var transformer = Transformer(FishEyeVisMode.VirtualPtz, 0);
            Assert.True(transformer.TransformFrame(picture, view).IsTransformed);
            Assert.Equal(255, view.Blue(0.5, 0.5)); // looking towards +x: the blue half
            Assert.Equal(0, view.Bytes[(30 * 80 + 40) * 4 + 2]);

            transformer = Transformer(FishEyeVisMode.VirtualPtz, 180);
            transformer.TransformFrame(picture, view);
            Assert.Equal(0, view.Blue(0.5, 0.5)); // turned half round: the red half
            Assert.Equal(255, view.Bytes[(30 * 80 + 40) * 4 + 2]);

            // The quad view: four views a quarter turn apart (0, 90, 180, 270 degrees), left to right, top to bottom.
            Transformer(FishEyeVisMode.QuadView, 0).TransformFrame(picture, view);
            Assert.Equal(255, view.Blue(0.25, 0.25));
            Assert.Equal(0, view.Blue(0.25, 0.75));

            // Odd sizes and the original mode are shown as they come.
            Assert.False(transformer.TransformFrame(new Frame(81, 60), view).IsTransformed);
            Assert.False(Transformer(FishEyeVisMode.Original, 0).TransformFrame(picture, view).IsTransformed);
        }

        // A transformer in the original mode has no engine: its copy has none either and shows frames as they come.
        [Fact]
        public void TransformerInTheOriginalModeClonesToOneThatShowsFramesAsTheyCome()
        {
            var clone = (IVideoTransformer)((ICloneable)Transformer(FishEyeVisMode.Original, 0)).Clone();
            Assert.False(clone.TransformFrame(FisheyePicture(), new Frame(80, 60)).IsTransformed);
        }

        private static string EditorMarkup()
        {
            var assembly = typeof(PluginFactory).Assembly;
            using (var stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources"))
            using (var reader = new ResourceReader(stream))
                foreach (DictionaryEntry entry in reader)
                    if ((string)entry.Key == "fisheye/client/gui/fisheyesettingseditor.baml")
                        using (var baml = new MemoryStream())
                        {
                            ((Stream)entry.Value).CopyTo(baml);
                            return Encoding.UTF8.GetString(baml.ToArray());
                        }
            return null;
        }

        private static void AssertRect(double left, double top, double side, Rect rect)
        {
            Assert.Equal(left, rect.Left, 6);
            Assert.Equal(top, rect.Top, 6);
            Assert.Equal(side, rect.Width, 6);
            Assert.Equal(side, rect.Height, 6);
        }

        [Fact]
        public void SettingsEditorPlacesTheCircleSelectorAndTheCircleItMovesBecomesTheSettings()
        {
            var markup = EditorMarkup();
            Assert.NotNull(markup);
            Assert.Contains("FisheyeCircleSelector", markup);
            Assert.Contains("BorderRect", markup);
            Assert.Contains("OverlayCanvas", markup);

            // The selector starts on the circle of the settings (centre 0.5, 0.5, radius 0.45 of the 400 px canvas).
            var vm = new FishEyeSettingsViewModel(FishEyeSettings.DefaultSettings());
            AssertRect(20, 20, 360, vm.BorderRect);

            // Dragged to a square of 200 px whose corner is at (100, 40): centre (0.5, 0.35), radius 0.25.
            vm.BorderRect = new Rect(100, 40, 200, 200);
            vm.PositionWallRadioButton = true;
            var settings = vm.CreateSettings();
            Assert.Equal(0.5, settings.ViewCenter.X, 6);
            Assert.Equal(0.35, settings.ViewCenter.Y, 6);
            Assert.Equal(0.25, settings.FishEyeRadius, 6);
            Assert.Equal(FishEyeCameraPosition.Wall, settings.CameraPosition);

            // The default command puts the circle back; a rectangle that is not square is refused.
            vm.SetCircleToDefaultCommand.Execute(null);
            AssertRect(20, 20, 360, vm.BorderRect);
            vm.BorderRect = new Rect(0, 0, 200, 100);
            Assert.Throws<ArgumentOutOfRangeException>(() => vm.CreateSettings());
        }
    }
}
