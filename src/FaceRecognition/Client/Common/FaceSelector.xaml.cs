namespace FaceRecognition.Client.Common
{
    /// <summary>
    /// Interaction logic for FaceSelector.xaml
    /// </summary>
    internal partial class FaceSelector
    {
        #region Constructors

        /// <summary>Create FaceSelector.xaml.cs</summary>
        public FaceSelector()
        {
            // Loads the layout with an image grid, an image and a private overlay canvas.
            InitializeComponent();
        }

        #endregion
    }
}
