/*
 * Keeps one editable list of receipt substrings in step with the delete requests of its items. The
 * constructor copies the given items into an observable collection and subscribes to each item's
 * DeleteRequested. The add command appends a new item with localized sample text and subscribes to
 * it the same way. A delete request removes the sender, unsubscribes from it and moves the
 * selection to the first remaining item. GetSubstrings reads the current texts in list order, and
 * Dispose detaches the handler from the items still in the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GUISDK.Helpers;
using Localization;
using Strings = Localization.Strings;

/// <summary>
/// Модель представления списка подстрок чека
/// </summary>
internal class ReceiptSubstringListViewModel : BaseViewModel, IDisposable
{
    private readonly string _listName;
    private readonly ICommand _addReceiptSubstringCommand;

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="receiptSubstrings">Список подстрок чека</param>
    /// <param name="listName">Название списка</param>
    public ReceiptSubstringListViewModel(IEnumerable<ReceiptSubstringViewModel> receiptSubstrings, string listName)
    {
        // The collection is filled before the subscription loop below, so the loop walks the
        // copied items; a null sequence makes the ObservableCollection constructor throw.
        ReceiptSubstrings = new ObservableCollection<ReceiptSubstringViewModel>(receiptSubstrings);
        _addReceiptSubstringCommand = new GUISDK.Controls.RelayCommand(OnAddReceiptSubstringCommandExecuting);
        _listName = listName;

        foreach (var receiptSubstring in ReceiptSubstrings)
        {
            receiptSubstring.DeleteRequested += OnRequestDeleteReceiptSubstring;
        }
    }

    public void Dispose()
    {
        foreach (var receiptSubstring in ReceiptSubstrings)
        {
            receiptSubstring.DeleteRequested -= OnRequestDeleteReceiptSubstring;
        }
    }

    /// <summary>
    /// Название списка
    /// </summary>
    public string ListName => _listName;

    /// <summary>
    /// Список подстрок чека
    /// </summary>
    public ObservableCollection<ReceiptSubstringViewModel> ReceiptSubstrings
    {
        get { return NotifyPropertyGet(() => ReceiptSubstrings); }
        private set { NotifyPropertySet(() => ReceiptSubstrings, value); }
    }

    /// <summary>
    /// Выбранная подстрока чека
    /// </summary>
    public ReceiptSubstringViewModel SelectedReceiptSubstring
    {
        get { return NotifyPropertyGet(() => SelectedReceiptSubstring); }
        set { NotifyPropertySet(() => SelectedReceiptSubstring, value); }
    }

    /// <summary>
    /// Команда на добавление новой подстроки в список
    /// </summary>
    public ICommand AddReceiptSubstringCommand => _addReceiptSubstringCommand;

    /// <summary>
    /// Получить текст подстрок чека и вернуть этот текст в виде списка строк
    /// </summary>
    /// <returns></returns>
    public List<string> GetSubstrings()
    {
        return ReceiptSubstrings.Select(receiptSubstringVm => receiptSubstringVm.Text).ToList();
    }

    /// <summary>
    /// The command parameter is ignored. Each execution adds another item, so repeated clicks give
    /// several items with the same sample text.
    /// </summary>
    private void OnAddReceiptSubstringCommandExecuting(object parameter)
    {
        var newReceiptSubstring = new ReceiptSubstringViewModel(Strings.Plugins.Integration.PosTerminal.Settings.SubstringExample);
        newReceiptSubstring.DeleteRequested += OnRequestDeleteReceiptSubstring;
        ReceiptSubstrings.Add(newReceiptSubstring);
    }

    private void OnRequestDeleteReceiptSubstring(ReceiptSubstringViewModel receiptSubstringVm)
    {
        ReceiptSubstrings.Remove(receiptSubstringVm);
        receiptSubstringVm.DeleteRequested -= OnRequestDeleteReceiptSubstring;

        // After a deletion the selection moves to the first remaining item, or to null when the
        // list is now empty.
        SelectedReceiptSubstring = ReceiptSubstrings.FirstOrDefault();
    }
}
