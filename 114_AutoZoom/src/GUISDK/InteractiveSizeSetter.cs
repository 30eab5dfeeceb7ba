using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GUISDK
{
    /// <summary>
    /// The picker of an object size on a channel's picture in the analysts' settings editors: the set size (the video
    /// picture's share, 0..1) within its bounds, typed in as width and height.
    /// </summary>
    public class InteractiveSizeSetter : UserControl
    {
        public static readonly DependencyProperty MinSizeProperty = DependencyProperty.Register("MinSize", typeof(Size), typeof(InteractiveSizeSetter));
        public static readonly DependencyProperty MaxSizeProperty = DependencyProperty.Register("MaxSize", typeof(Size), typeof(InteractiveSizeSetter));
        public static readonly DependencyProperty SettedSizeProperty = DependencyProperty.Register("SettedSize", typeof(Size), typeof(InteractiveSizeSetter));

        public InteractiveSizeSetter()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            var width = new TextBox { MinWidth = 50 };
            width.SetBinding(TextBox.TextProperty, "ObjWidth");
            var height = new TextBox { MinWidth = 50 };
            height.SetBinding(TextBox.TextProperty, "ObjHeight");
            panel.Children.Add(width);
            panel.Children.Add(height);
            Content = panel;
        }

        public Size MinSize
        {
            get { return (Size)GetValue(MinSizeProperty); }
            set { SetValue(MinSizeProperty, value); }
        }

        public Size MaxSize
        {
            get { return (Size)GetValue(MaxSizeProperty); }
            set { SetValue(MaxSizeProperty, value); }
        }

        public Size SettedSize
        {
            get { return (Size)GetValue(SettedSizeProperty); }
            set { SetValue(SettedSizeProperty, value); }
        }

        /// <summary>The channel whose picture the size is picked on (100's abandoned object settings view).</summary>
        public Guid ChannelId { get; set; }
    }
}

namespace GUISDK.Plugins.InteractiveSizeSetter
{
    /// <summary>Which bound of the analyst the picked size is.</summary>
    public enum Limitation
    {
        MinObject,
        MaxObject
    }

    /// <summary>The picked size (ObjWidth, ObjHeight: the picture's share) of a size picker over the channel's video.</summary>
    public class InteractiveSizeSetterViewModel : INotifyPropertyChanged
    {
        private double _objWidth;
        private double _objHeight;

        public InteractiveSizeSetterViewModel(Visual owner, Size size)
        {
            Owner = owner;
            _objWidth = size.Width;
            _objHeight = size.Height;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Visual Owner { get; private set; }

        public Limitation Limitation { get; set; }

        public Guid ChannelId { get; set; }

        public double ObjWidth
        {
            get { return _objWidth; }
            set { _objWidth = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ObjWidth")); }
        }

        public double ObjHeight
        {
            get { return _objHeight; }
            set { _objHeight = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ObjHeight")); }
        }
    }
}
