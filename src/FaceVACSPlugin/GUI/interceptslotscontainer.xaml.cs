using Gardalor;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace FaceVACSPlugin.GUI
{
    /// <summary>
    /// Логика взаимодействия для InterceptSlotsContainer.xaml
    /// </summary>
    public class InterceptSlotsContainer : UserControl, IComponentConnector
    {
        private int maxSlots;
        private double slotSize;
        private bool showLFP;

        internal StackPanel spContainer;
        private bool _contentLoaded;

        public InterceptSlotsContainer()
        {
            InitializeComponent();
        }

        public int MaxSlots
        {
            get { return maxSlots; }
            set
            {
                maxSlots = value;
                ControlsContainer_SizeChanged(null, null);
            }
        }

        public double SlotSize
        {
            get { return slotSize; }
            set
            {
                slotSize = value;
                ControlsContainer_SizeChanged(null, null);
            }
        }

        public bool ShowLFP
        {
            get { return showLFP; }
            set
            {
                showLFP = value;
                foreach (var element in spContainer.Children)
                    (element as InterceptSlot).ShowLFP = value;
            }
        }

        private void ControlsContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (spContainer.Children.Count != 0)
            {
                while (spContainer.Children.Count > maxSlots)
                {
                    spContainer.Children.RemoveAt(spContainer.Children.Count - 1);
                }
            }
            foreach (var child in spContainer.Children)
            {
                InterceptSlot element = child as InterceptSlot;
                element.Width = slotSize;
                element.Height = slotSize;
            }
        }

        public void AddSlot(InterceptSlotRecord slotRecord)
        {
            if (maxSlots == 0 || slotSize == 0)
                return;
            InterceptSlot slot = new InterceptSlot { DataContext = slotRecord, Width = slotSize, Height = slotSize, ShowLFP = showLFP };
            if (slotRecord.AutoRemove == true)
            {
                DispatcherTimer timer = new DispatcherTimer(TimeSpan.FromSeconds(5), SDKCommon.DefaultPluginDispatcherPriority, new EventHandler((snd, args) =>
                        {
                            (snd as DispatcherTimer).Stop();
                            if (slot.Tag == null)
                                return;
                            slot.DataContext = null;
                            spContainer.Children.Remove(slot);
                            slot.Tag = null;
                        }), Application.Current.Dispatcher);
                slot.Tag = timer;
                timer.Start();
            }
            spContainer.Children.Insert(0, slot);
            while (spContainer.Children.Count > maxSlots)
            {
                var index = spContainer.Children.Count - 1;
                (spContainer.Children[index] as InterceptSlot).DataContext = null;
                spContainer.Children.RemoveAt(index);
            }
        }

        public void RemoveSlot(InterceptSlotRecord slotRecord)
        {
            int index = 0;
            foreach (InterceptSlot element in spContainer.Children)
            {
                if (slotRecord == element.DataContext)
                {
                    DispatcherTimer timer = element.Tag as DispatcherTimer;
                    if (timer != null)
                        timer.Stop();
                    element.DataContext = null;
                    element.Tag = null;
                    break;
                }
                ++index;
            }
            if (index == spContainer.Children.Count)
                return;
            spContainer.Children.RemoveAt(index);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri("/FaceVACSPlugin;component/gui/interceptslotscontainer.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.spContainer = (StackPanel)target;
                    break;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
