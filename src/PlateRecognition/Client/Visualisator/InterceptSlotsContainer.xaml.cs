/*
 * Keeps a right-aligned row of intercept slots, with the newest at index 0 and the oldest at the
 * end. AddSlot wraps a record in an InterceptSlot, starts a five-second DispatcherTimer for
 * auto-removing records, and trims the row to MaxSlots, preferring to drop the oldest
 * auto-removing slot. RemoveSlot drops a slot by its record. The timer stored in each slot's Tag
 * is shared state: clearing Tag tells a pending tick that the slot is already gone. SlotSize and
 * MaxSlots must both be set before any slot appears.
 */
using Gardalor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PlateRecognition.Client.Visualisator
{
    /// <summary>
    /// Interaction logic for InterceptSlotsContainer.xaml
    /// </summary>
    public partial class InterceptSlotsContainer : UserControl
    {
        public double SlotSize
        {
            set 
            {
                _slotSize = value;
                ControlsContainer_SizeChanged();
            }
            get { return _slotSize; }
        }
        
        public int MaxSlots
        {
            set
            {
                _maxSlots = value;
                ControlsContainer_SizeChanged();
            }
            get { return _maxSlots; } 
        }

        public InterceptSlotsContainer()
        {
            InitializeComponent();
            _slotSize = 0;
            _maxSlots = 0;
        }

        /// <summary>
        /// Reapplies both settings to the existing slots. Lowering MaxSlots from 5 to 3 removes
        /// indexes 3 and 4, the oldest, and every slot is resized to SlotSize.
        /// </summary>
        private void ControlsContainer_SizeChanged()
        {
            while (SpContainer.Children.Count > MaxSlots)
                SpContainer.Children.RemoveAt(MaxSlots);
            foreach (InterceptSlot slot in SpContainer.Children)
                slot.Width = SlotSize;
        }

        public void AddSlot(InterceptSlotRecord slotRecord)
        {
            // Until both settings are non-zero, the record is dropped without creating a slot.
            if (MaxSlots == 0 || Math.Abs(SlotSize) < 0.001)
                return;

            InterceptSlot user = new InterceptSlot() { DataContext = slotRecord, Width = SlotSize, HorizontalAlignment = HorizontalAlignment.Right };
            user.SetColors(user, ActualHeight - 8);
            // Font size scales with width: a 120-wide slot gets size 24.
            user.FontSize = Math.Round(user.Width/5);

            if (slotRecord.AutoRemove)
            {
                EventHandler timerTickEventHandler = (snd, args) =>
                    {
                        DispatcherTimer timer = snd as DispatcherTimer;
                        if (timer != null)
                            timer.Stop();
                        // A null Tag means RemoveSlot or an earlier tick has already removed this
                        // slot.
                        if (user.Tag == null)
                            return;
                        user.DataContext = null;
                        SpContainer.Children.Remove(user);
                        SpContainer.UpdateLayout();
                        user.Tag = null;
                    };

                DispatcherTimer dt = new DispatcherTimer(TimeSpan.FromSeconds(5), SDKCommon.DefaultPluginDispatcherPriority, timerTickEventHandler, Application.Current.Dispatcher);
                user.Tag = dt;
                dt.Start();
            }

            SpContainer.Children.Insert(0, user);

            // Walks back from the oldest slot, skipping records with AutoRemove off; index 0, the
            // new slot, is never checked. If the walk reaches 0, the oldest slot is removed
            // anyway: with MaxSlots 3 and indexes 1 to 3 all alarms, index 3 goes.
            int lastPos = SpContainer.Children.Count - 1;

            while (SpContainer.Children.Count > MaxSlots)
            {
                var lastControl =(InterceptSlot)SpContainer.Children[lastPos];
                if (lastControl.DataContext is InterceptSlotRecord && !((InterceptSlotRecord)lastControl.DataContext).AutoRemove)
                {
                    lastPos--;
                    if (lastPos == 0)
                    {
                        lastPos = SpContainer.Children.Count - 1;
                        lastControl = (InterceptSlot)SpContainer.Children[lastPos];
                    }
                    else
                        continue;
                }
                lastControl.DataContext = null;
                SpContainer.Children.RemoveAt(lastPos);
            }
        }
        public void RemoveSlot(InterceptSlotRecord slotRecord)
        {
            int index = 0;
            foreach (InterceptSlot user in SpContainer.Children)
            {
                if (slotRecord == user.DataContext)
                {
                    var timer = user.Tag as DispatcherTimer;
                    if (timer != null)
                        timer.Stop();
                    user.DataContext = null;
                    user.Tag = null;
                    break;
                }
                index++;
            }
            // index equals Count only when no slot holds this record.
            if (index == SpContainer.Children.Count)
                return;
            SpContainer.Children.RemoveAt(index);

        }

        private int _maxSlots;
        private double _slotSize;
    }
}
