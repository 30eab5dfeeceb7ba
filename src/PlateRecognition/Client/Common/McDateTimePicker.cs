/*
 * A WPF date-time editor built from a XAML template parsed in code: a check box that enables the
 * value, a read-only text box showing it in the chosen format, and a calendar icon that toggles a
 * popup calendar. Arrow keys, digit keys and the mouse wheel are passed to a BlockManager, which
 * is rebuilt whenever Format or CustomFormat is set and re-renders the text when Value changes.
 * Value reads as null while the check box is unchecked, but the stored date stays in the Value
 * dependency property. The template parts are looked up before the block manager is created, which
 * the constructor ensures.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using PlateRecognition.Client;

namespace PlateRecognition.Client.Common
{
    [DefaultBindingProperty("Value")]
    public class McDateTimePicker : Control
    {
        /// <summary>
        /// Registered under the name TextBoxBackground. Its change callback copies the brush to the
        /// inner text box only. The default brush is never pushed there, because the callback runs
        /// only on changes.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("TextBoxBackground", typeof(SolidColorBrush),
            typeof(McDateTimePicker), new FrameworkPropertyMetadata(new SolidColorBrush(), new PropertyChangedCallback(OnBackgroundChanged)));

        /// <summary>
        /// Holds one double that the change callback turns into a uniform Thickness on the outer
        /// border, so 2 gives a 2-pixel border on all four sides. The template's thickness of 1
        /// stays until this property is first changed.
        /// </summary>
        public static readonly DependencyProperty BorderThicknesProperty =
            DependencyProperty.Register("BorderThickness", typeof(double), typeof(McDateTimePicker),
            new FrameworkPropertyMetadata((double) 0, new PropertyChangedCallback(OnBorderThicknessChanged)));

        /// <summary>
        /// DateTime.Now is evaluated once, when the type is initialized, so every instance starts
        /// with that same moment rather than its own creation time. The property binds two-way by
        /// default, updates the source on every change and prohibits animation.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime?),
            typeof(McDateTimePicker), new FrameworkPropertyMetadata(System.DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnValueChanged), new CoerceValueCallback(CoerceValue), true, UpdateSourceTrigger.PropertyChanged));

        [Category("McDateTimePicker")]
        public bool ShowCheckBox
        {
            get
            {
                return _checkBox.Visibility == Visibility.Visible ? true : false;
            }
            set
            {
                if (value == true)
                {
                    _checkBox.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // Hidden keeps the check box's space in the layout. Hiding also forces Checked
                    // to true, otherwise Value would read as null with no way for the user to
                    // change that.
                    _checkBox.Visibility = System.Windows.Visibility.Hidden;
                    Checked = true;
                }
            }
        }

        [Category("McDateTimePicker")]
        public bool ShowDropDown
        {
            get
            {
                return (_textBlock.Visibility == Visibility.Visible) ?
                    true : false;
            }
            set
            {
                // Collapsed, unlike the check box, frees the icon's space, and with the icon gone
                // the calendar popup cannot be opened.
                _textBlock.Visibility = value ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        [Category("McDateTimePicker")]
        public bool Checked
        {
            get
            {
                // A null IsChecked counts as unchecked.
                return _checkBox.IsChecked.HasValue ? _checkBox.IsChecked.Value : false;
            }
            set
            {
                _checkBox.IsChecked = value;
            }
        }

        [Category("McDateTimePicker")]
        private string FormatString
        {
            get
            {
                // Long, Short and Time use fixed patterns. Custom uses CustomFormat unless it is
                // null or empty. An empty custom pattern or any unlisted value falls back to
                // _defaultFormat.
                switch (Format)
                {
                    case DateTimePickerFormat.Long:
                        return "dddd, MMMM dd, yyyy";
                    case DateTimePickerFormat.Short:
                        return "M/d/yyyy";
                    case DateTimePickerFormat.Time:
                        return "h:mm:ss tt";
                    case DateTimePickerFormat.Custom:
                        if (String.IsNullOrEmpty(CustomFormat))
                            return _defaultFormat;
                        else
                            return CustomFormat;
                    default:
                        return _defaultFormat;
                }
            }
        }

        private string _customFormat;
        [Category("McDateTimePicker")]
        public string CustomFormat
        {
            get
            {
                return _customFormat;
            }
            set
            {
                _customFormat = value;
                // The block manager is rebuilt so the new pattern takes effect. This happens even
                // when Format is not Custom, in which case the pattern stays the same.
                _blockManager = new BlockManager(this, FormatString);
            }
        }

        private DateTimePickerFormat _format;
        [Category("McDateTimePicker")]
        public DateTimePickerFormat Format
        {
            get
            {
                return _format;
            }
            set
            {
                _format = value;
                // Each assignment, even of the same value, replaces the block manager with one
                // built from the resulting pattern.
                _blockManager = new BlockManager(this, FormatString);
            }
        }

        [Category("McDateTimePicker")]
        public SolidColorBrush TextBoxBackground
        {
            get
            {
                return (SolidColorBrush) GetValue(BackgroundProperty);
            }
            set
            {
                SetValue(BackgroundProperty, value);
            }
        }

        private static void OnBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            McDateTimePicker c = (McDateTimePicker) d;
            c._textBox.Background = (SolidColorBrush) e.NewValue;
        }

        [Category("McDateTimePicker")]
        public double BorderThickness
        {
            get
            {
                return (double) GetValue(BorderThicknesProperty);
            }
            set
            {
                SetValue(BorderThicknesProperty, value);
            }
        }

        private static void OnBorderThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            McDateTimePicker c = (McDateTimePicker) d;
            c._borderMain.SetValue(Control.BorderThicknessProperty, new Thickness((double)e.NewValue));
        }

        [Category("McDateTimePicker")]
        public DateTime? Value
        {
            get
            {
                // Unchecked means no value: null is returned although the dependency property
                // keeps the last date, which reappears once the box is checked again.
                if (Checked == false)
                    return null;
                else
                    return (DateTime?) GetValue(ValueProperty);
            }
            set
            {
                // ValueChanged is raised only through this setter, after every assignment, even of
                // an equal value. A binding that updates the dependency property directly bypasses
                // the wrapper and raises nothing.
                SetValue(ValueProperty, value);
                if (ValueChanged != null)
                {
                    ValueChanged(this, new EventArgs());
                }
            }
        }

        [Category("McDateTimePicker")]
        public event EventHandler ValueChanged;

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            McDateTimePicker c = (McDateTimePicker) d;
            // Runs only when the stored date really changes, and redraws the text from it.
            c._blockManager.Render();
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            // Passes every value through unchanged, so no range is enforced.
            return value;
        }

        internal DateTime InternalValue
        {
            get
            {
                // Gives internal callers a non-null date: the stored one when checked,
                // DateTime.MinValue when unchecked or null.
                return Value ?? DateTime.MinValue;
            }
        }

        #region Fields
        Border _borderMain;
        CheckBox _checkBox;
        internal TextBox _textBox;
        TextBlock _textBlock;
        /// <summary>
        /// As a field initializer this is set before the constructor first reads FormatString.
        /// </summary>
        string _defaultFormat = "dd.MM.yyyy HH:mm:ss";
        Popup _popUp;
        System.Windows.Controls.Calendar _calendar;
        Border _borderCalendar;
        private BlockManager _blockManager;
        #endregion

        public McDateTimePicker()
        {
            // Initializ must come first, because it looks up the template parts that the
            // properties read.
            Initializ();
            _blockManager = new BlockManager(this, FormatString);
        }

        #region Initialize

        private void Initializ()
        {
            // The template is applied at once so FindName below can return the named parts. A name
            // that does not match the XAML yields null, which fails at its first use.
            Template = GetTemplate();

            ApplyTemplate();

            _borderMain = (Border)Template.FindName("borderMain", this);
            _checkBox = (CheckBox)Template.FindName("checkBox", this);
            _textBox = (TextBox)Template.FindName("textBox", this);
            _textBlock = (TextBlock)Template.FindName("textBlock", this);

            _calendar = new System.Windows.Controls.Calendar();
            // A new check box starts unchecked, so Value is null here and the calendar keeps its
            // default display date. The real date is set each time the popup opens.
            if (Value != null)
            {
                _calendar.DisplayDate = Value.Value;
            }
            // ActualWidth and ActualHeight are still zero before layout, so these offsets are
            // provisional; the vertical one is refreshed on every open. StaysOpen false lets a
            // click outside close the calendar.
            _popUp = new Popup
            {
                PlacementTarget = _textBox,
                Placement = PlacementMode.RelativePoint,
                HorizontalOffset = -(_textBox.ActualWidth + 4),
                VerticalOffset = _textBox.ActualHeight,
                Child = _calendar,
                AllowsTransparency = true,
                StaysOpen = false,
            };
            // Checking and unchecking share one handler, which enables the text box only while a
            // value is active.
            _checkBox.Checked += new RoutedEventHandler(_checkBox_Checked);
            _checkBox.Unchecked += new RoutedEventHandler(_checkBox_Checked);
            MouseWheel += new MouseWheelEventHandler(McDateTimePicker_MouseWheel);            
            // The control itself takes no focus, and the text box is read-only with no drag and no
            // context menu. Edits can therefore only come through the key, wheel and calendar
            // handlers.
            Focusable = false;
            _textBox.Cursor = Cursors.Arrow;
            _textBox.AllowDrop = false;
            _textBox.GotFocus += new RoutedEventHandler(_textBox_GotFocus);
            _textBox.PreviewMouseUp += new MouseButtonEventHandler(_textBox_PreviewMouseUp);
            _textBox.PreviewKeyDown += new KeyEventHandler(_textBox_PreviewKeyDown);
            _textBox.ContextMenu = null;
            _textBox.IsEnabled = Checked;
            _textBox.IsReadOnly = true;
            _textBox.IsReadOnlyCaretVisible = false;
            _textBlock.MouseLeftButtonDown += new MouseButtonEventHandler(_textBlock_MouseLeftButtonDown);
            _calendar.SelectedDatesChanged += new EventHandler<SelectionChangedEventArgs>(calendar_SelectedDatesChanged);
        }

        private void _popUp_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_popUp.IsOpen == true)
            {
                _popUp.IsOpen = !_popUp.IsOpen;
            }
        }

        private void _textBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Nothing opens while the control is disabled. With no value, the calendar keeps
            // whatever date it last showed.
            if (IsEnabled == true)
            {
                if (Value != null)
                {
                    if (_calendar.IsInitialized == true)
                    {
                        // The handler is detached while the calendar is synced. Otherwise setting
                        // SelectedDate would run calendar_SelectedDatesChanged, write Value back
                        // and close the popup that is being opened.
                        _calendar.SelectedDatesChanged -= new EventHandler<SelectionChangedEventArgs>(calendar_SelectedDatesChanged);
                        _calendar.DisplayDate = InternalValue.Date;
                        _calendar.SelectedDate = InternalValue.Date;
                        _calendar.SelectedDatesChanged += new EventHandler<SelectionChangedEventArgs>(calendar_SelectedDatesChanged);
                    }
                }
                // The calendar opens just below the text box, whose height is known only once it
                // has been laid out.
                _popUp.VerticalOffset = _textBox.ActualHeight;
                // Toggling lets a second click on the icon close the calendar.
                _popUp.IsOpen = !_popUp.IsOpen;
            }
        }

        private void _checkBox_Checked(object sender, RoutedEventArgs e)
        {
            _textBox.IsEnabled = Checked;
        }

        private void McDateTimePicker_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel event moves exactly one step, whatever its size: a negative delta (wheel
            // toward the user) gives -1, anything else +1.
            _blockManager.Change(e.Delta < 0 ? -1 : 1, true);
        }

        private void _textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _blockManager.ReSelect();
        }

        private void _textBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _blockManager.ReSelect();
        }

        private void _textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // In the WPF Key enumeration the top-row digits D0 to D9 are 34 to 43, so val - 34 is
            // the digit typed: D7 is 41 and passes 7. Numeric keypad digits have other codes and
            // are not handled here.
            var val = (byte)e.Key;
            if (e.Key == Key.Left)
                _blockManager.Left();
            else if (e.Key == Key.Right)
                _blockManager.Right();
            else if (e.Key == Key.Up)
                _blockManager.Change(1, true);
            else if (e.Key == Key.Down)
                _blockManager.Change(-1, true);
            if (val >= 34 && val <= 43)
                _blockManager.ChangeValue(val - 34);
            // Every key except Tab is swallowed, so the text box never receives it, while Tab
            // still moves focus.
            if (e.Key != Key.Tab)
                e.Handled = true;
        }

        private void calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only removes the selection has no added date and is ignored.
            if (e.AddedItems.Count == 0)
                return;
            // Checked must be set first, because while unchecked InternalValue is
            // DateTime.MinValue and the time of day would be lost.
            Checked = true;
            ((sender as System.Windows.Controls.Calendar).Parent as Popup).IsOpen = false;
            DateTime selected = (DateTime)e.AddedItems[0];
            // Date1 is the picked day with the current hours, minutes and seconds. Date2 is the
            // current value cut to whole seconds, so the gap between them re-adds the fraction. A
            // value at 14:05:30.250 moved to another day stays at 14:05:30.250.
            DateTime Date1 = new DateTime(selected.Year, selected.Month, selected.Day, InternalValue.Hour, InternalValue.Minute, InternalValue.Second, InternalValue.Kind);
            DateTime Date2 = new DateTime(InternalValue.Year, InternalValue.Month, InternalValue.Day, InternalValue.Hour, InternalValue.Minute, InternalValue.Second, InternalValue.Kind);
            // Assigning through the setter raises ValueChanged. The explicit Render covers an
            // unchanged date, for which OnValueChanged does not run.
            Value = Date1.AddTicks((InternalValue - Date2).Ticks);
            _blockManager.Render();
        }
        #endregion

        /// <summary>
        /// Parsed from a string for every instance. The names borderMain, checkBox, textBox and
        /// textBlock must match the FindName calls in Initializ. The triggers recolour the border
        /// on hover and swap the icon for a gray image when disabled.
        /// </summary>
        private ControlTemplate GetTemplate()
        {
            return (ControlTemplate)System.Windows.Markup.XamlReader.Parse(
@"
        <ControlTemplate  xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
                          xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
            <ControlTemplate.Resources>
                <SolidColorBrush x:Key=""BorderColorMouseOver"" Color=""#FF71BCEF""/>
            </ControlTemplate.Resources>
            <Border Name=""borderMain"" BorderBrush=""LightBlue"" BorderThickness=""1"" CornerRadius=""1"" Background=""White"">
                <DockPanel IsEnabled=""{Binding Path=IsEnabled}"" VerticalAlignment=""Center"" HorizontalAlignment=""Center"">
                    <CheckBox DockPanel.Dock=""Left"" Name=""checkBox"" VerticalAlignment=""Center"" />
                    <TextBox DockPanel.Dock=""Left"" Name=""textBox"" VerticalAlignment=""Center"" BorderThickness=""0""/>
                    <TextBlock DockPanel.Dock=""Left"" Name=""textBlock"" VerticalAlignment=""Center"">
                        <Image Name=""iconImage"" VerticalAlignment=""Center"" IsHitTestVisible =""False"" HorizontalAlignment=""Center"" Margin=""1""  Stretch=""Fill"" Source=""pack://application:,,,/PlateRecognition.Client;component/Common/Images/calendar.png""/>
                    </TextBlock>
                </DockPanel>
            </Border>
            <ControlTemplate.Triggers>
                <Trigger Property=""IsMouseOver"" Value=""True"">
                    <Setter TargetName=""borderMain"" Property=""BorderBrush""  Value=""{StaticResource BorderColorMouseOver}"" />
                </Trigger>
                <Trigger Property=""IsEnabled"" Value=""False"">
                    <Setter TargetName=""iconImage"" Property=""Source""  Value=""pack://application:,,,/PlateRecognition.Client;component/Common/Images/calendar_gray.png"" />
                    <Setter TargetName=""iconImage"" Property=""VerticalAlignment""  Value=""Center"" />
                    <Setter TargetName=""iconImage"" Property=""HorizontalAlignment""  Value=""Center"" />
                    <Setter TargetName=""iconImage"" Property=""Stretch""  Value=""Fill"" />
                </Trigger>
            </ControlTemplate.Triggers>
        </ControlTemplate>");
        }

        public override string ToString()
        {
            // Uses the current culture's default DateTime text, not FormatString, and shows
            // DateTime.MinValue while unchecked.
            return InternalValue.ToString();
        }
    }
}
