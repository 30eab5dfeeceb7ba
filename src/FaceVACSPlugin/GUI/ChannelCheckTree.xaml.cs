/*
 * Shows a tree of channels, one row each with a check box, a camera icon and the channel name, and
 * keeps a caller's list of selected channel Ids in step with the boxes. Initialize builds the
 * rows. SelectChannels ticks boxes from a list and then adopts that list, so later ticks and
 * unticks add or remove Ids in it directly. ClearSelection unticks every box and detaches the
 * list. The fill and clear buttons tick or untick all boxes through the same handlers.
 */
namespace FaceVACSPlugin.GUI
{
    using System;
    using System.Collections.Generic;

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public partial class ChannelCheckTree
    {
        /// <summary>
        /// One box per row, in the order the rows were added; every bulk operation walks this list.
        /// </summary>
        private List<CheckBox> checkBoxes = new List<CheckBox>();
        /// <summary>
        /// This is the very list passed to SelectChannels, not a copy; while it is null, box
        /// changes update no list.
        /// </summary>
        private List<Guid> selectedChannels;

        public ChannelCheckTree()
        {
            this.InitializeComponent();

            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            // NaN lets the control size itself from its layout instead of a fixed size.
            this.Height = double.NaN;
            this.Width = double.NaN;
        }

        public void Initialize(List<Gardalor.Archiving.RawChannelInfo> channels)
        {
            // Rows and boxes are cleared together so the two stay matched; an adopted list keeps
            // its Ids, and the new boxes start unticked.
            this.tvChannels.Items.Clear();
            this.checkBoxes.Clear();
            foreach (Gardalor.Archiving.RawChannelInfo channel in channels)
            {
                this.AddChannel(channel);
            }
        }

        public void ClearSelection()
        {
            // Every box is unticked; the tree items and their boxes stay available to
            // SelectChannels and the buttons.
            this.selectedChannels = null;
            foreach (CheckBox checkBox in this.checkBoxes)
            {
                checkBox.IsChecked = false;
            }
        }

        private void AddChannel(Gardalor.Archiving.RawChannelInfo info)
        {
            var tvItem = new TreeViewItem();
            var stack = new StackPanel();
            stack.Orientation = Orientation.Horizontal;

            var checkBox = new CheckBox();
            // SelectChannels casts this Tag back to Guid to match the box with its channel.
            checkBox.Tag = info.Id;

            checkBox.Checked += (snd, args) =>
            {
                // The Id is added only once, even if Checked fires for a box that is already
                // listed.
                if (this.selectedChannels != null && this.selectedChannels.IndexOf(info.Id) == -1)
                {
                    this.selectedChannels.Add(info.Id);
                }
            };

            checkBox.Unchecked += (snd, args) =>
            {
                if (this.selectedChannels != null)
                {
                    this.selectedChannels.Remove(info.Id);
                }
            };

            this.checkBoxes.Add(checkBox);

            var channelName = new TextBlock();
            channelName.Margin = new Thickness(0, 0, 10, 0);
            channelName.Text = info.Name;

            var image = new Image();
            image.Margin = new Thickness(5, 0, 5, 0);
            image.Width = 16;
            image.Height = 16;
            image.Stretch = Stretch.Fill;
            image.Source = new BitmapImage(new Uri("pack://application:,,,/GUI;component/Images/camera.png"));

            stack.Children.Add(checkBox);
            stack.Children.Add(image);
            stack.Children.Add(channelName);

            tvItem.Header = stack;
            this.tvChannels.Items.Add(tvItem);
        }

        public void SelectChannels(List<Guid> channels)
        {
            // Detaching first stops the Checked and Unchecked handlers from editing any list while
            // the boxes are being set.
            this.selectedChannels = null;

            foreach (CheckBox checkBox in this.checkBoxes)
            {
                // A box is ticked exactly when its channel Id is in the given list.
                checkBox.IsChecked = (channels.IndexOf((Guid)(checkBox.Tag)) == -1) ? false : true;
            }

            // Example: with boxes A and B and a list {A}, A is ticked and B unticked; ticking B
            // later adds it, making the caller's list {A, B}. The list must not be null, since
            // IndexOf is called on it.
            this.selectedChannels = channels;
        }

        private void FillAll_Click(object sender, RoutedEventArgs e)
        {
            // Each tick fires Checked, so an adopted list gains each missing Id once.
            foreach (CheckBox checkBox in this.checkBoxes)
            {
                checkBox.IsChecked = true;
            }
        }

        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox checkBox in this.checkBoxes)
            {
                checkBox.IsChecked = false;
            }
        }
    }
}
