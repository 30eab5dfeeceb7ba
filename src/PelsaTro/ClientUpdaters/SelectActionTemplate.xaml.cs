/*
 * Hosts a titled panel. Title and SubTitle set through the property system (for example from XAML)
 * are copied into the lTitle and lSubTitle text blocks by value-changed handlers, while the CLR
 * properties of the same names read and write those text blocks directly. The handlers are
 * attached in the constructor, re-attached on Loaded and detached on Unloaded. TemplateContent
 * exposes only the first child of svContent.
 */
namespace PelsaTro.ClientUpdaters
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Логика взаимодействия для SelectActionTemplate.xaml
    /// </summary>
    public partial class SelectActionTemplate : UserControl
    {
        /// <summary>
        /// The CLR Title and SubTitle wrappers below never call SetValue, so only values set on
        /// these dependency properties themselves reach the change handlers.
        /// </summary>
        public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(SelectActionTemplate), new PropertyMetadata(string.Empty));
        public static DependencyProperty SubTitleProperty = DependencyProperty.Register("SubTitle", typeof(string), typeof(SelectActionTemplate), new PropertyMetadata(string.Empty));

        public SelectActionTemplate()
        {
            this.InitializeComponent();

            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(TitleProperty, typeof(SelectActionTemplate)).AddValueChanged(this, this.OnTitleChanged);
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(SubTitleProperty, typeof(SelectActionTemplate)).AddValueChanged(this, this.OnSubTitleChanged);
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing first keeps a Loaded that follows the constructor's subscription, or a
            // repeated Loaded, from attaching each handler twice.
            this.OnUnloaded(sender, e);
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(TitleProperty, typeof(SelectActionTemplate)).AddValueChanged(this, this.OnTitleChanged);
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(SubTitleProperty, typeof(SelectActionTemplate)).AddValueChanged(this, this.OnSubTitleChanged);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaching on unload keeps the property descriptors from holding these handlers while
            // the control is out of the tree; OnLoaded attaches them again.
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(TitleProperty, typeof(SelectActionTemplate)).RemoveValueChanged(this, this.OnTitleChanged);
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(SubTitleProperty, typeof(SelectActionTemplate)).RemoveValueChanged(this, this.OnSubTitleChanged);
        }

        private void OnTitleChanged(object sender, EventArgs e)
        {
            this.lTitle.Text = (string)this.GetValue(TitleProperty);
        }

        private void OnSubTitleChanged(object sender, EventArgs e)
        {
            // Going through the setter means a null or empty subtitle collapses the label instead
            // of showing blank text.
            this.SubTitle = (string)this.GetValue(SubTitleProperty);
        }

        #region Public Fields

        public string Title
        {
            get { return lTitle.Text; }
            set { lTitle.Text = value; }
        }

        public string SubTitle
        {
            get { return lSubTitle.Text; }
            set
            {
                // On empty input the previous text stays in lSubTitle, so the getter still returns
                // it while the label is hidden.
                if (string.IsNullOrEmpty(value))
                {
                    lSubTitle.Visibility = Visibility.Collapsed;
                    return;
                }

                lSubTitle.Text = value;
                lSubTitle.Visibility = Visibility.Visible;
            }
        }

        public FrameworkElement TemplateContent
        {
            get
            {
                if (svContent.Children.Count == 0)
                {
                    return null;
                }

                return svContent.Children[0] as FrameworkElement;
            }
            // Each set appends, so setting twice stacks two children while the getter keeps
            // returning the first; call ClearContent before replacing.
            set { svContent.Children.Add(value); }
        }

        #endregion Public Fields

        #region Public Functions

        public void ClearContent()
        {
            svContent.Children.Clear();
        }

        #endregion Public Functions
    }
}
