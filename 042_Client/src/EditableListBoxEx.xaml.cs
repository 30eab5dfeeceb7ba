/*
 * A ListBox whose selected item enters edit mode on F2 or on a double-click over a TextBlock
 * inside it. Both handlers find the ListBoxItem and pass it to SetEditableFieldState. That method
 * searches the item's visual tree for an EditableTextBlock and sets its IsInEditMode.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GUISDK;
using EditableTextBlock = FaceVACSPlugin.GUI.EditableTextBlock;

public partial class EditableListBox : ListBox
{
    public EditableListBox()
    {
        KeyDown += OnKeyDown;
        MouseDoubleClick += OnMouseDoubleClick;
    }

    private static void SetEditableFieldState(ListBoxItem item, bool inEditMode)
    {
        // Breadth-first walk that stops at the first EditableTextBlock found. Only the shallowest
        // one, first in child order at that depth, is changed, and nothing happens if the item
        // holds none.
        var queue = new Queue<DependencyObject>();
        queue.Enqueue(item);

        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            var childCount = VisualTreeHelper.GetChildrenCount(current);
            for (var i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(current, i);
                if (child is EditableTextBlock)
                {
                    (child as EditableTextBlock).IsInEditMode = inEditMode;
                    return;
                }
                if (VisualTreeHelper.GetChildrenCount(child) > 0)
                {
                    queue.Enqueue(child);
                }
            }
        }
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.F2)
        {
            return;
        }

        // Acts only when the item itself has keyboard focus. F2 pressed in a child control of the
        // item has a different OriginalSource and is ignored.
        if (!(e.OriginalSource is ListBoxItem))
        {
            return;
        }
        var item = e.OriginalSource as ListBoxItem;
        if (item != null && item.IsSelected)
        {
            SetEditableFieldState(item, true);
        }
    }
    
    private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var position = e.GetPosition(this);
        var hit = InputHitTest(position);
        if (!(hit is TextBlock))
        {
            return;
        }

        DependencyObject parent = hit as TextBlock;
        // Walks up from the hit TextBlock to the ListBoxItem that contains it; a null parent means
        // the click was outside any item.
        while (parent != null && !(parent is ListBoxItem))
        {
            parent = VisualTreeHelper.GetParent(parent);
        }

        if (parent != null && parent is ListBoxItem)
        {
            var item = parent as ListBoxItem;
            if (item.IsSelected)
            {
                SetEditableFieldState(item, true);
            }
        }
    }
}
