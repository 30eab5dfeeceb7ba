/*
 * Lets checkable WPF menu items act as a radio group through an attached GroupName property.
 * Setting a non-empty name records the item and its group in a static dictionary and subscribes
 * one handler to both Checked and Unchecked. Setting the name to empty removes the item and
 * unsubscribes it. On either event the handler looks at the source item's group. If no member is
 * checked, it checks the source item again. Otherwise it unchecks every other member of the group.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

public class MenuItemGroupBehavior : DependencyObject
{
    // Using a DependencyProperty as the backing store for GroupName.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty GroupNameProperty =
        DependencyProperty.RegisterAttached(
            "GroupName",
            typeof(string),
            typeof(MenuItemGroupBehavior),
            new PropertyMetadata(string.Empty, OnGroupNamePropertyValueChanged));

    public static void SetGroupName(MenuItem element, string value)
    {
        element.SetValue(GroupNameProperty, value);
    }

    public static string GetGroupName(MenuItem element)
    {
        // The default value is string.Empty, so an item that never had a name returns an empty
        // string.
        return element.GetValue(GroupNameProperty).ToString();
    }

    private static void OnGroupNamePropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs o)
    {
        var menuItem = d as MenuItem;
        if (menuItem == null)
        {
            return;
        }

        var currentGroupName = o.NewValue.ToString();
        var oldGroupName = o.OldValue.ToString();

        // An empty or null new name takes the item out of its group, which also covers clearing a
        // name that was never set.
        if (string.IsNullOrEmpty(currentGroupName))
        {
            removeEventsListening(menuItem);
            return;
        }
        else if (currentGroupName != oldGroupName)
        {
            // The old registration is removed before Add, because Dictionary.Add throws on a key
            // that is already present and the handlers would otherwise be subscribed twice.
            if (!string.IsNullOrEmpty(oldGroupName))
            {
                removeEventsListening(menuItem);
            }
            MenuItems.Add(menuItem, o.NewValue.ToString());
            menuItem.Checked += ChangeIsCheckedValueForOtherCheckedRadioItems;
            menuItem.Unchecked += ChangeIsCheckedValueForOtherCheckedRadioItems;
            return;
        }
    }

    private static void removeEventsListening(MenuItem d)
    {
        MenuItems.Remove(d);
        d.Checked -= ChangeIsCheckedValueForOtherCheckedRadioItems;
        d.Unchecked -= ChangeIsCheckedValueForOtherCheckedRadioItems;
    }

    private static void ChangeIsCheckedValueForOtherCheckedRadioItems(object d, RoutedEventArgs o)
    {
        var menuItem = o.OriginalSource as MenuItem;
        if (menuItem == null)
        {
            return;
        }
        // Scans the source item's group for any checked member. On a Checked event the source
        // itself counts.
        bool isAlreadyAnyItemsChecked = false;
        foreach (var keyValuePair in MenuItems)
        {
            if (keyValuePair.Value == GetGroupName(menuItem))
            {
                if (keyValuePair.Key.IsChecked)
                {
                    isAlreadyAnyItemsChecked = true;
                    break;
                }
            }
        }
        if (!isAlreadyAnyItemsChecked)
        {
            // Checked is detached while IsChecked is set to true, so this handler does not run
            // again for that assignment. Unchecked stays attached.
            menuItem.Checked -= ChangeIsCheckedValueForOtherCheckedRadioItems;
            menuItem.IsChecked = true;
            menuItem.Checked += ChangeIsCheckedValueForOtherCheckedRadioItems;
            return;
        }

        // A member of the group was found checked, so every other member of the source's group is
        // set to unchecked.
        foreach (var keyValuePair in MenuItems)
        {
            if (keyValuePair.Value == GetGroupName(menuItem))
            {
                if (keyValuePair.Key != menuItem)
                {
                    keyValuePair.Key.IsChecked = false;
                }
            }
        }
    }
    /// <summary>
    /// Static, so one map holds items from every menu. An entry stays until that item's group name
    /// is set to empty.
    /// </summary>
    public static Dictionary<MenuItem, string> MenuItems = new Dictionary<MenuItem, string>();

}
