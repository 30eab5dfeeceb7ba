/*
 * Code-behind for a slot showing one person's record, taken from the DataContext as an
 * InterceptSlotRecord with photo, name parts, an LFP string, background brush and click settings.
 * When the DataContext changes, the control turns clickable or not from the record's IsClickable
 * flag, and it sends preview mouse presses to the record's SlotClicked delegate. ShowLFP opens or
 * collapses the grid row for the text block.
 */
namespace FaceVACSPlugin.GUI
{
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows;
    using System.Windows.Media;
    using System;

    public partial class InterceptSlot : UserControl
    {
        bool showLFP;

        /// <summary>
        /// False shrinks the row to zero height; true fixes it at 50 pixels.
        /// </summary>
        public bool ShowLFP 
        { 
            get { return this.showLFP; }
            set
            {
                this.showLFP = value;
                if (this.showLFP == false)
                    this.rdRowTextBlock.Height = new GridLength(0);
                else
                    this.rdRowTextBlock.Height = new GridLength(50);
            } 
        }

        public InterceptSlot()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Passes the press to the record's delegate, then marks it handled so later handlers skip
        /// it.
        /// </summary>
        void SlotClicked(object sender, MouseButtonEventArgs e)
        {
            ((InterceptSlotRecord)this.DataContext).SlotClicked.Invoke(sender, e);
            e.Handled = true;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var record = this.DataContext as InterceptSlotRecord;

            // A null or other-typed DataContext leaves the cursor and handler as they were.
            if (record == null)
                return;

            if (record.IsClickable == true)
            {
                this.Cursor = Cursors.Hand;

                // Removing before adding keeps exactly one subscription across repeated changes to
                // clickable records; removing a handler that is not subscribed does nothing.
                this.PreviewMouseDown -= new MouseButtonEventHandler(this.SlotClicked);
                this.PreviewMouseDown += new MouseButtonEventHandler(this.SlotClicked);
            }
            else
            {
                this.Cursor = null;
                this.PreviewMouseDown -= new MouseButtonEventHandler(this.SlotClicked);
            }
        }
    }

    public class InterceptSlotRecord
    {
        bool isClickable;
        public Guid? PersonId;
        System.Windows.Media.Imaging.BitmapFrame photo;
        string firstName;
        string lastName;
        string patronymic;
        string lfp;
        SolidColorBrush backgroundColor = null;
        /// <summary>
        /// Invoked by the control with the original sender and mouse event arguments.
        /// </summary>
        public EventHandler SlotClicked;
        public bool AutoRemove = true;

        public System.Windows.Media.Imaging.BitmapFrame Photo
        {
            get { return this.photo; }
            set { this.photo = value; }
        }

        public string FirstName
        {
            get { return this.firstName; }
            set { this.firstName = value; }
        }
        
        public string LastName
        {
            get { return this.lastName; }
            set { this.lastName = value; }
        }

        public string Patronymic
        {
            get { return this.patronymic; }
            set { this.patronymic = value; }
        }
        public string LFP
        {
            get { return this.lfp; }
            set { this.lfp = value; }
        }

        public SolidColorBrush BackgroundColor
        {
            get { return this.backgroundColor; }
            set {this.backgroundColor = value;}
        }

        /// <summary>
        /// Read only when the control's DataContext changes, so changing it later does not alter a
        /// control already showing this record.
        /// </summary>
        public bool IsClickable 
        {
            get 
            {
                return this.isClickable;
            }
            set
            {
                this.isClickable = value;
            }
        }
    }
}
