/*
 * Shows one intercept record as a colored slot. The control's DataContext must be an
 * InterceptSlotRecord: its Colors fill the grid background, and its SlotClicked handler receives
 * clicks forwarded from the slot. Nothing happens while the DataContext is another type or null.
 */
using PlateRecognition.Client.Common;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using AutoVPRSPlugin;

namespace PlateRecognition.Client.Visualisator
{
    /// <summary>
    /// Interaction logic for InterceptSlot.xaml
    /// </summary>
    public partial class InterceptSlot : UserControl
    {
        public InterceptSlot()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The null check skips forwarding once the container has cleared DataContext on removal.
        /// </summary>
        public void SlotClicked(object sender, MouseButtonEventArgs e)
        {
            InterceptSlotRecord slot = this.DataContext as InterceptSlotRecord;
            if (slot != null)
                slot.SlotClicked(sender, e);
        }
        private void UserControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InterceptSlotRecord slot = this.DataContext as InterceptSlotRecord;
            if(slot == null)
                return;

            if (slot.IsClickable)
            {
                Cursor = System.Windows.Input.Cursors.Hand;
                // Marking the event handled before forwarding stops child elements of the grid
                // from also reacting to the press.
                MainGrid.PreviewMouseDown += (snd, args) => { args.Handled = true; SlotClicked(snd, args); };
            }
        }

        /// <summary>
        /// The brush is built from the record's colors (stripes); it stretches over the slot's grid.
        /// </summary>
        public void SetColors(InterceptSlot slot,double height)
        {
            InterceptSlotRecord slotRecord = this.DataContext as InterceptSlotRecord;
            if (slotRecord == null)
                return;
            List<Color> myColors = slotRecord.Colors;
            DrawingBrush myBrush = BrushColorIntConverterHelper.GetBrushFromColor(myColors);
            MainGrid.Background = myBrush;
        }
    }
}
