using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Gardalor.Config;
using GUISDK;
using Strings = Localization.Strings.SelvoTra.BackupWindow;

namespace ArchivePlayer.Controls
{
    /// <summary>
    /// The backup of the opened archive (033's player): the archive files that hold a chosen channel within the span
    /// are copied, with their header files, into the output folder the user gives.
    /// </summary>
    public class BackupWindow : Window
    {
        private readonly IUserInteractiveService _userInteractiveService;
        private readonly TextBox _outDir = new TextBox { Margin = new Thickness(0, 0, 0, 5) };
        private readonly ListBox _channels = new ListBox { Height = 150, SelectionMode = SelectionMode.Multiple, Margin = new Thickness(0, 0, 0, 5) };
        private readonly TextBlock _status = new TextBlock();
        private ArchiveManager2 _archive;
        private DateTime _fromTimeUtc;
        private DateTime _toTimeUtc;

        public BackupWindow(IFrameDecodingService frameDecodingService, ArchiveFramesReceiverFabric archiveFramesReceiverFabric, ICommonConfigReader commonConfigReader,
            IChannelsConfigReader channelsConfigReader, IMultiServerConfigReader multiServerConfigReader, IUserInteractiveService userInteractiveService)
        {
            _userInteractiveService = userInteractiveService;
            Width = 400;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var start = new Button { Content = "OK" };
            start.Click += (sender, e) => Backup();
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(_outDir);
            panel.Children.Add(_channels);
            panel.Children.Add(start);
            panel.Children.Add(_status);
            Content = panel;
        }

        public void Initialize(ArchiveManager2 archive, List<Guid> channels, DateTime fromTimeUtc, DateTime toTimeUtc)
        {
            _archive = archive;
            _fromTimeUtc = fromTimeUtc;
            _toTimeUtc = toTimeUtc;
            foreach (var channel in channels)
                _channels.Items.Add(new TextBlock { Text = archive.ArchiveInfoHolder.GetChannelName(channel), Tag = channel });
        }

        /// <summary>The files holding any chosen channel's frames within the span, by their headers.</summary>
        public static List<ArchiveStore> FindFilesToBackup(ArchiveManager2 archive, ICollection<Guid> channels, DateTime fromTimeUtc, DateTime toTimeUtc)
        {
            return archive.ArchiveInfoHolder.GetArchiveFiles().Where(file => file.Header != null
                && file.Header.ChannelsGuids.Any(channels.Contains)
                && (file.Header.MinDateTime ?? DateTime.MaxValue) <= toTimeUtc
                && (file.Header.MaxDateTime ?? file.Header.MinDateTime ?? DateTime.MinValue) >= fromTimeUtc).ToList();
        }

        private void Backup()
        {
            var outDir = _outDir.Text.Trim();
            if (outDir.Length == 0)
            {
                _userInteractiveService.ShowInfo(Strings.OutDirIsEmptyError);
                return;
            }
            var channels = _channels.SelectedItems.Cast<TextBlock>().Select(item => (Guid)item.Tag).ToList();
            if (channels.Count == 0)
            {
                _userInteractiveService.ShowInfo(Strings.NoChannelsSelectedError);
                return;
            }
            try
            {
                Directory.CreateDirectory(outDir);
            }
            catch (Exception)
            {
                _userInteractiveService.ShowInfo(Strings.DirCreationError);
                return;
            }
            try
            {
                foreach (var file in FindFilesToBackup(_archive, channels, _fromTimeUtc, _toTimeUtc))
                {
                    var source = _archive.ArchiveInfoHolder.GetArchiveFilePath(file);
                    foreach (var path in new[] { source, source + ".hdr", source + ".copy.hdr" }.Where(File.Exists))
                        File.Copy(path, Path.Combine(outDir, Path.GetFileName(path)), true);
                }
                _status.Text = Strings.BackupingIsDone;
            }
            catch (Exception ex)
            {
                Gardalor.GUI.Log.HandleException(ex);
                _userInteractiveService.ShowInfo(Strings.BackupingError);
            }
        }
    }
}
