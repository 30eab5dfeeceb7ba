/*
 * Newest-first list of plate recognitions for a car viewer panel, capped at the owner's
 * _maxItemsDisplayed. InsertItemSorted places items by event time, skips duplicates and copies the
 * owner's layout values onto each item; TrimItems drops the oldest overflow.
 * IsPlateRecognDisplayed is true only when both the owner panel is shown and the feed is enabled,
 * tracked by two flags that SetPanelVisible and SetFeedEnabled update separately.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GUISDK.Helpers;

class PlateRecognitionListViewModel : BaseViewModel
{
    readonly ICarViewerPanel _ownerPanel;
    /// <summary>
    /// Both flags start false, so nothing is displayed until SetPanelVisible and SetFeedEnabled
    /// have each passed true.
    /// </summary>
    bool _isOwnerDisplayed;
    bool _isPredictionPanelDisplayed;

    public PlateRecognitionListViewModel(ICarViewerPanel ownerPanel)
    {
        _ownerPanel = ownerPanel;
        Items = new ObservableCollection<PlateRecognitionItemViewModel>();
    }

    public bool IsPlateRecognDisplayed
    {
        get { return NotifyPropertyGet(() => IsPlateRecognDisplayed); }
        set { NotifyPropertySet(() => IsPlateRecognDisplayed, value); }
    }

    public ObservableCollection<PlateRecognitionItemViewModel> Items
    {
        get { return NotifyPropertyGet(() => Items); }
        set { NotifyPropertySet(() => Items, value); }
    }

    /// <summary>
    /// Besides updating visibility, re-applies the owner's current sizes and additional-info
    /// setting to every existing item.
    /// </summary>
    public  void SetPanelVisible(bool shouldBeDisplayed)
    {
        _isOwnerDisplayed = shouldBeDisplayed;
        IsPlateRecognDisplayed = _isPredictionPanelDisplayed && _isOwnerDisplayed;

        foreach (var item in Items)
        {
            item.ShowAdditionalInfo = _ownerPanel.ShowAdditionalInfo;
            item.ItemWidth = _ownerPanel.ItemWidth;
            item.ItemHeight = _ownerPanel._itemHeightProShortBeamMode;
            item.AdditionalInfoWidth = _ownerPanel.AdditionalInfoWidth;
        }
    }

    public void InsertItemSorted(PlateRecognitionItemViewModel itm, bool doClean = true)
    {
        var pos = 0;
        var maxPos = _ownerPanel._maxItemsDisplayed;
        // A cap below one means nothing can be shown, so the item is dropped before any scan.
        if (maxPos <1)
            return;
        // pos ends one past the last item newer than the new one. Example: times 10:03, 10:02,
        // 10:00 and a new 10:01 give pos 2, between 10:02 and 10:00.
        for (var i = 0; i < Items.Count; i++)
        {
            if (itm.DateTime < Items[i].DateTime)
            {
                pos = i + 1;
            }
        }

        // Items older than a full page of newer entries are never inserted; pos equal to the cap
        // still inserts at the end.
        if (pos > maxPos)
            return;

        // An item with the same time and plate text as an existing one is ignored.
        if (Items.Any(c => c.DateTime == itm.DateTime && c.PlateStr == itm.PlateStr))
            return;

        itm.ItemHeight = _ownerPanel._itemHeightProShortBeamMode;
        itm.ItemWidth = _ownerPanel.ItemWidth;
        itm.AdditionalInfoWidth = _ownerPanel.AdditionalInfoWidth;
        itm.ShowAdditionalInfo = _ownerPanel.ShowAdditionalInfo;

        Items.Insert(pos, itm);

        // Passing false leaves the list above the cap until TrimItems is called, which lets
        // several inserts share one trim.
        if (doClean)
            TrimItems();
    }


    /// <summary>
    /// Updates only the feed flag and recomputes visibility; item layout is left untouched.
    /// </summary>
    public  void SetFeedEnabled(bool shouldBeDisplayed)
    {
        _isPredictionPanelDisplayed = shouldBeDisplayed;
        IsPlateRecognDisplayed = _isPredictionPanelDisplayed && _isOwnerDisplayed;
    }

    public void TrimItems()
    {
        var MaxElementsCount = _ownerPanel._maxItemsDisplayed;
        // Example: a cap of 5 with 7 items removes the last two, which are the oldest.
        if (MaxElementsCount > Items.Count)
            return;

        while (Items.Any() && Items.Count > MaxElementsCount)
        {
            Items.RemoveAt(Items.Count - 1);
        }
    }
}
