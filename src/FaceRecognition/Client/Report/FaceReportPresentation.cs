/*
 * A WPF user control that hosts a scrollable list view and lets whichever FaceReportPresentationVm
 * is its DataContext close that list's context menu through the view model's ContextMenuClosing
 * event. Each DataContext change moves the subscription from the old view model to the new one.
 * Dispose detaches from the current view model and disposes the list view, so the view model no
 * longer holds a reference to this control through the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GUISDK;

namespace FaceRecognition.Client.Report {
    /// <summary>
    /// <![CDATA[Представление списка событий плагина "Лица".]]>
    /// </summary>
    internal partial class FaceReportPresentation : UserControl, IDisposable {

        public FaceReportPresentation() {
            InitializeComponent();
            // Subscribed in the constructor so that a DataContext assigned later, including the
            // first one, wires up the context-menu handler.
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// <![CDATA[Представление списка событий.]]>
        /// </summary>
        public ScrollableListView ListView {
            get {
                return ScrollableListView;
            }
        }

        /// <summary>
        /// <![CDATA[Метод освобождения ресурсов компонента.]]>
        /// </summary>
        public void Dispose() {
            var faceReportPresentationVm = DataContext as FaceReportPresentationVm;
            if(faceReportPresentationVm != null) {
                faceReportPresentationVm.ContextMenuClosing -= CloseContextMenu;
            }
            ScrollableListView.Dispose();
        }

        /// <summary>
        /// <![CDATA[Метод задания порядка сортировки списка событий - по убыванию.]]>
        /// </summary>
        /// <param name="value"><![CDATA[true - по убыванию, false - по возрастанию.]]></param>
        public void SetSortDesc(bool value) {
            ScrollableListView.SortDesc = value;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            var oldFaceReportPresentationVm = e.OldValue as FaceReportPresentationVm;
            if(oldFaceReportPresentationVm != null) {
                oldFaceReportPresentationVm.ContextMenuClosing -= CloseContextMenu;
            }
            // Reads DataContext, not e.NewValue; a value that is not a FaceReportPresentationVm,
            // or null, leaves the control with no subscription.
            var faceReportPresentationVm = DataContext as FaceReportPresentationVm;
            if(faceReportPresentationVm == null) {
                return;
            }
            // Removing before adding keeps exactly one subscription if the handler is already
            // attached to this view model.
            faceReportPresentationVm.ContextMenuClosing -= CloseContextMenu;
            faceReportPresentationVm.ContextMenuClosing += CloseContextMenu;
        }

        private void CloseContextMenu() {
            // The list may have no context menu, so a closing request is then ignored.
            if(ScrollableListView.ContextMenu != null) {
                ScrollableListView.ContextMenu.IsOpen = false;
            }
        }
    }
}
