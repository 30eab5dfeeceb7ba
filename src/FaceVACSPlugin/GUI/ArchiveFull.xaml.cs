/*
 * Hosts the archive list next to a frame viewer and a details panel and hands both panels to the
 * list so that a selection shows in them; Update only reloads the list.
 */
using System.Windows;
using System.Windows.Controls;
using Gardalor;
using Gardalor.Gui;
using FaceVACSPlugin.Database;

namespace FaceVACSPlugin.GUI
{
    public partial class ArchiveFull : UserControl, IUpdateable
    {
        public ArchiveFull()
        {
            InitializeComponent();

            archiveControl.FrameViewer = frameViewer;
            archiveControl.MetaInfoControl = metaInfoControl;
        }

        public void Update()
        {
            archiveControl.Update();
        }
    }
}
