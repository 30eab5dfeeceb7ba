/*
 * Window for building a FacePatterns set of face photos and choosing which one is the portrait.
 * Initialize shows an existing set. Photos are added either from image files, each cropped to a
 * face region the user picks and then compressed, or from an ArchiveLite window, and the delete
 * button removes the selected one. The facePatterns field and the lvPatterns items are kept in
 * step by index, so list item i shows Array[i], and the list selection writes PortraitIndex. The
 * field goes back to null whenever the set becomes empty, and Result returns it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using FaceVACSPlugin.Log;
using Localization;
using Strings = Localization.Strings;
using Microsoft.Win32;


namespace FaceVACSPlugin.GUI
{
    /// <summary>
    /// Interaction logic for FacePatternsConfigurator.xaml
    /// </summary>
    public partial class FacePatternsConfigurator : Window
    {
        /// <summary>
        /// Null means no faces are loaded; the set is created on the first add.
        /// </summary>
        FacePatterns facePatterns;

        public FacePatternsConfigurator()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Инициализация конфигурации
        /// </summary>
        public void Initialize(FacePatterns patterns)
        {
            // A null set leaves the list empty and facePatterns unchanged.
            if (patterns == null)
                return;

            // The field is assigned before the selection is set, so the SelectionChanged handler
            // writes PortraitIndex into this set.
            this.facePatterns = patterns;
            int i = 0;
            // Labels are 1-based positions, so the first pattern is shown as "1".
            foreach (PhotoFacePattern p in patterns.Array)
                AddListViewItem((++i).ToString(), p.CompressedPhoto.GetDecompressedImage());

            // Selecting the stored PortraitIndex marks the current portrait in the list.
            lvPatterns.SelectedIndex = patterns.PortraitIndex;
        }

        private void AddListViewItem(string name, BitmapFrame bmp)
        {
            //Контрол в коллекции
            ListViewItem lvi = new ListViewItem();
            lvi.HorizontalContentAlignment = HorizontalAlignment.Center;

            //Сам контент
            StackPanel sp = new StackPanel();

            Label l = new Label();
            l.HorizontalAlignment = HorizontalAlignment.Center;
            l.Content = name;

            // Each item shows a 96x96 thumbnail, scaled uniformly so its aspect ratio is kept,
            // above its number label.
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
            img.Margin = new Thickness(0, 4, 0, 0);
            img.Stretch = System.Windows.Media.Stretch.Uniform;            
            img.Source = bmp;
            img.Width = 96;
            img.Height = 96;

            sp.Children.Add(img);
            sp.Children.Add(l);

            lvi.Content = sp;

            lvPatterns.Items.Add(lvi);
        }

        private void bAddRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();

                dlg.Multiselect = true;
                dlg.FileName = ""; // Default file name
                dlg.DefaultExt = ".jpg"; // Default file extension
                dlg.Filter = Strings.FaceRecognitionPlugin.AllPictures + " (*.jpg;*.jpeg;*.bmp;*.png)|*.jpg;*.jpeg;*.bmp;*.png"; // Filter files by extension                    
                dlg.Title = Strings.FaceRecognitionPlugin.Choose;

                //Показать диалог выбора файла
                bool? dialogResult = null;                
                // A failure to show the dialog is logged and treated like a cancel, since
                // dialogResult stays null.
                try
                {
                    dialogResult = dlg.ShowDialog();
                }
                catch (Exception ex)
                {
                    AlrLogMgr.LogException(ex);
                }

                // Loading is queued on the dispatcher at the plugin priority and runs after this
                // handler returns, outside the surrounding try, so that try does not catch its
                // exceptions.
                if (dialogResult == true)
                    Application.Current.Dispatcher.BeginInvoke(Gardalor.SDKCommon.DefaultPluginDispatcherPriority,
                    new Action(() =>
                    {

                        //Создать экземпляр, если он не был создан ранее
                        if (facePatterns == null)
                            facePatterns = new FacePatterns();

                        //Загружаем файлы
                        foreach (String fileName in dlg.FileNames)
                        {

                            BitmapImage inputPhoto;

                            //Загружаем выбранную картинку в BitmapImage
                            try
                            {
                                inputPhoto = new BitmapImage(new Uri(fileName));
                            }
                            catch (Exception)
                            {
                                MessageBox.Show(String.Format(Strings.FaceRecognitionPlugin.ErrorLoad, System.IO.Path.GetFileName(fileName)), Strings.FaceRecognitionPlugin.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                                // A file that cannot be read shows an error and ends the loop, so
                                // the files after it are not loaded, while files already added
                                // stay.
                                break;
                            }

                            //Конвертируем BitmapImage в Bgr24 (требование FaceVACS)
                            FormatConvertedBitmap inputPhotoBgr24 = new FormatConvertedBitmap(
                                inputPhoto,
                                System.Windows.Media.PixelFormats.Bgr24,
                                null, //палитра (не нужна)
                                0); //порог прозрачности


                            //Выделяем область лица
                            BitmapFrame portraitBitmapFrame = GetCroppedBitmap(inputPhotoBgr24);

                            // The wait cursor covers only compression and adding, not the region
                            // selection above.
                            Mouse.OverrideCursor = Cursors.Wait;

                            FaceVACSPlugin.Database.DB24BitImageCompressed temp_compressed = FaceVACSPlugin.Database.DB24BitImageCompressed.GetCompressedImage(portraitBitmapFrame);

                            this.facePatterns.Array.Add(new PhotoFacePattern(temp_compressed, temp_compressed, null));

                            // The new count is the 1-based number of the pattern just appended,
                            // matching the labels from Initialize.
                            AddListViewItem(facePatterns.Array.Count.ToString(), portraitBitmapFrame);

                            Mouse.OverrideCursor = null;
                        }

                        // If nothing was added to an empty set, the field goes back to null so
                        // Result reports no faces.
                        if (facePatterns.Array.Count == 0)
                            facePatterns = null;
                    }));

            }
            catch (Exception ex)
            {
                AlrLogMgr.LogException(ex);
            }
        }


        private BitmapFrame GetCroppedBitmap(BitmapSource bmpSrc)
        {
            RegionSelector rs = new RegionSelector();
            rs.Title = Strings.FaceRecognitionPlugin.SelectFace;
            rs.SetCurrentFrame(bmpSrc);
            
            // rs.Value is used as fractions of the image size. On an 800x600 image, Left 0.25 and
            // Width 0.5 give x 200 and width 400 pixels, truncated by the int casts.
            if (rs.ShowDialog() == true)
                return BitmapFrame.Create(
                    new CroppedBitmap(
                        bmpSrc, 
                        new System.Windows.Int32Rect(
                            (int)(rs.Value.Left * bmpSrc.PixelWidth),
                            (int)(rs.Value.Top * bmpSrc.PixelHeight),
                            (int)(rs.Value.Width * bmpSrc.PixelWidth),
                            (int)(rs.Value.Height * bmpSrc.PixelHeight))));
            else
                return BitmapFrame.Create(bmpSrc);
        }

        private void bDelRecord_Click(object sender, RoutedEventArgs e)
        {
            int inx = lvPatterns.SelectedIndex;
            if (inx != -1)
            {
                // The same index is removed from the set and from the list so that the two stay
                // aligned.
                facePatterns.Array.RemoveAt(inx);
                if (facePatterns.Array.Count == 0)
                    facePatterns = null;
                // Removing the selected item changes the list selection, so
                // lvPatterns_SelectionChanged writes the new index into PortraitIndex, which is -1
                // when nothing is selected. Result later turns -1 into 0.
                lvPatterns.Items.RemoveAt(inx);
            }
        }

        private void bSelect_Click(object sender, RoutedEventArgs e)
        {

            // Setting DialogResult throws when the window was not opened with ShowDialog; the
            // exception is ignored so Close still runs.
            try { this.DialogResult = true; }
            catch { };

            this.Close();
        }

        /// <summary>
        /// Получить результат конфигурирования.
        /// В случае, если лица не были загружены - вернет null
        /// </summary>
        public FacePatterns Result
        {
            get
            {                
                // A set that exists but has no chosen portrait gets its first pattern as the
                // portrait; any other index is returned as is.
                if ((facePatterns != null) && (facePatterns.PortraitIndex == -1))
                    facePatterns.PortraitIndex = 0;

                return facePatterns;
            }
        }

        //PortraitIndex для FacePatterns выбирается через этот обработчик
        private void lvPatterns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //устанавливаем PortraitIndex
            if (facePatterns != null)
                facePatterns.PortraitIndex = lvPatterns.SelectedIndex;
        }

        private void bAddRecordArc_Click(object sender, RoutedEventArgs e)
        {
            ArchiveLite al = new ArchiveLite();

            // Update is queued before ShowDialog, and ShowDialog runs its own message loop, so the
            // queued Update runs while the archive window is open.
            Application.Current.Dispatcher.BeginInvoke(Gardalor.SDKCommon.DefaultPluginDispatcherPriority,
                    new Action(() =>
                    {
                        al.Update();

                    }));
            // Patterns are added only when the dialog is confirmed and its result is non-null.
            // They are appended after the existing ones and numbered on from them.
            if (al.ShowDialog() == true && al.Result != null)
            {
                //Создать экземпляр, если он не был создан ранее
                if (facePatterns == null)
                    facePatterns = new FacePatterns();
                
                foreach (PhotoFacePattern p in al.Result)
                {
                    this.facePatterns.Array.Add(p);
                    AddListViewItem(facePatterns.Array.Count.ToString(), p.CompressedPhoto.GetDecompressedImage());
                }
            }
        }
    }
}
