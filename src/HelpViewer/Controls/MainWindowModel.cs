using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using HelpViewer.Classes;

namespace HelpViewer.Controls
{
    /// <summary>
    /// Взаимодействие с моделью представления
    /// В основном на этом уровне решается, применяются ли данные к данному представлению, и где именно они применяются в случае множественного представления
    /// Доступ к данным может быть организован везде, где они нужны
    /// Обычно, если данные применяются только к одному представлению.
    /// Возможна также обработка данных на этом уровне, если это не предусмотрено более высокой логикой.
    /// </summary>
    public class MainWindowModel
    {
        /// <summary>
        /// Нормальный размер окна в режиме, когда оно не распахнуто во весь экран
        /// </summary>
        public Rect NormalWindowSize { get; set; }

        /// <summary>
        /// true, если панель с вкладками страниц картинки (фрагментом) или оглавлением (поиском) отображена,
        /// false в противном случае
        /// </summary>
        public bool IsTabPanelVisible { get; set; }

        /// <summary>
        /// Сохраняет значение ширины панели, пока она не видна
        /// </summary>
        public GridLength TabPanelWidth { get; set; }

        /// <summary>
        /// Результат поиска по ключевым словам на странице
        /// </summary>
        public List<HelpPage> SearchResultPages { get; set; }

        /// <summary>
        /// Показывает, что поиск проводился в текущем состоянии поискового запроса и не нужно проводить поиск повторно
        /// </summary>
        public bool SearchIsPerformed { get; set; }


        /// <summary>
        /// Copies the tab column width and window bounds from the view, so it must be created after
        /// the view's InitializeComponent. A failure part-way leaves the later properties unset.
        /// </summary>
        public MainWindowModel(MainWindowViewModel viewModel)
        {
            try
            {
                _viewModel = viewModel;
                IsTabPanelVisible = true;
                // Kept so the width can be restored after the panel is hidden.
                TabPanelWidth = View.MainTabColumn.Width;
                SearchResultPages = new List<HelpPage>();
                NormalWindowSize = new Rect(View.Left, View.Top, View.Width, View.Height);
                SearchIsPerformed = false;
            }
            catch
            {
            }
        }


        private MainWindowViewModel _viewModel;

        /// <summary>
        /// Read through the view model each time. Null if the view model is missing.
        /// </summary>
        private MainWindowView View
        {
            get
            {
                try
                {
                    return _viewModel.View;
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
