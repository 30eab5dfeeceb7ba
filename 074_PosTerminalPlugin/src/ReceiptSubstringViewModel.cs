using System;
using System.Windows.Input;
using GUISDK.Helpers;

/// <summary>
/// Модель представления подстроки чека
/// </summary>
internal class ReceiptSubstringViewModel : BaseViewModel
{
    private readonly ICommand _deleteReceiptSubstringCommand;

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="text">Текст</param>
    public ReceiptSubstringViewModel(string text)
    {
        Text = text;
        // The command takes no parameter and only raises DeleteRequested; the owning list does the
        // actual removal.
        _deleteReceiptSubstringCommand = new GUISDK.Controls.RelayCommand(OnDeleteReceiptSubstringCommandExecuting);
    }

    /// <summary>
    /// Событие, сигнализирующее о запуске удаления данной подстроки
    /// </summary>
    public event Action<ReceiptSubstringViewModel> DeleteRequested;

    /// <summary>
    /// Текст
    /// </summary>
    public string Text
    {
        get { return NotifyPropertyGet(() => Text); }
        set { NotifyPropertySet(() => Text, value); }
    }

    /// <summary>
    /// Находится ли подстрока в режиме редактирования
    /// </summary>
    public bool IsInEditMode
    {
        get { return NotifyPropertyGet(() => IsInEditMode); }
        set { NotifyPropertySet(() => IsInEditMode, value); }
    }

    /// <summary>
    /// Команда на удаление подстроки из списка подстрок чека
    /// </summary>
    public ICommand DeleteReceiptSubstringCommand => _deleteReceiptSubstringCommand;

    private void OnDeleteReceiptSubstringCommandExecuting(object parameter)
    {
        // With no subscriber, as after the list unsubscribes on delete or Dispose, a second delete
        // request does nothing.
        DeleteRequested?.Invoke(this);
    }
}
