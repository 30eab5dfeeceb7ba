/*
 * Dialog window in which the user picks archived face events, which are returned as face patterns.
 * For each selected row, the select button fetches the nearest full frame from the archive. It
 * pairs that frame's compressed image with the row's cropped face photo and eye data, sets
 * DialogResult and closes. The caller reads Result afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Gardalor;
using System.Windows.Input;
using Gardalor.Gui;
using FaceVACSPlugin.Database;
using FaceVACSPlugin.Log;
using Gardalor.RealTimeFrameProviding;

namespace FaceVACSPlugin.GUI
{
    public partial class ArchiveLite : Window, IUpdateable
    {
        /// <summary>
        /// Stays null until a selection succeeds and is set back to null on error.
        /// </summary>
        private List<PhotoFacePattern> resultList = null;

        public ArchiveLite()
        {
            InitializeComponent();

            Owner = IdentMenuItem.Instance.MainWindow;
        }

        public void Update()
        {
            archiveControl.Update();
        }

        private void bSelect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected the window stays open and Result is unchanged.
                if (archiveControl.lvRecords.SelectedItems.Count == 0) return;

                resultList = new List<PhotoFacePattern>();

                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    foreach (ListViewRecordRT item in archiveControl.lvRecords.SelectedItems)
                    {
                        int width, height, stride, format;
                        byte[] pixels;
                        DateTime? frameTime;
                        // The frame is fetched again at full size instead of using the scaled copy
                        // stored in the row.
                        bool isOK = Common.HostToolSet.ArchiveEventsReader.FindVideoFrameNearest(item.EventSrcId, item.EventTime, out width, out height, out stride, out format, out pixels, out frameTime);

                        // A frame that cannot be found is only logged and skipped, so Result can
                        // hold fewer items than were selected, or none at all.
                        if (isOK == true)
                        {
                            System.Windows.Media.Imaging.BitmapSource bmp = System.Windows.Media.Imaging.BitmapSource.Create(width, height, 96, 96,
                                System.Windows.Media.PixelFormats.Bgr24, null, pixels, stride);

                            resultList.Add(new PhotoFacePattern(DB24BitImageCompressed.GetCompressedImage(item.Photo), DB24BitImageCompressed.GetCompressedImage(System.Windows.Media.Imaging.BitmapFrame.Create(bmp)), item.EyesInfo));
                        }
                        else
                            AlrLogMgr.LogError("Произошла ошибка при доставании кадра из архива.");
                    }
                }
                finally
                {
                    // Restores the normal cursor even when fetching or compressing throws.
                    Mouse.OverrideCursor = null;
                }

                // Any exception skips this, so the window closes without DialogResult and Result
                // is left null.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // On error Result becomes null and the message is shown. Close runs on both the
                // success and the error path.
                resultList = null;
                AlrLogMgr.LogError(ex.ToString());
                MessageBox.Show(this, ex.Message);
            }
            Close();
        }
        public List<PhotoFacePattern> Result
        {
            get { return resultList; }
            set { resultList = value; }
        }
    }
}
