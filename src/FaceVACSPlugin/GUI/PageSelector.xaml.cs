/*
 * Wraps a pager's back and forward buttons and its records-per-page combo box. The properties read
 * and set the buttons' enabled and visible state directly, and RecordsPerPage maps a number to and
 * from the text of the combo items. Clicks and selection changes are forwarded as events so the
 * owner can react.
 */
using System.Windows;
using System.Windows.Controls;

namespace FaceVACSPlugin.GUI
{
    public partial class PageSelector : UserControl
    {
        public event System.EventHandler RecordsPerPageChanged;
        public event System.EventHandler NextPageClicked;
        public event System.EventHandler PrevPageClicked;

        public PageSelector()
        {
            InitializeComponent();
        }

        public bool NextPageEnabled
        {
            set => ForwardBtn.IsEnabled = value;
            get => ForwardBtn.IsEnabled;
        }

        public bool PrevPageEnabled
        {
            set => BackBtn.IsEnabled = value;
            get => BackBtn.IsEnabled;
        }

        public bool NextPageVisible
        {
            set
            {
                // Hidden rather than Collapsed keeps the button's space in the layout, so
                // neighbouring controls do not shift.
                ForwardBtn.Visibility = value
                    ? System.Windows.Visibility.Visible
                    : System.Windows.Visibility.Hidden;
            }
            get => ForwardBtn.Visibility == System.Windows.Visibility.Visible;
        }

        public bool PrevPageVisible
        {
            set
            {
                BackBtn.Visibility = value
                    ? System.Windows.Visibility.Visible
                    : System.Windows.Visibility.Hidden;
            }
            get => BackBtn.Visibility == System.Windows.Visibility.Visible;
        }

        public int RecordsPerPage
        {
            set
            {
                string val = value.ToString();
                int i = 0;

                // Finds the item whose text equals the number; with items 10, 25 and 50, a value
                // of 25 selects index 1.
                foreach (ComboBoxItem x in cbRecordPerPage.Items)
                {
                    if ((x.Content as string) == val) break;
                    i++;
                }

                // A changed selection raises SelectionChanged, and so RecordsPerPageChanged as
                // well.
                cbRecordPerPage.SelectedIndex = i;
            }
            get
            {
                int val;
                // If the text can't be parsed, the first entry is selected and 0 is returned. With
                // nothing selected, the same happens.
                if (!int.TryParse((cbRecordPerPage.SelectedItem as ComboBoxItem)?.Content as string, out val))
                    cbRecordPerPage.SelectedIndex = 0;
                return val;
            }
        }

        private void cbRecordPerPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sender and arguments are passed as null, so handlers must read RecordsPerPage
            // rather than the event data.
            if (RecordsPerPageChanged != null) RecordsPerPageChanged(null, null);
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            if (PrevPageClicked != null) PrevPageClicked(sender, e);
        }

        private void ForwardBtn_Click(object sender, RoutedEventArgs e)
        {
            if (NextPageClicked != null) NextPageClicked(sender, e);
        }
    }
}
