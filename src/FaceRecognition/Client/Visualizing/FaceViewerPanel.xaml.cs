namespace FaceRecognition.Client.Visualizing
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using Gardalor.GUI;
    using GUISDK;
    using GUISDK.Controls;
    using GUISDK.Helpers;
    using Localization;
    using ArchiveVideoViewer = GUISDK.ArchiveVideoViewer;

    /// <summary>
    /// Панель, в которой отображаются фото лиц людей.
    /// </summary>
    internal partial class FaceViewerPanel : IDisposable, IFaceViewerPanelSizeGetter
    {
        /// <summary>
        /// Высота одного элемнета.
        /// </summary>
        private double _oneItemHeight;

        /// <summary>
        /// Высота панели с лицами.
        /// </summary>
        private double _facesPanelHeight;

        /// <summary>
        /// Максимальная высота элемента.
        /// </summary>
        private const int MaxItemHeight = 90;

        /// <summary>
        /// Минимальное количество элементов.
        /// </summary>
        private const int MinItemsCount = 3;

        /// <summary>
        /// Стандартная высота ряда кнопок.
        /// </summary>
        private const int ButtonsStandartHeight = 40;

        /// <summary>
        /// Высота панели с индикаторами.
        /// </summary>
        private const int IndicatorsStandartHeight = 30;

        /// <summary>
        /// Архив с досье человека.
        /// </summary>
        private ArchiveVideoViewerWithFaceDossier _archiveVideoViewerWithFaceDossier;

        /// <summary>
        /// Вьюмодель для <see cref="_archiveVideoViewerWithFaceDossier"/>.
        /// </summary>
        private ArchiveVideoViewerWithDossierVm _archiveVideoViewerWithDossierVm;

        /// <summary>
        /// Контроллер полноэкранного режима.
        /// </summary>
        private readonly IFullScreenController _fullScreenController;

        /// <summary>
        /// Элемент, который представлен в полноэкранном режиме до того, как получил фокус архив.
        /// </summary>
        private UIElement _fullScreenElement;

        /// <summary>
        /// VM.
        /// </summary>
        private FaceViewerPanelVm _faceViewerVisualizerVm;

        /// <summary>
        /// Вьюмодель иконки, с таким событием был открыт последний архив.
        /// </summary>
        private FaceViewerPanelItemVm _lastFullScreenItemVm;

        /// <summary>
        /// Окно, в котором появилась панель лиц.
        /// </summary>
        private Window _window;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="fullScreenController">Контроллер полноэкранного режима.</param>
        public FaceViewerPanel(IFullScreenController fullScreenController)
        {
            _fullScreenController = fullScreenController;

            InitializeComponent();
            // Applies the dark scroll-viewer style used by the panel's ScrollViewer.
            SdkGui.InitializeDarkScrollViewer();
        }

        #region IVisualizerPanel Members

        /// <summary>
        /// Событие, сообщающее об изменении размера панели с лицами.
        /// </summary>
        public event Action PanelSizeChanged;

        /// <summary>
        /// Высота иконки лица.
        /// </summary>
        public double OneItemHeight
        {
            get
            {
                return _oneItemHeight;
            }
        }

        /// <summary>
        /// Освободить ресурсы.
        /// </summary>
        public void Dispose()
        {
            if (_fullScreenController != null)
            {
                // This handler is only attached while the archive is open; removing a handler that
                // is not attached has no effect, so this is fine either way.
                _fullScreenController.PresentedElementHidden -= FullScreenControllerOnElementHidden;
            }

            UnsubscribeFromWindow();

            if (_faceViewerVisualizerVm != null)
            {
                _faceViewerVisualizerVm.MiniDossierMustBeClosed -= CloseMiniDossier;
            }
        }

        /// <summary>
        /// Выставить параметры.
        /// </summary>
        /// <param name="panelHeight">Высота панели.</param>
        /// <param name="panelWidth">Ширина области канала.</param>
        /// <param name="isSelected">Признак того, что панель лиц будет отображатсья в зуме одного канала.</param>
        public void SetControlSizes(double panelHeight, double panelWidth, bool isSelected)
        {
            // A height of about zero means layout has not happened yet; the sizes are kept
            // unchanged until a real height arrives.
            if (Math.Abs(panelHeight) < 0.01)
            {
                return;
            }

            var areFacesDisplayed = _faceViewerVisualizerVm?.AreFacesDisplayed == true;

            // Below 370 px of channel width the panel is hidden; above that it is shown again only
            // when there are faces to display.
            if (panelWidth < 370)
            {
                Visibility = Visibility.Collapsed;
            }
            else
            {
                if (areFacesDisplayed)
                {
                    Visibility = Visibility.Visible;
                }
            }

            // Room left for faces after two button rows (40 each) and the indicator strip (30):
            // e.g. panel 400 gives 400 - 80 - 30 = 290.
            _facesPanelHeight = panelHeight - 2 * ButtonsStandartHeight - IndicatorsStandartHeight;
            // Too small to fit any face, so the height is left unchanged and listeners are not
            // notified.
            if (_facesPanelHeight <= 0)
            {
                return;
            }

            if (isSelected)
            {
                // In single-channel zoom one button row stays visible, so only one row height is
                // subtracted along with the indicators.
                Height = panelHeight - ButtonsStandartHeight - IndicatorsStandartHeight;
            }
            else
            {
                Height = panelHeight - IndicatorsStandartHeight;
            }

            Canvas.SetRight(this, 0);
            Canvas.SetTop(this, 30);

            ApplyVisualizerParams();
        }

        /// <summary>
        /// Вывести окно с сообщением об ошибке.
        /// </summary>
        /// <param name="errorStr">Текст ошибки.</param>
        public void ShowError(string errorStr)
        {
            McMessageBox.ShowInfo(this, errorStr);
        }

        /// <summary>
        /// Прокрутить панель в первоначальное состояние.
        /// </summary>
        public void ScrollToBeginning()
        {
            FaceViewerPanelScrollViewer.ScrollToHome();
        }
        #endregion

        #region IFaceViewerPanelSizeGetter Members

        /// <summary>
        /// Рассчитать высоту иконки лица и сообщить об изменении размера.
        /// </summary>
        public void ApplyVisualizerParams()
        {
            double itemHeight;
            // Makes sure at least three items fit: if the panel is below 3 * 90 = 270 px, items
            // shrink to a third of it, e.g. 210 gives 70; otherwise they stay at 90.
            if (_facesPanelHeight / MaxItemHeight < MinItemsCount)
            {
                itemHeight = _facesPanelHeight / MinItemsCount;
            }
            else
            {
                itemHeight = MaxItemHeight;
            }

            // Caps the height at 90; the first branch already keeps it below that, so this only
            // guards the cap.
            _oneItemHeight = itemHeight > MaxItemHeight ? MaxItemHeight : itemHeight;
            PanelSizeChanged?.Invoke();
        }
        #endregion

        /// <summary>
        /// Открыть архив с досье человека.
        /// </summary>
        public void OpenArchiveWithDossierInFullscreen()
        {
            var selectedItem = _faceViewerVisualizerVm?.SelectedItem;
            // Nothing opens when nothing is selected or the item has no archive frame.
            if (selectedItem == null || !selectedItem.PhotoFaceItemVm.IsArchiveFrameEnabled)
            {
                return;
            }

            // Remembers what was in full screen before, so it can be restored when the archive
            // closes.
            _fullScreenElement = _fullScreenController.PresentedUiElement as UIElement;

            if (_archiveVideoViewerWithFaceDossier == null)
            {
                _archiveVideoViewerWithFaceDossier = new ArchiveVideoViewerWithFaceDossier();
            }

            _archiveVideoViewerWithDossierVm = new ArchiveVideoViewerWithDossierVm(selectedItem);
            _archiveVideoViewerWithFaceDossier.DataContext = _archiveVideoViewerWithDossierVm;
            _archiveVideoViewerWithFaceDossier.ShowDossier();

            ContextMenu.IsOpen = false;

            _fullScreenController.Present(_archiveVideoViewerWithFaceDossier, hideOthers: true, allowClose: true, allowNonFullscreenFrames: true);
            // Subscribed on every open and removed in the hide handler, so at most one
            // subscription is active per open archive.
            _fullScreenController.PresentedElementHidden += FullScreenControllerOnElementHidden;
            _archiveVideoViewerWithFaceDossier.Visibility = Visibility.Visible;

            // Switching channel reloads the viewer; on the same channel it only seeks, which is
            // cheaper.
            bool isOtherChannel = _lastFullScreenItemVm == null || _lastFullScreenItemVm.ChannelId != selectedItem.ChannelId;
            var viewer = _archiveVideoViewerWithFaceDossier.Viewer;

            if (isOtherChannel)
            {
                viewer.SwitchToChannel(selectedItem.ChannelId, selectedItem.DateTime);
            }
            else
            {
                viewer.MoveToNearestVideoFrame(selectedItem.DateTime);
            }

            viewer.ShowSelectedElements(true);

            // The same channel and time as last time means the frame is already loaded, so the
            // event can be drawn now.
            if (_lastFullScreenItemVm != null && _lastFullScreenItemVm.ChannelId == selectedItem.ChannelId &&
                _lastFullScreenItemVm.DateTime == selectedItem.DateTime)
            {
                // Если такое событие уже загрузилось.
                viewer.VisualizeEventImmediate(selectedItem.Event);
            }
            else
            {
                // Если такого события в архиве еще нет. VisualizeEvent запомнит событие и отобразит его после
                // того как прийдет нужный кадр.
                viewer.VisualizeEventAfterFrameCame(selectedItem.Event);
            }

            // Remembered to decide between a switch and a seek, and between drawing now and
            // drawing later, on the next open.
            _lastFullScreenItemVm = selectedItem;
        }

        /// <summary>
        /// Поставить на место фокус с иконки лица.
        /// </summary>
        internal void ReSelectSelectedItem()
        {
            // Setting null and then the same item forces SelectedItem to change twice, so
            // selection handlers run again even though the item is the same.
            object tmp = ListView.SelectedItem;
            ListView.SelectedItem = null;
            ListView.SelectedItem = tmp;
        }

        /// <summary>
        /// Отписка от событий окна.
        /// </summary>
        private void UnsubscribeFromWindow()
        {
            if (_window == null)
            {
                return;
            }

            _window.LocationChanged -= CloseMiniDossier;
            _window.SizeChanged -= CloseMiniDossier;
            _window.Deactivated -= CloseMiniDossier;
            _window.PreviewMouseDown -= CloseMiniDossier;
            _window.PreviewMouseDown -= UnselectSelectedItem;
        }

        /// <summary>
        /// Событие загрузки.
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="e">Маршрутизируемое событие.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again, e.g. after the control is moved in the visual tree, so old
            // subscriptions are removed first to avoid doubling them.
            if (_faceViewerVisualizerVm != null)
            {
                _faceViewerVisualizerVm.MiniDossierMustBeClosed -= CloseMiniDossier;
            }

            UnsubscribeFromWindow();

            _faceViewerVisualizerVm = DataContext as FaceViewerPanelVm;
            if (_faceViewerVisualizerVm == null)
            {
                return;
            }

            // false here starts a fresh load; the scroll handler passes true to load more.
            _faceViewerVisualizerVm.LoadElements(false);
            _faceViewerVisualizerVm.MiniDossierMustBeClosed += CloseMiniDossier;

            // Moving, resizing or deactivating the window and any click anywhere in it close the
            // pop-up, which would otherwise stay put while the list moves.
            _window = AncestorHelper.FindAncestor<Window>(this);
            _window.LocationChanged += CloseMiniDossier;
            _window.SizeChanged += CloseMiniDossier;
            _window.Deactivated += CloseMiniDossier;
            _window.PreviewMouseDown += CloseMiniDossier;
            _window.PreviewMouseDown += UnselectSelectedItem;
        }

        /// <summary>
        /// Снять выделение с иконки лица, если клик был вне списка.
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="e">Событие.</param>
        private void UnselectSelectedItem(object sender, MouseButtonEventArgs e)
        {
            if (!ListView.IsMouseOver)
            {
                ListView.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Событие закрытия архива.
        /// </summary>
        private void FullScreenControllerOnElementHidden()
        {
            if (_archiveVideoViewerWithFaceDossier != null)
            {
                _archiveVideoViewerWithFaceDossier.Visibility = Visibility.Collapsed;
            }

            _fullScreenController.PresentedElementHidden -= FullScreenControllerOnElementHidden;

            if (_fullScreenElement != null)
            {
                (_fullScreenElement as IPluginRtViewer)?.ShowSelectedElements(true);
                // The element shown earlier is brought back, without non-full-screen frames this
                // time.
                _fullScreenController.Present(_fullScreenElement, hideOthers: true, allowClose: true, allowNonFullscreenFrames: false);
            }

            _fullScreenElement = null;
        }

        /// <summary>
        /// Событие на открытие архива с досье человека.
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="e">Аргументы события.</param>
        private void ListView_OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListView)
            {
                OpenArchiveWithDossierInFullscreen();
            }

            // Marked handled so the double click does not also reach the items or controls below.
            e.Handled = true;
        }

        /// <summary>
        /// Событие с нажатием клавиши мыши на иконке лица.
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="e">Событие.</param>
        private void ListView_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pauses automatic selection for 2 seconds so that a manual click is not overridden
            // straight away by new faces arriving.
            _faceViewerVisualizerVm?.DisabeTemporallyAutoSelection(2.0);
        }

        /// <summary>
        /// Событие изменения положения прокрутки.
        /// Если прокрутка ушла дальше двух высот видимой области, то функция "Вернуться к началу" включается,
        /// если меньше одной высоты видимой области - выключается.
        /// Если достигнут конец списка, то данные в панели подгружаются дальше.
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="e">Событие.</param>
        private void FaceViewerPanelOnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            if (scrollViewer == null || _faceViewerVisualizerVm == null)
            {
                return;
            }

            // The gap between one and two viewport heights keeps the "back to start" option from
            // flickering near a single threshold.
            if (scrollViewer.VerticalOffset > 2 * scrollViewer.ViewportHeight)
            {
                _faceViewerVisualizerVm.ScrollToBeginningAvailable = true;
            }

            if (scrollViewer.VerticalOffset < scrollViewer.ViewportHeight)
            {
                _faceViewerVisualizerVm.ScrollToBeginningAvailable = false;
            }

            // At the bottom of the list the next part is loaded; a list shorter than the viewport
            // has ScrollableHeight 0, so this also fires at once.
            if (scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight)
            {
                _faceViewerVisualizerVm.LoadElements(true);
            }
        }

        /// <summary>
        /// Закрыть мини-досье.
        /// </summary>
        private void CloseMiniDossier()
        {
            MiniDossier.IsOpen = false;
        }

        /// <summary>
        /// Закрыть мини-досье.
        /// </summary>
        /// <param name="o">Объект.</param>
        /// <param name="e">Аргументы события.</param>
        private void CloseMiniDossier(object o, EventArgs e)
        {
            CloseMiniDossier();
        }

        /// <summary>
        /// Открыть мини-досье возле иконки лица.
        /// </summary>
        /// <param name="selectedItem">Выбранный вью-модель.</param>
        private void OpenMiniDossier(FaceViewerPanelItemVm selectedItem)
        {
            // The item is scrolled into view first so that its container exists and the pop-up can
            // be attached to it.
            ListView.ScrollIntoView(selectedItem);

            DependencyObject listViewItem = ListView.ItemContainerGenerator.ContainerFromItem(selectedItem);

            MiniDossier.PlacementTarget = listViewItem as UIElement;
            MiniDossier.IsOpen = true;
        }

        /// <summary>
        /// Обработка события нажатия кнопкой мыши на элемент лица.
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="e">Событие.</param>
        private void OnItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseMiniDossier();

            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            FaceViewerPanelItemVm vm = (sender as FrameworkElement)?.DataContext as FaceViewerPanelItemVm;
            if (vm == null)
            {
                return;
            }

            OpenMiniDossier(vm);
        }

        /// <summary>
        /// Обработка события нажатия кнопки клавиатуры для иконок лиц.
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="e">Событие.</param>
        private void OnListViewKeyDown(object sender, KeyEventArgs e)
        {
            CloseMiniDossier();
        }

        /// <summary>
        /// Обработка события кнопки движения по иконкам на весь список иконки.
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="e">Событие.</param>
        private void OnKeyUpOrDownListView(object sender, KeyEventArgs e)
        {
            CloseMiniDossier();

            // Hooked to both KeyDown and KeyUp; after arrow navigation the pop-up is moved to the
            // newly selected item.
            var vm = _faceViewerVisualizerVm.SelectedItem;
            if (vm == null)
            {
                return;
            }

            OpenMiniDossier(vm);
        }
    }
}
