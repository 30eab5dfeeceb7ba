/*
 * Pairs a XAML-backed view with a view model whose observable string collection is refilled in
 * place on each update.
 */
#region

using System.Collections.Generic;
using System.Windows.Controls;
using GUISDK;
using GUISDK.Helpers;

#endregion

/// <summary>
/// Внутренний класс для реализации View для Grid, отображающего информационные строки камеры
/// </summary>
internal partial class InformationStringsView
{
    public InformationStringsView()
    {
        InitializeComponent();
    }
}

internal class InformationStringsViewModel : BaseViewModel
{
    public InformationStringsViewModel()
    {
        DisplayingStrings = new System.Collections.ObjectModel.ObservableCollection<string>();
    }

    /// <summary>
    /// Строки для отображения
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<string> DisplayingStrings
    {
        get => NotifyPropertyGet(() => DisplayingStrings);
        private set => NotifyPropertySet(() => DisplayingStrings, value);
    }

    /// <summary>
    /// Clears and refills the same collection instead of assigning a new one, so anything bound to
    /// it receives collection change notifications. The private setter is used only by the
    /// constructor.
    /// </summary>
    public void UpdateInformationStrings(List<string> newInformationStringsList)
    {
        DisplayingStrings.Clear();
        DisplayingStrings.AddRange(newInformationStringsList);
    }
}
