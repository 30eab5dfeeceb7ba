/*
 * Drives an automatic digital zoom on a video channel, working in normalized frame coordinates
 * where (0,0,1,1) is the whole image. AutoZoomPlugin registers the analyst, a visualizer bound to
 * that analyst, and the AutoZoomEvent type with the host. For each frame, AutoZoomAnalyst turns
 * motion objects into a target rectangle and emits it as an AutoZoomEvent, or emits the full frame
 * once motion has been absent longer than the hold time. AutoZoomVisualizer receives those events,
 * applies the user's mode and passes the rectangle to AutoZoomTransformer. The transformer eases
 * its current rectangle toward that target on each output frame and has FrameScaler resize that
 * region of the source into the output image.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Runtime.Serialization;
using AutoZoom;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;
using System.Runtime.InteropServices;
using Gardalor.GUI;
using GUISDK.Controls;
using Localization;

/// <summary>
/// Id returns the same Guid as this attribute, so the two values must be changed together.
/// </summary>
[Guid("7EA8AAAF-58EE-444B-BA89-F44FE458DE1A")]
internal class AutoZoomPlugin : IPlugin
{
public Guid Id
{
get
{
return new Guid("7EA8AAAF-58EE-444B-BA89-F44FE458DE1A");
}
}

public string Name
{
get
{
return "Автозуууууум";
}
}

public string Author
{
get
{
return "Macroscop";
}
}

public void Initialize(IPluginHost host)
{
host.RegisterAnalyst(typeof(AutoZoomAnalyst));

// The visualizer is tied to the analyst through the analyst's type GUID, which comes from the Guid
// attribute on AutoZoomAnalyst.
var analysts = new List<Guid>() { typeof(AutoZoomAnalyst).GUID };
host.RegisterRTVisualizer(typeof(AutoZoomVisualizer), analysts);
host.RegisterExternalEvent(typeof(AutoZoom.AutoZoomEvent));
}

}

[Guid("87206A47-7423-4060-B4EC-A9EFC518EA78")]
[PluginGUILocalizedName("Plugins.AutoZoom.AutoZoomPluginName")]
public class AutoZoomAnalyst : VideoAnalyst
{
/// <summary>
/// The window side is the larger side of the motion union times this factor, capped at 1.0; for
/// example, an object 0.2 wide gives a window of 0.5.
/// </summary>
private const double ZoomFactor = 2.5;
private static readonly Rect FullFrame = new Rect(0.0, 0.0, 1.0, 1.0);
/// <summary>
/// Motion must be absent for more than 1.5 seconds before the zoom returns to the full frame.
/// </summary>
private static readonly TimeSpan ZoomHoldTime = new TimeSpan(0, 0, 0, 1, 500);
private DateTime _lastMotionTime;
/// <summary>
/// Holds the window from the latest frame that had motion; it is emitted again while the view is
/// still zoomed but a frame has no motion.
/// </summary>
private Rect _lastZoomRect;
/// <summary>
/// Set by any frame with motion and cleared only when IsZoomExpired reports that the hold time has
/// passed.
/// </summary>
private bool _isZoomed;
private AutoZoomSettings _settings;
private AutoZoomSettingsWindow _settingsWindow;
private double _minObjectWidth;
private double _minObjectHeight;
private double _maxObjectWidth;
private double _maxObjectHeight;
private Guid _channelId;

public override bool NeedBackgroundImage
{
get
{
return false;
}
}

public override void Initialize(Guid channelId, IPluginAnalystToolSet eventsReader, PluginEnvironment environment)
{
// Null settings, or settings of another type, fall back to the defaults; otherwise they pass
// through the AutoZoomSettings constructor that takes existing settings.
var settings = environment.pluginSettings.channelSpecificSettings as AutoZoomSettings;
this._settings = ((settings == null) ? AutoZoomSettings.DefaultSettings() : new AutoZoomSettings(settings));
this._channelId = channelId;
this._minObjectWidth = this._settings.MinObjectWidth;
this._minObjectHeight = this._settings.MinObjectHeight;
this._maxObjectWidth = this._settings.MaxObjectWidth;
this._maxObjectHeight = this._settings.MaxObjectHeight;
}

/// <summary>
/// With motion, the view is marked zoomed, the time is recorded and a window around the motion is
/// emitted. Without motion while zoomed and within 1.5 s, the previous window is emitted again.
/// Past 1.5 s, a single FullFrame event is emitted, and nothing more is sent until motion returns,
/// because _isZoomed is then false.
/// </summary>
public override void ProcessFrame(ImageData image, MotionMap motionMap, BackgroundImage background)
{
var list = this.GetMotionRects(motionMap);
var timestamp = image.Timestamp;
bool hasMotion = list.Count > 0;
if (hasMotion)
{
this._isZoomed = true;
this._lastMotionTime = timestamp;
}
else
{
bool expired = this.IsZoomExpired(timestamp, this._lastMotionTime);
if (expired)
{
this._isZoomed = false;
var autoZoomEvent = new AutoZoomEvent(AutoZoomAnalyst.FullFrame);
base.GenerateEvent(autoZoomEvent, false);
}
}
if (this._isZoomed)
{
var autoZoomEvent2 = new AutoZoomEvent(this.CalculateZoomRect(list));
base.GenerateEvent(autoZoomEvent2, false);
}
}

/// <summary>
/// With no motion rectangles, this returns the cached window so a zoomed view stays put. Otherwise
/// the union is clipped to the frame, turned into a window and cached.
/// </summary>
private Rect CalculateZoomRect(List<Rect> rects)
{
Rect zoomRect = this._lastZoomRect;
bool hasRects = rects.Count > 0;
if (hasRects)
{
var union = AutoZoomAnalyst.UnionRects(rects);
union.Intersect(AutoZoomAnalyst.FullFrame);
zoomRect = this.CalculateZoomRect(union);
this._lastZoomRect = zoomRect;
}
return zoomRect;
}

/// <summary>
/// A null motion map counts as no motion. Each object's response is clipped to the frame, so only
/// its visible part takes part in the union.
/// </summary>
private List<Rect> GetMotionRects(MotionMap motionMap)
{
if (motionMap == null)
{
return new List<Rect>();
}
var list = new List<Rect>(motionMap.motionObjects.Count);
foreach (MotionObject motionObject in motionMap.motionObjects)
{
var relativeResponse = motionObject.GetRelativeResponse();
relativeResponse.Intersect(AutoZoomAnalyst.FullFrame);
list.Add(relativeResponse);
}
return list;
}

private bool IsZoomExpired(DateTime now, DateTime lastMotionTime)
{
// True only while zoomed, so the FullFrame reset is sent once per period of motion and not on
// every idle frame.
return this._isZoomed && now - lastMotionTime > AutoZoomAnalyst.ZoomHoldTime;
}

/// <summary>
/// The list must not be empty, since rects[0] is read unconditionally; CalculateZoomRect only calls
/// this after checking the count.
/// </summary>
private static Rect UnionRects(List<Rect> rects)
{
var rect = rects[0];
for (int i = 1; i < rects.Count; i++)
{
rect.Union(rects[i]);
}
return rect;
}

/// <summary>
/// FullFrame is scaled to size by size, so the window keeps the frame's aspect ratio; it is then
/// centred on the motion and shifted, not shrunk, back inside the frame. Because size is at most 1,
/// a shift always suffices. Example: union (0.9,0.1,0.1,0.1) gives centre (0.95,0.15) and size
/// 0.25, so X=0.825 with the right edge at 1.075, which moves X to 0.75; Y=0.025 stays.
/// </summary>
private Rect CalculateZoomRect(Rect area)
{
Point center;
double size;
this.GetZoomCenterAndSize(area, out center, out size);
var rect = AutoZoomAnalyst.FullFrame;
rect.Scale(size, size);
rect.Location = new Point(center.X - rect.Width * 0.5, center.Y - rect.Height * 0.5);
if (rect.X < 0.0)
{
rect.X = 0.0;
}
if (rect.Y < 0.0)
{
rect.Y = 0.0;
}
if (rect.X + rect.Width > 1.0)
{
rect.X = 1.0 - rect.Width;
}
if (rect.Y + rect.Height > 1.0)
{
rect.Y = 1.0 - rect.Height;
}
return rect;
}

/// <summary>
/// Using the larger side ensures the whole union fits with a margin. For example, an area of
/// 0.3×0.5 gives 1.25, which is capped to 1.0, meaning a full-frame window and no visible zoom.
/// </summary>
private void GetZoomCenterAndSize(Rect area, out Point center, out double size)
{
center = new Point(area.X + area.Width * 0.5, area.Y + area.Height * 0.5);
if (area.Width > area.Height)
{
size = area.Width * ZoomFactor;
}
else
{
size = area.Height * ZoomFactor;
}
if (size > 1.0)
{
size = 1.0;
}
}

public override object ProcessCommand(object request)
{
return null;
}

public override void Dispose()
{
}

public override PluginSettings ShowSettings(Guid channelId, ISettingsHost settingsHost, PluginSettings settings)
{
return settings;
}
}

namespace AutoZoom
{
/// <summary>
/// Both fields are OptionalField, so streams lacking either one still deserialize.
/// </summary>
[Serializable]
internal class AutoZoomVisualizerParams
{
/// <summary>
/// Obsolete field kept only so that its serialized value can be read; OnDeserializedMethod moves
/// that value into _autoZoomMode.
/// </summary>
[Obsolete]
[OptionalField]
public ParameterWithChangeHandler<AutoZoomModes> Mode;

[OptionalField]
private AutoZoomModes _autoZoomMode;

public AutoZoomModes AutoZoomMode
{
get
{
return this._autoZoomMode;
}
set
{
this._autoZoomMode = value;
}
}

public static AutoZoomVisualizerParams Create()
{
return new AutoZoomVisualizerParams();
}

/// <summary>
/// Private, so instances come only from Create or from deserialization.
/// </summary>
private AutoZoomVisualizerParams()
{
}

/// <summary>
/// After deserialization, a present Mode overrides _autoZoomMode and is then set to null, so from
/// then on the value lives only in _autoZoomMode.
/// </summary>
[System.Runtime.Serialization.OnDeserialized]
private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
{
if (this.Mode != null)
{
this.AutoZoomMode = this.Mode.GetValue();
this.Mode = null;
}
}
}
}

internal class AutoZoomVisualizer : PluginVisualiser
{
private AutoZoomTransformer _transformer;
private MenuAction _menuAction;
private AutoZoomVisualizerParams _params;
private readonly DrawingVisual _visual;

/// <summary>
/// Params are created on first use and stored back on VisualizeParams.ParamsRef, so later reads of
/// that object see the same instance. The transformer mode is set from them before the menu item,
/// whose checked state also reads them, is built.
/// </summary>
public override void Initialize(Guid channelId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
{
base.Initialize(channelId, toolSet, visualizerSet);
var visualizeParams = visualizerSet.VisualizeParams;
if (visualizeParams.ParamsRef == null)
{
visualizeParams.ParamsRef = AutoZoomVisualizerParams.Create();
}
_params = (AutoZoomVisualizerParams)visualizeParams.ParamsRef;
_transformer = new AutoZoomTransformer();
_transformer.SetMode(_params.AutoZoomMode);
CreateMenuAction();
}

public override DrawingVisual RenderVisual
{
get
{
return _visual;
}
}

public override IVideoTransformer VideoTransformer
{
get
{
return _transformer;
}
}

private void CreateMenuAction()
{
// The item's initial checked state follows the stored mode.
_menuAction = new MenuAction(3, 2147483646, (MenuAction)null)
{
IsCheckable = true,
IsPlugin = true,
IsImage = true,
PathImage = (Geometry)GUISDK.Themes.PathIconDictionary.GetTemplateByName("AutoZoom24Px"),
Header = Localization.Strings.Plugins.AutoZoom.SwitchAutoZoomOn,
IsChecked = this._params.AutoZoomMode != AutoZoomModes.NoZoom
};
_menuAction.Command = new RelayCommand(OnMenuActionExecuted);
RegisterPluginMenuAction(_menuAction);
}

private void OnMenuActionExecuted(object parameter)
{
// A checked item maps to mode value 1 and an unchecked one to 0; the mode is saved in params first
// and then pushed to the transformer.
var autoZoomMode = (AutoZoom.AutoZoomModes)(((System.Windows.Controls.MenuItem)this._menuAction).IsChecked ? 1 : 0);
this._params.AutoZoomMode = autoZoomMode;
this._transformer.SetMode(autoZoomMode);
}

/// <summary>
/// Events of other types are ignored. The lock inside TargetRect lets this setter and
/// TransformFrame run on different threads.
/// </summary>
public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
{
var autoZoomEvent = chEv as AutoZoomEvent;
if (autoZoomEvent == null)
{
return;
}
var autoZoomMode = this._params.AutoZoomMode;
// NoZoom forces the full frame whatever the analyst sends.
this._transformer.TargetRect = ((autoZoomMode == AutoZoomModes.NoZoom) ? AutoZoomTransformer.FullFrame : autoZoomEvent.ZoomRect);
}

public override void Clear()
{
}

public AutoZoomVisualizer(Guid channelId) : base(channelId)
{
}

/// <summary>
/// Activation forces the item to checked and applies it as if the user had clicked it.
/// </summary>
public override void OnActivated()
{
((System.Windows.Controls.MenuItem)this._menuAction).IsChecked = true;
OnMenuActionExecuted(null);
}
}

internal class AutoZoomTransformer : IVideoTransformer
{
/// <summary>
/// Each frame moves 10% of the remaining distance; for example, width 1.0 easing toward 0.5 goes
/// 0.95, 0.905, 0.8645.
/// </summary>
private const double SmoothingFactor = 0.1;
public static readonly Rect FullFrame = new Rect(0.0, 0.0, 1.0, 1.0);
/// <summary>
/// _currentRect is touched only inside TransformFrame, while _targetRect is shared and guarded by
/// _syncRoot.
/// </summary>
private Rect _currentRect = AutoZoomTransformer.FullFrame;
private Rect _targetRect = AutoZoomTransformer.FullFrame;
private readonly object _syncRoot = new object();
private bool _isEnabled;
public event System.EventHandler EnabledChanged;

public Rect TargetRect
{
get
{
object syncRoot = this._syncRoot;
Rect result;
lock (syncRoot)
{
result = this._targetRect;
}
return result;
}
set
{
object syncRoot = this._syncRoot;
lock (syncRoot)
{
this._targetRect = value;
}
}
}

/// <summary>
/// For each output frame, the target is read under the lock and replaced by the full frame when the
/// source is not over 10% larger than the output in both dimensions. It is then enlarged so it
/// never asks for more output pixels than source pixels, eased toward, and finally scaled.
/// </summary>
public VideoTransformerResult TransformFrame(IReferencedImage originalImage, IReferencedImage transformImage)
{
Rect rect = this.TargetRect;
if (!AutoZoomTransformer.CanZoom(originalImage.Size, transformImage.Size))
{
rect = AutoZoomTransformer.FullFrame;
}
rect = AutoZoomTransformer.LimitToResolution(rect, originalImage.Size, transformImage.Size);
this.SmoothTowards(rect);
VideoTransformerResult result;
// Exact equality is reachable because Smooth snaps values within 0.0001 of 0 or 1; in that case no
// transform is reported.
if (this._currentRect == AutoZoomTransformer.FullFrame)
{
result = new VideoTransformerResult(false);
}
else
{
bool scaled = FrameScaler.ScaleRegion(originalImage, transformImage, this._currentRect);
result = new VideoTransformerResult(scaled);
}
return result;
}

public bool IsEnabled
{
get
{
return this._isEnabled;
}
}

private static bool CanZoom(System.Drawing.Size originalSize, System.Drawing.Size targetSize)
{
// Example: a 1920×1080 source into a 1280×720 output passes, since 1920 > 1408 and 1080 > 792.
return originalSize.Width > targetSize.Width * 1.1 && originalSize.Height > targetSize.Height * 1.1;
}

private void SmoothTowards(Rect target)
{
this._currentRect.X = this.Smooth(target.X, this._currentRect.X);
this._currentRect.Width = this.Smooth(target.Width, this._currentRect.Width);
this._currentRect.Y = this.Smooth(target.Y, this._currentRect.Y);
this._currentRect.Height = this.Smooth(target.Height, this._currentRect.Height);
}

/// <summary>
/// Without the snapping, this exponential approach would never reach exactly 0 or 1, so
/// _currentRect could never equal FullFrame again.
/// </summary>
private double Smooth(double target, double current)
{
var value = target * SmoothingFactor + current * 0.9;
if (value < 0.0001)
{
value = 0.0;
}
if (1.0 - value < 0.0001)
{
value = 1.0;
}
return value;
}

private static Rect LimitToResolution(Rect rect, System.Drawing.Size originalSize, System.Drawing.Size targetSize)
{
double widthRatio = (double)targetSize.Width / originalSize.Width;
double heightRatio = (double)targetSize.Height / originalSize.Height;
// minSize is the smallest normalized window that still gives at least one source pixel per output
// pixel on both axes. Example: 1920×1080 into 1280×720 gives 0.667, so a window of 0.25 grows to
// 0.667 about its centre and is then shifted inside the frame. A ratio above 1 leaves the
// rectangle untouched.
double minSize = Math.Max(widthRatio, heightRatio);
Rect result;
if (minSize > 1.0)
{
result = rect;
}
else
{
if (rect.Height < minSize)
{
double heightDelta = 0.5 * (minSize - rect.Height);
rect.Height = minSize;
rect.Y -= heightDelta;
if (rect.Y < 0.0)
{
rect.Y = 0.0;
}
double bottomOverflow = 1.0 - rect.Bottom;
if (bottomOverflow < 0.0)
{
rect.Y += bottomOverflow;
}
}
if (rect.Width < minSize)
{
double widthDelta = 0.5 * (minSize - rect.Width);
rect.Width = minSize;
rect.X -= widthDelta;
if (rect.X < 0.0)
{
rect.X = 0.0;
}
double rightOverflow = 1.0 - rect.Right;
if (rightOverflow < 0.0)
{
rect.X += rightOverflow;
}
}
// A final clip keeps the rectangle within the frame after the shifts.
rect.Intersect(AutoZoomTransformer.FullFrame);
result = rect;
}
return result;
}

public void SetMode(AutoZoomModes mode)
{
// Only FullScreen enables the transformer; EnabledChanged fires on every call, even when the value
// is unchanged.
this._isEnabled = (mode == AutoZoomModes.FullScreen);
System.EventHandler handler = this.EnabledChanged;
if (handler != null)
{
handler(this, new System.EventArgs());
}
}
}

public class FrameScaler
{
/// <summary>
/// The normalized region is converted to source pixels with each component rounded, and the native
/// resize starts at its top-left byte, offset = Stride·Y + X·bytesPerPixel. Example: a 1920×1080
/// 24-bit source with stride 5760 and region origin (0.25,0.5) maps to (480,540), giving offset
/// 540·5760 + 480·3 = 3111840. The destination size is the full target size, and a result of 0
/// means success.
/// </summary>
public unsafe static bool ScaleRegion(IReferencedImage source, IReferencedImage target, Rect region)
{
var interpolationMode = IppScaleQuality.IppLinear;
int bytesPerPixel = source.BitPerPixel / 8;
region.Scale(source.Size.Width, source.Size.Height);
var srcRect = new Int32Rect((int)Math.Round(region.X), (int)Math.Round(region.Y), (int)Math.Round(region.Width), (int)Math.Round(region.Height));
int offset = source.Stride * srcRect.Y + srcRect.X * bytesPerPixel;
try
{
int result;
// Both buffers are released by the using blocks before the result is checked.
using (var sourceBytes = source.TryGetUnsafeBytes())
{
using (var targetBytes = target.TryGetUnsafeBytes())
{
byte* sourcePtr = (byte*)((IntPtr)sourceBytes.Ptr).ToPointer();
byte* targetPtr = (byte*)((IntPtr)targetBytes.Ptr).ToPointer();
byte* srcPtr = sourcePtr + offset;
byte* dstPtr = targetPtr;
result = NativeScaler.Resize(ref srcPtr, ref dstPtr, srcRect.Width, srcRect.Height, bytesPerPixel, source.Stride, target.Size.Width, target.Size.Height, target.Stride, interpolationMode);
}
}
return result == 0;
}
catch (Exception ex)
{
// Any exception from buffer access or resizing is logged and reported as false, meaning no
// transform.
ErrorLogger.Error(ex, "Ошибка при масштабировании АвтоЗума");
return false;
}
}
}
