/*
 * A paging bar with previous and next buttons and a records-per-page combo. It holds no page
 * state: it raises events, and its properties map directly onto the buttons and the combo.
 */
using System.Windows;
using System.Windows.Controls;

namespace PlateRecognition.Client.FileWindow
{
    public partial class PageSelector
    {
        public PageSelector()
        {
            InitializeComponent();
        }

        public event System.EventHandler RecordsPerPageChanged;
        public event System.EventHandler NextPageClicked;
        public event System.EventHandler PrevPageClicked;

        public bool NextPageEnabled
        {
            get { return ForwardBtn.IsEnabled; }
            set { ForwardBtn.IsEnabled = value; }
        }

        public bool PrevPageEnabled
        {
            get { return BackBtn.IsEnabled; }
            set { BackBtn.IsEnabled = value; }
        }

        /// <summary>
        /// Hidden, not Collapsed, so the button keeps its layout space.
        /// </summary>
        public bool NextPageVisible
        {
            get { return ForwardBtn.Visibility == Visibility.Visible; }
            set { ForwardBtn.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public bool PrevPageVisible
        {
            get { return BackBtn.Visibility == Visibility.Visible; }
            set { BackBtn.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>
        /// The getter parses the selected item's text. When that is not a number, TryParse leaves 0
        /// and the selection resets to the first item, which raises SelectionChanged and so
        /// RecordsPerPageChanged. The setter selects the first item whose text equals the value, so
        /// 50 selects the item reading "50".
        /// </summary>
        public int RecordsPerPage
        {
            get
            {
                int result;
                if(!int.TryParse(((ComboBoxItem)CbRecordPerPage.SelectedItem).Content as string, out result))
                    CbRecordPerPage.SelectedIndex = 0;
                return result;
            }
            set
            {
                string valueStr = value.ToString();
                int selectedIndex = 0;
                foreach (ComboBoxItem comboBoxItem in CbRecordPerPage.Items)
                {
                    if (comboBoxItem.Content as string == valueStr)
                        break;
                    selectedIndex++;
                }
                CbRecordPerPage.SelectedIndex = selectedIndex;
            }
        }

        /// <summary>
        /// Raised with a null sender and null args; the getter's reset also triggers it.
        /// </summary>
        private void CbRecordPerPageSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (RecordsPerPageChanged != null)
                RecordsPerPageChanged(null, null);
        }

        private void BackBtnClick(object sender, RoutedEventArgs e)
        {
            if (PrevPageClicked != null)
                PrevPageClicked(sender, e);
        }

        private void ForwardBtnClick(object sender, RoutedEventArgs e)
        {
            if (NextPageClicked != null)
                NextPageClicked(sender, e);
        }
    }
}
