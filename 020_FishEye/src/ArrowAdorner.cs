/*
 * Draws arbitrary content in the adorner layer beside a UI element, above it and mostly to its
 * left. The adorner owns a single ContentPresenter, filled through Content and reported as its
 * only visual child. Its visibility is bound to the adorned element's IsVisible, so it hides
 * together with the element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

internal sealed class ArrowAdorner : Adorner
{
    private readonly ContentPresenter _contentPresenter;
    private readonly VisualCollection _collection;

    public ArrowAdorner(UIElement elementToBeAdorned): base(elementToBeAdorned)
    {
        var tmpVisibilityBinding = new System.Windows.Data.Binding("IsVisible")
        {
            Source = elementToBeAdorned,
            Converter = new System.Windows.Controls.BooleanToVisibilityConverter()
        };
        this.SetBinding(VisibilityProperty, tmpVisibilityBinding);
        _collection = new VisualCollection(this);
        _contentPresenter = new ContentPresenter();
        _collection.Add(_contentPresenter);
    }

    public object Content
    {
        get { return _contentPresenter.Content; }
        set { _contentPresenter.Content = value; }
    }

    protected override Size MeasureOverride(Size constraint)
    {
        _contentPresenter.Measure(constraint);

        return (_contentPresenter.DesiredSize);
    }

    protected override Size ArrangeOverride(Size constraint)
    {
        // The content rect ends 40 units right of the adorned element's left edge and 2 units
        // above its top; for a 100 by 30 size the rect is (-60, -32, 100, 30).
        var tmpLeftPos = -constraint.Width + 40;
        var tmpTopPos = -constraint.Height - 2;

        _contentPresenter.Arrange(new Rect(tmpLeftPos, tmpTopPos, constraint.Width, constraint.Height));
        return _contentPresenter.RenderSize;
    }

    protected override Visual GetVisualChild(int index)
    {
        return _collection[index];
    }

    protected override int VisualChildrenCount => _collection.Count;
}
