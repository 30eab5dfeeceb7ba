/*
 * Opens a drop-down of time-range presets under a button, and clicking an item rewrites the start
 * and end time of the given archive filter. A custom callback positions the menu at the button's
 * lower-left corner, in the host control's coordinates. The handlers capture the filter object
 * itself, so changes reach whoever holds the same instance, while the ref parameter is never
 * reassigned.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using FaceVACSPlugin.Database;
using Localization;
using Strings = Localization.Strings;

namespace FaceVACSPlugin.GUI
{
	public static class Presets
	{
		public static void Presets_Click(object sender, RoutedEventArgs e, ref DBFilterARC curFilter, UserControl control)
		{
			Button button = sender as Button;

			ContextMenu contextmenu = new ContextMenu();

			MenuItem miLast10min = new MenuItem { Header = Strings.AutoVPRSPlugin.FiltersControlMain.Last10min };
			// Copied to a local because anonymous methods cannot capture ref parameters. The
			// handlers change this object, not the caller's variable.
			DBFilterARC filter = curFilter;
			miLast10min.Click += delegate (object snd, RoutedEventArgs args)
			{
				// EndTime is set first so that StartTime is measured from the same instant.
				filter.EndTime = DateTime.Now;
				filter.StartTime = filter.EndTime.AddMinutes(-10);
			};
			contextmenu.Items.Add(miLast10min);

			MenuItem miLast30min = new MenuItem { Header = Strings.AutoVPRSPlugin.FiltersControlMain.Last30min };
			miLast30min.Click += delegate (object snd, RoutedEventArgs args)
			{
				filter.EndTime = DateTime.Now;
				filter.StartTime = filter.EndTime.AddMinutes(-30);
			};
			contextmenu.Items.Add(miLast30min);

			MenuItem miLast1Hour = new MenuItem { Header = Strings.AutoVPRSPlugin.FiltersControlMain.LastHour };
			miLast1Hour.Click += delegate (object snd, RoutedEventArgs args)
			{
				filter.EndTime = DateTime.Now;
				filter.StartTime = filter.EndTime.AddHours(-1);
			};
			contextmenu.Items.Add(miLast1Hour);

			MenuItem miToday = new MenuItem { Header = Strings.AutoVPRSPlugin.FiltersControlMain.Today };
			miToday.Click += delegate (object snd, RoutedEventArgs args)
			{
				filter.EndTime = DateTime.Now;
				filter.StartTime = DateTime.Today;
			};
			contextmenu.Items.Add(miToday);

			MenuItem miYesterday = new MenuItem { Header = Strings.AutoVPRSPlugin.FiltersControlMain.Tomorrow };
			miYesterday.Click += delegate (object snd, RoutedEventArgs args)
			{
				// Covers the whole previous calendar day, from its midnight to today's midnight.
				filter.StartTime = DateTime.Today.AddDays(-1);
				filter.EndTime = DateTime.Today;
			};
			contextmenu.Items.Add(miYesterday);

			MenuItem miToWeekday = new MenuItem { Header = Strings.AutoVPRSPlugin.FiltersControlMain.ThisWeek };
			miToWeekday.Click += delegate (object snd, RoutedEventArgs args)
			{
				// Weeks start on Monday. DayOfWeek numbers Sunday as 0, so Sunday goes back 6 days
				// and other days go back dayOfWeek - 1. Example: Wednesday (3) gives a shift of
				// -2.
				DateTime now = DateTime.Now;

				int shift;
				int dayOfWeek = (int)now.DayOfWeek;
				if (dayOfWeek == 0)
					shift = -6;
				else
					shift = 1 - dayOfWeek;

				filter.StartTime = DateTime.Today.AddDays(shift);
				filter.EndTime = now;
			};
			contextmenu.Items.Add(miToWeekday);

			MenuItem miLastWeek = new MenuItem { Header = Strings.AutoVPRSPlugin.FiltersControlMain.LastWeek };
			miLastWeek.Click += delegate (object snd, RoutedEventArgs args)
			{
				DateTime today = DateTime.Today;

				int shift;
				int dayOfWeek = (int)today.DayOfWeek;
				if (dayOfWeek == 0)
					shift = -6;
				else
					shift = 1 - dayOfWeek;

				// Ends at this week's Monday midnight and starts seven days earlier. On a
				// Wednesday this spans from last Monday to this Monday.
				filter.EndTime = today.AddDays(shift);
				filter.StartTime = filter.EndTime.AddDays(-7);
			};
			contextmenu.Items.Add(miLastWeek);

			contextmenu.Placement = PlacementMode.Custom;
			contextmenu.CustomPopupPlacementCallback =
				new CustomPopupPlacementCallback((popupSize, targetSize, offset) =>
				{
					// Computed when the popup opens: the button's bottom-left corner in the
					// coordinates of control, which is also the placement target.
					Point desiredPos = button.TransformToAncestor(control).Transform(new Point(0, button.ActualHeight));

					return new[] { new CustomPopupPlacement(desiredPos, PopupPrimaryAxis.None)
				};
				});

			contextmenu.PlacementTarget = control;
			contextmenu.IsOpen = true;
		}
	}
}
