using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media;

namespace Gardalor.GUI
{
    /// <summary>An adorner that shows a control (Content) under the element it adorns, as wide as the element.</summary>
    public class ControlAdorner : Adorner
    {
        private readonly ContentPresenter _presenter = new ContentPresenter();

        public ControlAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            AddVisualChild(_presenter);
        }

        public object Content
        {
            get { return _presenter.Content; }
            set { _presenter.Content = value; }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _presenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _presenter.Measure(constraint);
            return _presenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _presenter.Arrange(new Rect(new Point(0, AdornedElement.RenderSize.Height), _presenter.DesiredSize));
            return finalSize;
        }
    }
}
