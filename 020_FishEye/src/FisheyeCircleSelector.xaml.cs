/*
 * Lets the user move and resize a rectangle on a host Canvas and keeps the two-way BorderRect
 * property in step with it. Once MainCanvas is set, the rectangle lives in that canvas instead of
 * the control's own grid. Pressing a corner handle records the press geometry. Each mouse move
 * then anchors the opposite corner at fixed Left/Top/Right/Bottom distances, resizes toward the
 * pointer and writes the result back through GetBorderRect. Dragging the helper element moves the
 * whole rectangle instead. The static _isDragging flag is set on press and cleared on release, and
 * it stops BorderRectChanged from repositioning the rectangle while the handlers write BorderRect
 * themselves.
 */
#pragma warning disable 1591

/// <summary>
/// FisheyeCircleSelector
/// </summary>
internal partial class FisheyeCircleSelector : System.Windows.Controls.Grid, System.Windows.Markup.IComponentConnector {
    
    #pragma warning disable 414
    /// <summary>
    /// Serves as the margin kept between the rectangle and the canvas edges. Times three, it is
    /// also the smallest width or height a corner drag can produce.
    /// </summary>
    private const int MinSquareSize = 5;
    #pragma warning restore 414
    
    /// <summary>
    /// Static, so a drag on any instance is seen by every instance, including BorderRectChanged,
    /// which ignores changes while this is true.
    /// </summary>
    private static bool _isDragging;
    
    private System.Windows.UIElement _movingObject;
    
    /// <summary>
    /// Geometry captured on a corner press: the rectangle's size, the press point in canvas
    /// coordinates, and the press offset inside the handle less 7.
    /// </summary>
    private double _rectWidth, _rectHeight, _mouseDownX, _mouseDownY, _objectOffsetX, _objectOffsetY;
    
    /// <summary>
    /// _rectLeft and _rectTop are anchor distances from the canvas's left and top edges, and
    /// _mouseDoubleX/Y hold the current pointer during a corner drag. _doubleRectWidth/Height hold
    /// the pointer X/Y, not sizes, during a whole-rectangle move.
    /// </summary>
    private double _rectLeft, _rectTop, _doubleRectWidth, _doubleRectHeight, _mouseDoubleX, _mouseDoubleY;
    
    /// <summary>
    /// Anchor distances from the canvas's right and bottom edges, used when the dragged handle is
    /// on the left or top side.
    /// </summary>
    private double _rectRight, _rectBottom;
    
    /// <summary>
    /// Press position inside the helper element, subtracted from the pointer so the rectangle keeps
    /// its grip point while moving.
    /// </summary>
    private double _doubleMouseOffX, _doubleMouseOffY;
    
    public FisheyeCircleSelector()
    {
        InitializeComponent();
        // The theme brush is cloned so the reduced opacity affects only this fill and leaves the
        // dictionary brush unchanged.
        var brush = GUISDK.Themes.StyleDictionary.BlueBrush.Clone();
        brush.Opacity = 0.3;
        _circleCenter.Fill = brush;
    }
    
    /// <summary>
    /// BorderRect Dependency Property
    /// </summary>
    public static readonly System.Windows.DependencyProperty BorderRectProperty = System.Windows.DependencyProperty.Register("BorderRect", typeof(System.Windows.Rect), typeof(FisheyeCircleSelector), new System.Windows.FrameworkPropertyMetadata(new System.Windows.Rect(0, 0, 0, 0), System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(BorderRectChanged)));

    /// <summary>
    /// BorderRect Property
    /// </summary>
    public System.Windows.Rect BorderRect {
        get {
            return ((System.Windows.Rect)(this.GetValue(BorderRectProperty)));
        }
        set {
            this.SetValue(BorderRectProperty, value);
        }
    }
    
    /// <summary>
    /// MainCanvas Dependency Property
    /// </summary>
    public static readonly System.Windows.DependencyProperty MainCanvasProperty = System.Windows.DependencyProperty.Register("MainCanvas", typeof(System.Windows.Controls.Canvas), typeof(FisheyeCircleSelector), new System.Windows.FrameworkPropertyMetadata(null, System.Windows.FrameworkPropertyMetadataOptions.None, new System.Windows.PropertyChangedCallback(MainCanvasPropertyChanged)));

