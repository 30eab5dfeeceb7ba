/*
 * Hosts a three-tab window (live view, archive, catalog) and connects the live and archive tabs'
 * meta-info panels to the catalog tab. One action adds a face from a selected event to the
 * catalog. The other filters the catalog to the matched person. Config is loaded before the markup
 * is built and saved after the tab contents are disposed on close. Whenever a tab becomes
 * selected, and once after groups are reloaded at load time, the selected tab's content is
 * refreshed through IUpdateable on the dispatcher. Tab contents are found by fixed index, so the
 * tab order must match the three constants.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Gardalor;
using FaceVACSPlugin.Database;
using FaceVACSPlugin.Log;
using FaceVACSPlugin.PT90BShell;
using Localization;
using MacroscopSDK;

namespace FaceVACSPlugin.GUI
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Indexes into tabControl.Items. The casts below assume tab 0 holds Observe, tab 1
		/// ArchiveFull and tab 2 Catalog.
		/// </summary>
		private const int realTimeTabIndex = 0;
		private const int archiveTabIndex = 1;
		private const int catalogTabIndex = 2;

		public MainWindow()
		{
			// Loaded before InitializeComponent, so the configuration is already in place when the
			// child controls are constructed.
			PluginConfig.LoadConfig();

			this.InitializeComponent();

			// AddToCatalogHandler and GoToCatalogHandler initialization
			Observe observeControl = (tabControl.Items[realTimeTabIndex] as TabItem).Content as Observe;
			observeControl.metaInfoControl.AddToCatalogClick += new EventHandler(this.AddToCatalogHandler);
			observeControl.metaInfoControl.GoToCatalogClick += new EventHandler(this.GoToCatalogHandler);

			// AddToCatalogHandler and GoToCatalogHandler initialization
			ArchiveFull archiveControl = (tabControl.Items[archiveTabIndex] as TabItem).Content as ArchiveFull;
			archiveControl.metaInfoControl.AddToCatalogClick += new EventHandler(this.AddToCatalogHandler);
			archiveControl.metaInfoControl.GoToCatalogClick += new EventHandler(this.GoToCatalogHandler);


		}

		private void AddToCatalogHandler(object sender, EventArgs e)
		{
			// The event argument must be an ObjectEventArg wrapping a ListViewRecordRT. Any other
			// payload leaves record null, and the dereferences below throw.
			ListViewRecordRT record = (e as ObjectEventArg).Object as ListViewRecordRT;
			Catalog catalogControl = (tabControl.Items[catalogTabIndex] as TabItem).Content as Catalog;

			// The catalog tab is shown before the frame lookup, so the wait cursor appears over it
			// while the archive is searched.
			tabControl.SelectedIndex = catalogTabIndex;

			try
			{
				Mouse.OverrideCursor = Cursors.Wait;

				int width = 0, height = 0, stride = 0, trackID = 0;
				byte[] pixels = null;
				DateTime? dateTime = null;
				// Looks up the archive frame nearest to the event's source and time. On success
				// the raw pixels are read as 24-bit BGR at 96 DPI using the returned stride.
				if (Common.HostToolSet.ArchiveEventsReader.FindVideoFrameNearest(record.EventSrcId, record.EventTime, out width, out height,
					out stride, out trackID, out pixels, out dateTime))
				{
					BitmapSource source = BitmapSource.Create(width, height, 96, 96,
						System.Windows.Media.PixelFormats.Bgr24, null, pixels, stride);

					// The new pattern pairs the record's face photo with the full frame, both
					// compressed, plus the eye positions. When no frame is found nothing is added
					// and only an error is logged.
					catalogControl.AddRecord(new PhotoFacePattern(DB24BitImageCompressed.GetCompressedImage(record.Photo),
						DB24BitImageCompressed.GetCompressedImage(BitmapFrame.Create(source)), record.EyesInfo));
				}
				else
				{
					AlrLogMgr.LogError("Произошла ошибка при доставании кадра из архива.");
				}
			}
			finally
			{
				// Runs even if the lookup or compression throws, so the wait cursor is always
				// restored.
				Mouse.OverrideCursor = null;
			}
		}

		private void GoToCatalogHandler(object sender, EventArgs e)
		{
			Catalog catalogControl = (tabControl.Items[catalogTabIndex] as TabItem).Content as Catalog;

			ListViewRecordRT record = (e as ObjectEventArg).Object as ListViewRecordRT;

			// Clears previous ids so the filter targets only this person. PersonId.Value throws if
			// the record has no matched person.
			catalogControl.CurrentFilter.Ids.Clear();
			catalogControl.CurrentFilter.Ids.Add(record.PersonId.Value);
			catalogControl.CurrentFilter.LastName = record.LastName;
			catalogControl.CurrentFilter.FirstName = record.FirstName;
			catalogControl.CurrentFilter.Patronymic = record.Patronymic;
			// Marks the filter as active on the catalog's status icon. The tab switch then raises
			// SelectionChanged, which refreshes the catalog with this filter.
			catalogControl.filterStatusIcon.IsActive = true;

			tabControl.SelectedIndex = catalogTabIndex;
		}

		/// <summary>
		/// Same filter setup as GoToCatalogHandler, but driven by an intercept slot instead of a
		/// list record, and callable from outside the window.
		/// </summary>
		public void ShowInCatalog(InterceptSlotRecord slot)
		{
			Catalog catalogControl = (tabControl.Items[catalogTabIndex] as TabItem).Content as Catalog;

			catalogControl.CurrentFilter.Ids.Clear();
			catalogControl.CurrentFilter.Ids.Add(slot.PersonId.Value);
			catalogControl.CurrentFilter.LastName = slot.LastName;
			catalogControl.CurrentFilter.FirstName = slot.FirstName;
			catalogControl.CurrentFilter.Patronymic = slot.Patronymic;
			catalogControl.filterStatusIcon.IsActive = true;

			tabControl.SelectedIndex = catalogTabIndex;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				WaitDialog waitDialog = new WaitDialog { Owner = IdentMenuItem.Instance.MainWindow };
				waitDialog.Initialize(
					delegate
					{
						// Runs as the wait dialog's work. After the groups are reloaded, the
						// current tab's refresh is posted to the application dispatcher rather
						// than called directly.
						DBClient.GroupsReInitialize();
						Application.Current.Dispatcher.BeginInvoke((Action)delegate
							{ ((tabControl.SelectedItem as TabItem).Content as IUpdateable).Update(); },
							Gardalor.SDKCommon.DefaultPluginDispatcherPriority);
					}
				);
				waitDialog.ShowDialog();
			}
			catch (Exception ex)
			{
				// Exceptions thrown while creating or showing the dialog on this call path are
				// logged instead of propagated.
				AlrLogMgr.LogException(ex, string.Empty);
			}
		}

		private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged bubbles up from nested selectors such as list views inside a tab,
			// so only events whose added item is a TabItem trigger a refresh.
			if (e.AddedItems == null || e.AddedItems.Count == 0 || !(e.AddedItems[0] is TabItem))
				return;

			// Posted at the plugin dispatcher priority rather than run inline. The selected
			// content must implement IUpdateable, or the call throws.
			Application.Current.Dispatcher.BeginInvoke((Action)delegate
			{
				((tabControl.SelectedItem as TabItem).Content as IUpdateable).Update();
			}
			, Gardalor.SDKCommon.DefaultPluginDispatcherPriority);
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			// Disposes each tab content that implements IDisposable before the configuration is
			// saved.
			foreach (object item in tabControl.Items)
				if ((item as TabItem).Content is IDisposable)
					((item as TabItem).Content as IDisposable).Dispose();

			PluginConfig.SaveConfig();
		}
	}
}
