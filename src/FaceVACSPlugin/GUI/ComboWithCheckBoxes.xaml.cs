/*
 * A combo box of check-box items whose displayed Text lists the titles of the ticked items.
 * ComboWithCheckBoxesItems builds that list in ToString. SetText reads it from ItemsSource
 * whenever the CLR ItemsSource setter runs or a box is clicked, and falls back to DefaultText when
 * the result is empty. Each ComboWithCheckBoxesItem raises PropertyChanged and StateChanged
 * whenever IsSelected is set, and the control raises TextChanged after each click.
 */
namespace FaceVACSPlugin.GUI
{
    using System.ComponentModel;

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System;
    using System.Collections.ObjectModel;
    using System.Text;

    /// <summary>
    /// Логика взаимодействия для ComboWithCheckbox.xaml
    /// </summary>
    public partial class ComboWithCheckBoxes
    {
        /// <summary>
        /// Typed as object, so any collection can be bound; only its ToString is used for the text.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
                "ItemsSource",
                typeof(object),
                typeof(ComboWithCheckBoxes),
                new UIPropertyMetadata(null));

        public object ItemsSource
        {
            get { return this.GetValue(ItemsSourceProperty); }
            // Set through a binding or SetValue, the property changes without this setter running,
            // so Text stays stale until SetText is called or a box is clicked.
            set
            {
                this.SetValue(ItemsSourceProperty, value);

                // При установке ItemSource выставляем надлежащий текст
                this.SetText();
            }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(ComboWithCheckBoxes),
                new UIPropertyMetadata(string.Empty));

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty DefaultTextProperty =
            DependencyProperty.Register(
                "DefaultText",
                typeof(string),
                typeof(ComboWithCheckBoxes),
                new UIPropertyMetadata(string.Empty));

        public string DefaultText
        {
            get { return (string)this.GetValue(DefaultTextProperty); }
            set { this.SetValue(DefaultTextProperty, value); }
        }

        public event TextChangedEventHandler TextChanged;

        public ComboWithCheckBoxes()
        {
            this.InitializeComponent();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Text is rebuilt before TextChanged fires, so handlers read the new text.
            this.SetText();

            if (this.TextChanged != null)
            {
                // Raised after every click, check or uncheck of an item; the event arguments are
                // always null.
                this.TextChanged(this, null);
            }
        }

        public void SetText()
        {
            // Text is the item collection's ToString, normally the selected titles joined by
            // commas; with no items or nothing selected it falls back to DefaultText.
            this.Text = this.ItemsSource != null ? this.ItemsSource.ToString() : DefaultText;
            if (string.IsNullOrEmpty(this.Text))
            {
                this.Text = this.DefaultText;
            }
        }
    }

    public class ComboWithCheckBoxesItem : INotifyPropertyChanged
    {
        public ComboWithCheckBoxesItem(string n)
        {
            Title = n;
        }

        public string Title { get; set; }

        private bool isSelected;

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // Both events fire on every set, even when the value does not change; StateChanged
                // comes after the PropertyChanged that refreshes bindings.
                this.isSelected = value;
                this.NotifyPropertyChanged("IsSelected");
                StateChanged?.Invoke(this);
            }
        }

        private Brush bgBrush;

        public Brush Color
        {
            get
            {
                return bgBrush;
            }
            // Setting it raises PropertyChanged with "Color" so a bound element picks up the new
            // brush.
            set
            {
                this.bgBrush = value;
                this.NotifyPropertyChanged("Color");
            }
        }

        private void NotifyPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// The attribute keeps the handler list out of serialization of the item.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The item was checked or unchecked.</summary>
        public event Action<ComboWithCheckBoxesItem> StateChanged;
    }

    public class ComboWithCheckBoxesItems<T> : ObservableCollection<T>
    {
        public ComboWithCheckBoxesItems()
            : base() { }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Items are visited in collection order, so titles appear in the order the items were
            // added or moved.
            foreach (var i in Items)
            {
                // Every item is assumed to be a ComboWithCheckBoxesItem; any other type would be
                // null here.
                var it = i as ComboWithCheckBoxesItem;
                if (it.IsSelected)
                {
                    sb.Append(it.Title);
                    sb.Append(',');
                }
            }

            // Selected titles end with a comma, which is trimmed: "A,B," becomes "A,B".
            return sb.ToString().TrimEnd(',');
        }
    }
}
