/*
 * Builds and opens a context menu of preset time ranges under the clicked button; choosing an item
 * writes StartTime and EndTime of the given filter. The menu is created anew on every click. The
 * times are read when an item is chosen, not when the menu opens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using AutoVPRSPlugin.Database;

namespace PlateRecognition.Client.Common
{
    public static class Presets
    {
        /// <summary>
        /// Реализация обработчика выбора предустановленных значений временного интервала фильтра
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="curFilter">Текущий фильтр, для которого устанавливается интервал</param>
        public static void Presets_Click(object sender, RoutedEventArgs e, ref DbFilter curFilter, UserControl control)
        {
            Button button = sender as Button;
            ContextMenu menu = new ContextMenu();
            MenuItem last10MinItem = new MenuItem { Header = Localization.Strings.AutoVPRSPlugin.FiltersControlMain.Last10min };
            // A lambda cannot capture a ref parameter, so the filter is put in a local that every
            // item handler closes over. The handlers run later, after this method has returned.
            DbFilter tmpFilter = curFilter;
            last10MinItem.Click += (snd, args) => 
            {
                tmpFilter.EndTime = DateTime.Now;
                tmpFilter.StartTime = tmpFilter.EndTime.AddMinutes(-10);
            };
            menu.Items.Add(last10MinItem);
            MenuItem last30MinItem = new MenuItem { Header = Localization.Strings.AutoVPRSPlugin.FiltersControlMain.Last30min };
            last30MinItem.Click += (snd, args) =>
            {
                tmpFilter.EndTime = DateTime.Now;
                tmpFilter.StartTime = tmpFilter.EndTime.AddMinutes(-30);
            };
            menu.Items.Add(last30MinItem);
            MenuItem lastHourItem = new MenuItem { Header = Localization.Strings.AutoVPRSPlugin.FiltersControlMain.LastHour };
            lastHourItem.Click += (snd, args) =>
            {
                tmpFilter.EndTime = DateTime.Now;
                tmpFilter.StartTime = tmpFilter.EndTime.AddHours(-1);
            };
            menu.Items.Add(lastHourItem);
            MenuItem todayItem = new MenuItem { Header = Localization.Strings.AutoVPRSPlugin.FiltersControlMain.Today };
            todayItem.Click += (snd, args) =>
            {
                tmpFilter.EndTime = DateTime.Now;
                // The range runs from local midnight to now.
                tmpFilter.StartTime = DateTime.Today;
            };
            menu.Items.Add(todayItem);
            MenuItem previousDayItem = new MenuItem { Header = Localization.Strings.AutoVPRSPlugin.FiltersControlMain.Tomorrow };
            previousDayItem.Click += (snd, args) =>
            {
                // This item covers the whole previous day, from midnight yesterday up to midnight
                // today.
                tmpFilter.StartTime = DateTime.Today.AddDays(-1);
                tmpFilter.EndTime = DateTime.Today;
            };
            menu.Items.Add(previousDayItem);
            MenuItem thisWeekItem = new MenuItem { Header = Localization.Strings.AutoVPRSPlugin.FiltersControlMain.ThisWeek };
            thisWeekItem.Click += (snd, args) =>
            {
                DateTime now = DateTime.Now;
                int weekDays;
                // DayOfWeek counts Sunday as 0 and Monday as 1, so 1 - day is the offset back to
                // Monday: Wednesday (3) gives -2. Sunday would give +1, so -6 is used to reach the
                // Monday before.
                if (now.DayOfWeek != DayOfWeek.Sunday)
                {
                    weekDays = 1 - (int) now.DayOfWeek;
                }
                else
                {
                    weekDays = -6;
                }

                tmpFilter.StartTime = (DateTime.Today).AddDays(weekDays);
                tmpFilter.EndTime = now;
            };
            menu.Items.Add(thisWeekItem);
            MenuItem lastWeekItem = new MenuItem { Header = Localization.Strings.AutoVPRSPlugin.FiltersControlMain.LastWeek };
            lastWeekItem.Click += (snd, args) =>
            {
                DateTime today = DateTime.Today;
                int weekDays;
                if (today.DayOfWeek != DayOfWeek.Sunday)
                {
                    weekDays = 1 - (int) today.DayOfWeek;
                }
                else
                {
                    weekDays = -6;
                }
                // The end is midnight of this week's Monday and the start is seven days earlier,
                // so on any day the range is the full Monday-to-Sunday week before.
                tmpFilter.EndTime = today.AddDays(weekDays);
                tmpFilter.StartTime = tmpFilter.EndTime.AddDays(-7);
            };
            menu.Items.Add(lastWeekItem);
            menu.Placement = PlacementMode.Custom;
            // Places the menu at the button's bottom-left corner, converted into the coordinates
            // of control, which is also the placement target.
            menu.CustomPopupPlacementCallback = ( (popupSize, targetSize, offset) => 
                                                    {
                                                      Point point = button.TransformToAncestor(control).Transform(new Point(0, button.ActualHeight));
                                                      CustomPopupPlacement placement = new CustomPopupPlacement(point, PopupPrimaryAxis.None);
                                                      return new CustomPopupPlacement[] { placement };
                                                    });
            menu.PlacementTarget = control;
            // Opening at once shows the menu on this click without attaching it to the button.
            menu.IsOpen = true;
        }
    }
}
