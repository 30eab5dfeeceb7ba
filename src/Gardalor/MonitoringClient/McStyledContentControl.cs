/*
 * Defines a WPF content control with string dependency properties Title and SubTitle, each
 * defaulting to empty, registered once in the static constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Gardalor.MonitoringClient
{
    public class McStyledContentControl : ContentControl
    {
        /// <summary>
        /// Assigned in the static constructor, which runs before any instance is created, so the
        /// Title and SubTitle wrappers can use them.
        /// </summary>
        public static DependencyProperty TitleProperty;
        public static DependencyProperty SubTitleProperty;

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string SubTitle
        {
            get => (string)GetValue(SubTitleProperty);
            set => SetValue(SubTitleProperty, value);
        }

        static McStyledContentControl()
        {
            // Registering the same name twice for this owner type would throw, so registration
            // stays in the static constructor that runs once.
            TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(McStyledContentControl),
                new PropertyMetadata(string.Empty));
            SubTitleProperty = DependencyProperty.Register("SubTitle", typeof(string), typeof(McStyledContentControl),
                new PropertyMetadata(string.Empty));

            // Makes the control look up its default style keyed by its own type, so the theme must
            // define that style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(McStyledContentControl),
                new FrameworkPropertyMetadata(typeof(McStyledContentControl)));
        }
    }
}

