/*
 * Draws tampering alerts over a video channel. One DrawingVisual is added to the host's drawing
 * panel in Initialize and is redrawn in place afterwards. An on-screen tampering event rotates
 * that visual to the channel's rotation mode. It then renders the event comment as orange text on
 * a translucent black box near the top right. A no-alert event empties the visual. drawingPanel is
 * set only in Initialize, and RotateVisual needs it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;
using Gardalor;
using Gardalor.Config;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Tampering.Common;
using GUISDK.Themes;
using Localization;

/// <summary>
/// Отрисовка плагина на окне видеоканала.
/// </summary>
class TamperingVisualiser : PluginVisualiser
{
    /// <summary>
    /// Supplies the font size and the text-visibility rule, both derived from the panel width.
    /// </summary>
    private readonly DrawingLayoutHelper layoutHelper = new DrawingLayoutHelper();
    /// <summary>
    /// The single visual whose content every draw and clear replaces.
    /// </summary>
    private readonly DrawingVisual drawingVisual = new DrawingVisual();
    private IDrawingPanel drawingPanel;

    /// <summary>
    /// Конструктор плагина отрисовки.
    /// </summary>
    public TamperingVisualiser(Guid aClientPluginID)
      : base(aClientPluginID)
    {
    }

    /// <summary>
    /// Визуальная составляющая плагина.
    /// </summary>
    public override DrawingVisual GetVisual()
    {
        // Returns the same instance every time, so the host always refers to the visual this class
        // redraws.
        return this.drawingVisual;
    }

    /// <summary>
    /// Инициализация плагина отрисовки.
    /// </summary>
    public override void Initialize(Guid channelId, IPluginClientToolSet pluginSet, IPluginVisualizerSet visualizerSet)
    {
        drawingPanel = visualizerSet.DrawingPanel;
        // The visual is attached before base.Initialize runs.
        visualizerSet.DrawingPanel.AddVisual(this.drawingVisual);

        base.Initialize(channelId, pluginSet, visualizerSet);
    }

    /// <summary>
    /// Обработка события плагина отрисовки.
    /// </summary>
    /// <param name="channelId">Идентификатор канала.</param>
    /// <param name="chEv">Событие.</param>
    /// <param name="isAlarm">Флаг тревоги. При true собыите является тревогой.</param>
    public override void ProcessEvent(Guid channelId, RawEvent chEv, Boolean isAlarm)
    {
        // The two type checks are independent ifs, so a type matching both would draw and then
        // clear.
        if (chEv is TamperingOnScreenEvent)
        {
            // Rotation is recomputed on every alert, so a changed channel rotation applies to the
            // next message.
            var rotationMode = GetChannelRotationMode(channelId);
            this.RotateVisual(this.drawingVisual, rotationMode);

            var even = (TamperingOnScreenEvent)chEv;
            this.WriteTamperingMessageOnScreen(even);
        }

        if (chEv is TamperingNoAlertEvent)
        {
            this.Clear();
        }
    }

    /// <summary>
    /// Вывод сообщения на экран
    /// </summary>
    /// <param name="even">Событие срабатывания.</param>
    private void WriteTamperingMessageOnScreen(RawEvent even)
    {
        // RenderOpen discards the previous content. If nothing is drawn below, closing leaves the
        // visual empty.
        DrawingContext drawingContext = this.drawingVisual.RenderOpen();

        try
        {
            // Alpha comes from ComponentOpacity scaled to 0–255; for example, an opacity of 0.6
            // gives alpha 153.
            var brush = new SolidColorBrush(
                Color.FromArgb((Byte)(StyleDictionary.ComponentOpacity * 255), 0, 0, 0));

            var fontSize = this.layoutHelper.GetFontSize(DrawPanel.PanelWidth);

            var text = even.Comment;
            var typeface = new Typeface(StyleDictionary.RegularFontFamily.Source);

            var orangeBrush = StyleDictionary.OrangeBrush;
            var currentCulture = LocalizationManager.Instance.CurrentLanguage;

            var formattedText = new FormattedText(
                text,
                currentCulture,
                FlowDirection.LeftToRight,
                typeface,
                fontSize,
                orangeBrush);

            if (this.layoutHelper.IsTextVisible(DrawPanel.PanelWidth))
            {
                // Right-aligned with an 80 px margin. For example, a 1280 px panel and 200 px text
                // give x = 1000, and the 208 px box ends at 1208.
                var horzPosition = DrawPanel.PanelWidth - formattedText.Width - 80;
                // When the text is wider than the panel minus 80, nothing is drawn, so any earlier
                // message disappears.
                if (horzPosition > 0)
                {
                    var backgroundRectangle =
                        new Rect(
                            horzPosition,
                            5,
                            formattedText.Width + 8,
                            formattedText.Height + 2);

                    // Offsets the text by 2 px and 1 px inside the box, which is 8 px wider and 2
                    // px taller than the text.
                    var pos = new Point(backgroundRectangle.X + 2, backgroundRectangle.Y + 1);

                    drawingContext.DrawRectangle(brush, null, backgroundRectangle);
                    drawingContext.DrawText(formattedText, pos);
                }
            }
        }
        finally
        {
            // Closing in finally commits the content even if building the text throws.
            drawingContext.Close();
        }
    }

    /// <summary>
    /// Очистка экрана.
    /// </summary>
    public override void Clear()
    {
        // Opening and immediately closing replaces the content with nothing, which blanks the
        // overlay.
        var drawingContext = this.drawingVisual.RenderOpen();
        drawingContext.Close();
    }

    /// <summary>
    /// Провернуть визуальный контент в зависимости от режима вращения камеры.
    /// </summary>
    /// <param name="visual"> Визуальный контент.</param>
    /// <param name="rotationMode"> Режим вращения камеры.</param>
    private void RotateVisual(ContainerVisual visual, RotationModes rotationMode)
    {
        if (visual == null)
        {
            return;
        }

        if (rotationMode == RotationModes.FlipXY)
        {
            // Rotates 180 degrees about the panel centre; on a 1280×720 panel the centre is (640,
            // 360).
            visual.Transform = new RotateTransform(180, this.drawingPanel.PanelWidth / 2, this.drawingPanel.PanelHeight / 2);
        }
        else
        {
            // Any other mode resets the transform, so an earlier flip does not carry over.
            visual.Transform = null;
        }
    }

    /// <summary>
    /// Режим вращения видеоканала.
    /// </summary>
    /// <param name="channelId"> Гуид видеоканала.</param>
    private RotationModes GetChannelRotationMode(Guid channelId)
    {
        // Reads the channel from the configuration on every call, so the current rotation mode is
        // used.
        var channel = PluginClientToolset.ConfigReader.FindChannel(channelId);
        return channel.MainStreamRotationMode;
    }
}
