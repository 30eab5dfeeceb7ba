/*
 * Holds the loaded help tree and the page chosen for display, and keeps a per-culture slice of
 * that tree in step with the chosen page. Assigning CurrentPage first rebuilds CurrentHelp from
 * those top-level children of AllHelp whose Culture matches the new page, then stores the page.
 * AllHelp must therefore be set before CurrentPage for the slice to be filled. Errors in either
 * step are swallowed, and the page is stored even when building the slice failed.
 */
using System;
using System.Windows;
using HelpViewer.Classes;

namespace HelpViewer
{
    public class AppModel
    {
        public App App
        {
            get
            {
                return Application.Current as App;
            }
        }

        public HelpPage AllHelp { get; set; }


        private HelpPage _currentPage;

        /// <summary>
        /// Текущая страница, соответствующая параметрам приложения, выбранная для отображения на экране
        /// </summary>
        public HelpPage CurrentPage
        {
            get
            {
                try
                {
                    return _currentPage;
                }
                catch
                {
                    return new HelpPage();
                }
            }
            set
            {
                try
                {
                    SetCurrentHelp(value);
                    _currentPage = value;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Раздел описания для текущей культуры
        /// </summary>
        public HelpPage CurrentHelp { get; set; }


        public AppModel()
        {
            try
            {
                AllHelp = new HelpPage();
                CurrentPage = new HelpPage();
            }
            catch
            {
            }
        }


        private void SetCurrentHelp(HelpPage newCurrentPage)
        {
            try
            {
                // The culture is trimmed, so a culture made only of spaces becomes empty and
                // leaves CurrentHelp unchanged; a null culture throws here and is swallowed by the
                // catch.
                string newCulture = newCurrentPage.Culture.Trim();

                if (!string.IsNullOrEmpty(newCulture))
                {
                    // The slice is rebuilt only when the culture differs from that of the slice
                    // already built. For example, switching between two pages of "ru" keeps the
                    // existing CurrentHelp, while moving to an "en" page builds a new one.
                    if ((AllHelp != null) && (!((CurrentHelp != null) && (CurrentHelp.Culture == newCulture))))
                    {
                        HelpPage newCurrentHelp = new HelpPage(newCulture, string.Empty, string.Empty, string.Empty);

                        foreach (HelpPage i in AllHelp.Children)
                            if (newCulture == i.Culture)
                                newCurrentHelp.Children.Add(i);
                        CurrentHelp = newCurrentHelp;
                    }
                }
            }
            catch
            {
            }
        }
    }
}