    /// <summary>
    /// MainCanvas Property
    /// </summary>
    public System.Windows.Controls.Canvas MainCanvas {
        get {
            return ((System.Windows.Controls.Canvas)(this.GetValue(MainCanvasProperty)));
        }
        set {
            this.SetValue(MainCanvasProperty, value);
        }
    }
    
    /// <summary>
    /// IsSquareBorder Dependency Property
    /// </summary>
    private static readonly System.Windows.DependencyProperty IsSquareBorderProperty = System.Windows.DependencyProperty.Register("IsSquareBorder", typeof(bool), typeof(FisheyeCircleSelector), new System.Windows.FrameworkPropertyMetadata(false, System.Windows.FrameworkPropertyMetadataOptions.None));

    /// <summary>
    /// IsSquareBorder Property
    /// </summary>
    public bool IsSquareBorder {
        get {
            return ((bool)(this.GetValue(IsSquareBorderProperty)));
        }
        set {
            this.SetValue(IsSquareBorderProperty, value);
        }
    }
    
    /// <summary>
    /// Places the rectangle from a new BorderRect value using Canvas Left and Top plus Width and
    /// Height. Right or Bottom values left over from a corner drag do not override this, since
    /// Canvas uses Left over Right and Top over Bottom when both are set.
    /// </summary>
    private static void BorderRectChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        // Skipping during a drag stops the handlers' own writes to BorderRect from moving the
        // rectangle they are already positioning.
        if (_isDragging) return;
        var selector = (FisheyeCircleSelector)sender;
        var newRect = e.NewValue != null ? (System.Windows.Rect)e.NewValue : new System.Windows.Rect(0, 0, 0, 0);
        var left = newRect.Left;
        var top = newRect.Top;
        var width = newRect.Width;
        var height = newRect.Height;
        System.Windows.Controls.Canvas.SetLeft(selector._borderRect, left);
        System.Windows.Controls.Canvas.SetTop(selector._borderRect, top);
        selector._borderRect.SetValue(System.Windows.FrameworkElement.WidthProperty, width);
        selector._borderRect.SetValue(System.Windows.FrameworkElement.HeightProperty, height);
    }
    
    /// <summary>
    /// Empties the control's grid and adds _borderRect to the new canvas unless it is already
    /// there, then removes it from the old canvas. After this the drag handlers measure everything
    /// against MainCanvas.
    /// </summary>
    private static void MainCanvasPropertyChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        FisheyeCircleSelector bk = (FisheyeCircleSelector)sender;
        bk.MainCanvas = (System.Windows.Controls.Canvas)e.NewValue;
        if (bk.MainCanvas != null)
        {
            bk._mainGrid.Children.Clear();
            if (!bk.MainCanvas.Children.Contains(bk._borderRect))
                bk.MainCanvas.Children.Add(bk._borderRect);
        }
        // OldValue is null the first time the property is set, hence the null-conditional.
        var oldCanvas = (System.Windows.Controls.Canvas)e.OldValue;
        oldCanvas?.Children.Remove(bk._borderRect);
    }
    
    /// <summary>
    /// Enforces a minimum of MinSquareSize * 3 = 15: a computed width of 8 becomes 15, while 40
    /// passes through unchanged. AError2_Modified applies the same rule to heights.
    /// </summary>
    private static double AError1_Modified(double width)
    {
        {
            var a = width;
            if (width < MinSquareSize * 3)
                a = MinSquareSize * 3;
            return a;
        }
    }
    
    private static double AError2_Modified(double width)
    {
        {
            var a = width;
            if (width < MinSquareSize * 3)
                a = MinSquareSize * 3;
            return a;
        }
    }
    
    /// <summary>
    /// Converts the rectangle's current placement into a Left/Top Rect and stores it in BorderRect.
    /// Width and height come from ActualWidth/ActualHeight, the sizes from the most recent layout
    /// pass.
    /// </summary>
    private void GetBorderRect()
    {
        double left, top;
        var width = _borderRect.ActualWidth;
        var height = _borderRect.ActualHeight;
        // When Bottom anchors the rectangle, top is derived from the canvas height: canvas 300,
        // rectangle 80 and Bottom 50 give top 300 - 80 - 50 = 170. Right is converted the same way
        // into left.
        if (!double.IsNaN(System.Windows.Controls.Canvas.GetBottom(_borderRect)))
            top = MainCanvas.ActualHeight - _borderRect.ActualHeight - System.Windows.Controls.Canvas.GetBottom(_borderRect);
        else
            top = System.Windows.Controls.Canvas.GetTop(_borderRect);
        if (!double.IsNaN(System.Windows.Controls.Canvas.GetRight(_borderRect)))
            left = MainCanvas.ActualWidth - _borderRect.ActualWidth - System.Windows.Controls.Canvas.GetRight(_borderRect);
        else
            left = System.Windows.Controls.Canvas.GetLeft(_borderRect);
        BorderRect = new System.Windows.Rect(left, top, width, height);
    }
    
    /// <summary>
    /// Starts a corner resize. Capturing the mouse keeps move and up events coming to this handle
    /// after the pointer leaves it.
    /// </summary>
    private void CircleCenter_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        _movingObject = (System.Windows.UIElement)sender;
        _ = _movingObject.CaptureMouse();
        _isDragging = true;
        _mouseDownX = e.GetPosition(MainCanvas).X;
        _mouseDownY = e.GetPosition(MainCanvas).Y;
        _objectOffsetX = e.GetPosition(_movingObject).X - 7;
        _objectOffsetY = e.GetPosition(_movingObject).Y - 7;
        _rectWidth = _borderRect.ActualWidth;
        _rectHeight = _borderRect.ActualHeight;
        // Each anchor assumes the press point, less the offset, lies on the rectangle edge
        // opposite that anchor. Example: canvas width 400, rectangle width 100, press at X 150 on
        // the left-top handle with offset 0 gives _rectRight = 400 - 100 - 150 + 0 = 150, the gap
        // right of the rectangle. _rectLeft assumes a press on the right edge, _rectTop one on the
        // bottom edge, and _rectBottom one on the top edge.
        _rectRight = MainCanvas.ActualWidth - _rectWidth - _mouseDownX + _objectOffsetX;
        _rectLeft = _mouseDownX - _rectWidth - _objectOffsetX;
        _rectBottom = MainCanvas.ActualHeight - _rectHeight - _mouseDownY + _objectOffsetY;
        _rectTop = _mouseDownY - _rectHeight - _objectOffsetY;
    }
    
    /// <summary>
    /// Ends a drag. Mouse.Capture(null) releases whichever element holds the capture.
    /// </summary>
    private void CircleCenter_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (_isDragging)
        {
            _ = System.Windows.Input.Mouse.Capture(null);
            _isDragging = false;
        }
    }
    
    private void CircleCenter_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (!_isDragging) return;
        if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed) return;
        _mouseDoubleX = e.GetPosition(MainCanvas).X;
        _mouseDoubleY = e.GetPosition(MainCanvas).Y;
        // Clearing all four attached offsets first means only the two set by the chosen routine
        // position the rectangle, so the anchored corner stays put while the size changes.
        System.Windows.Controls.Canvas.SetLeft(_borderRect, double.NaN);
        System.Windows.Controls.Canvas.SetTop(_borderRect, double.NaN);
        System.Windows.Controls.Canvas.SetRight(_borderRect, double.NaN);
        System.Windows.Controls.Canvas.SetBottom(_borderRect, double.NaN);
        var ellipse = (System.Windows.UIElement)sender;
        // The left-top handle anchors Right and Bottom, right-top anchors Left and Bottom,
        // right-bottom anchors Left and Top, and left-bottom anchors Right and Top.
        if (Equals(ellipse, _circleLtCenter))
            MoveMouseDoubleRTBY();
        else if (Equals(ellipse, _circleRtCenter))
            MoveMouseDoubleLTBY();
        else if (Equals(ellipse, _circleRbCenter))
            MoveMouseDoubleLTC();
        else if (Equals(ellipse, _circleLbCenter))
            MoveMouseDoubleRTC();

        // In square mode the longer side is cut to the shorter one, so 120 by 80 becomes 80 by 80.
        // Because one corner is anchored, the cut happens on the dragged handle's side.
        if (IsSquareBorder)
            if (_borderRect.Width > _borderRect.Height)
                _borderRect.Width = _borderRect.Height;
            else
                _borderRect.Height = _borderRect.Width;
        GetBorderRect();
    }
    
    /// <summary>
    /// Resizes from the right-bottom handle with left and top fixed. The pointer is clamped to stay
    /// MinSquareSize from the right and bottom edges, and the anchors to at least MinSquareSize.
    /// </summary>
    private void MoveMouseDoubleLTC()
    {
        if (_mouseDoubleY >= MainCanvas.ActualHeight - MinSquareSize)
            _mouseDoubleY = MainCanvas.ActualHeight - MinSquareSize;
        if (_mouseDoubleX >= MainCanvas.ActualWidth - MinSquareSize)
            _mouseDoubleX = MainCanvas.ActualWidth - MinSquareSize;
        _rectLeft = _rectLeft < MinSquareSize ? MinSquareSize : _rectLeft;
        _rectTop = _rectTop < MinSquareSize ? MinSquareSize : _rectTop;
        System.Windows.Controls.Canvas.SetLeft(_borderRect, _rectLeft);
        System.Windows.Controls.Canvas.SetTop(_borderRect, _rectTop);
        // Width grows with horizontal travel: starting width 100, press at X 200, pointer at 230
        // and offset 0 give 130. A result below 15 is raised to 15.
        var width = _rectWidth + (_mouseDoubleX - _mouseDownX) + _objectOffsetX;
        _borderRect.Width = AError1_Modified(width);
        var height = _rectHeight + (_mouseDoubleY - _mouseDownY) + _objectOffsetY;
        _borderRect.Height = AError2_Modified(height);
    }
    
    /// <summary>
    /// Resizes from the right-top handle with left and bottom fixed. Moving down shrinks the
    /// height, so the vertical travel is subtracted.
    /// </summary>
    private void MoveMouseDoubleLTBY()
    {
        if (_mouseDoubleX >= MainCanvas.ActualWidth - MinSquareSize)
            _mouseDoubleX = MainCanvas.ActualWidth - MinSquareSize;
        if (_mouseDoubleY <= MinSquareSize)
            _mouseDoubleY = MinSquareSize;
        _rectLeft = _rectLeft < MinSquareSize ? MinSquareSize : _rectLeft;
        _rectBottom = _rectBottom < MinSquareSize ? MinSquareSize : _rectBottom;
        System.Windows.Controls.Canvas.SetLeft(_borderRect, _rectLeft);
        System.Windows.Controls.Canvas.SetBottom(_borderRect, _rectBottom);
        var width = _rectWidth + (_mouseDoubleX - _mouseDownX) + _objectOffsetX;
        _borderRect.Width = AError1_Modified(width);
        var height = _rectHeight - (_mouseDoubleY - _mouseDownY) - _objectOffsetY;
        _borderRect.Height = AError2_Modified(height);
    }
    
    /// <summary>
    /// Resizes from the left-top handle with right and bottom fixed. Both travel differences are
    /// subtracted because moving left or up enlarges the rectangle.
    /// </summary>
    private void MoveMouseDoubleRTBY()
    {
        if (_mouseDoubleY <= MinSquareSize)
            _mouseDoubleY = MinSquareSize;
        if (_mouseDoubleX <= MinSquareSize)
            _mouseDoubleX = MinSquareSize;
        _rectRight = _rectRight < MinSquareSize ? MinSquareSize : _rectRight;
        _rectBottom = _rectBottom < MinSquareSize ? MinSquareSize : _rectBottom;
        System.Windows.Controls.Canvas.SetRight(_borderRect, _rectRight);
        System.Windows.Controls.Canvas.SetBottom(_borderRect, _rectBottom);
        // Example: width 100, press at X 150, pointer at 130 and offset 0 give 100 - (130 - 150) -
        // 0 = 120. With a fixed right gap of 150 on a 400-wide canvas, the left edge moves to 130.
        var width = _rectWidth - (_mouseDoubleX - _mouseDownX) - _objectOffsetX;
        _borderRect.Width = AError1_Modified(width);
        var height = _rectHeight - (_mouseDoubleY - _mouseDownY) - _objectOffsetY;
        _borderRect.Height = AError2_Modified(height);
    }
    
    /// <summary>
    /// Resizes from the left-bottom handle with right and top fixed. Width subtracts the horizontal
    /// travel and height adds the vertical travel.
    /// </summary>
    private void MoveMouseDoubleRTC()
    {
        if (_mouseDoubleY >= MainCanvas.ActualHeight - MinSquareSize)
            _mouseDoubleY = MainCanvas.ActualHeight - MinSquareSize;
        if (_mouseDoubleX <= MinSquareSize)
            _mouseDoubleX = MinSquareSize;
        _rectRight = _rectRight < MinSquareSize ? MinSquareSize : _rectRight;
        _rectTop = _rectTop < MinSquareSize ? MinSquareSize : _rectTop;
        System.Windows.Controls.Canvas.SetRight(_borderRect, _rectRight);
        System.Windows.Controls.Canvas.SetTop(_borderRect, _rectTop);
        var width = _rectWidth - (_mouseDoubleX - _mouseDownX) - _objectOffsetX;
        _borderRect.Width = AError1_Modified(width);
        var height = _rectHeight + (_mouseDoubleY - _mouseDownY) + _objectOffsetY;
        _borderRect.Height = AError2_Modified(height);
    }
    
    /// <summary>
    /// Starts moving the whole rectangle. The press offset inside the element is kept so later
    /// moves place the rectangle relative to the grip point.
    /// </summary>
    private void HelperMouse_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        _movingObject = (System.Windows.UIElement)sender;
        _ = _movingObject.CaptureMouse();
        _isDragging = true;
        _doubleMouseOffX = e.GetPosition(_movingObject).X;
        _doubleMouseOffY = e.GetPosition(_movingObject).Y;
    }
    
    /// <summary>
    /// Moves the rectangle to the pointer less the grip offset, clamped to a MinSquareSize margin
    /// on every side. The new rect is written to BorderRect directly rather than through
    /// GetBorderRect.
    /// </summary>
    private void HelperMouse_OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (_isDragging)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                _doubleRectWidth = e.GetPosition(MainCanvas).X;
                _doubleRectHeight = e.GetPosition(MainCanvas).Y;
                var top = _doubleRectHeight - _doubleMouseOffY;
                var left = _doubleRectWidth - _doubleMouseOffX;
                // Checks run bottom, top, left, right, so the top and right limits win when the
                // rectangle cannot fit both margins. Example: canvas width 400, rectangle 100,
                // pointer X 390 and offset 20 give left 370. Since 370 + 100 ≥ 395, left becomes
                // 400 - 100 - 5 = 295.
                if (top + _borderRect.ActualHeight >= MainCanvas.ActualHeight - MinSquareSize)
                    top = MainCanvas.ActualHeight - _borderRect.ActualHeight - MinSquareSize;
                if (top <= MinSquareSize)
                    top = MinSquareSize;
                if (left <= MinSquareSize)
                    left = MinSquareSize;
                if (left + _borderRect.ActualWidth >= MainCanvas.ActualWidth - MinSquareSize)
                    left = MainCanvas.ActualWidth - _borderRect.ActualWidth - MinSquareSize;
                System.Windows.Controls.Canvas.SetLeft(_borderRect, left);
                System.Windows.Controls.Canvas.SetTop(_borderRect, top);
                var width = _borderRect.ActualWidth;
                var height = _borderRect.ActualHeight;
                BorderRect = new System.Windows.Rect(left, top, width, height);
            }
        }
    }
    
    /// <summary>
    /// Seeds BorderRect from the rectangle's laid-out position once the control has loaded.
    /// </summary>
    private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        GetBorderRect();
    }
}

#pragma warning restore 1591
