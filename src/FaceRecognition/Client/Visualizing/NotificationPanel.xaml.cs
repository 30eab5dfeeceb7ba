namespace FaceRecognition.Client.Visualizing
{
    using System.Windows.Controls;
    using GUISDK;

    /// <summary>
    /// Логика взаимодействия для NotificationPanel.xaml
    /// </summary>
    public partial class NotificationPanel : UserControl
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public NotificationPanel()
        {
            InitializeComponent();
        }
    }
}
