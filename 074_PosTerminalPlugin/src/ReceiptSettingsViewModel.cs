/*
 * Builds the editable receipt settings from a PosTerminalChannelSettings instance. Each stored
 * start and end substring is wrapped in its own ReceiptSubstringViewModel and gathered into one of
 * two ReceiptSubstringListViewModel lists, each labelled with a localized name, and the ending
 * timeout is copied as is. The owning settings view model later reads the texts back through
 * GetSubstrings and the timeout through ReceiptEndingTimeoutSeconds, so the settings object passed
 * in is only read here.
 */
using System.Linq;
using GUISDK.Helpers;
using Localization;
using Strings = Localization.Strings;
using PosTerminalPlugin.Settings;

/// <summary>
/// Модель представления настроек чеков
/// </summary>
internal class ReceiptSettingsViewModel : BaseViewModel
{
    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="settings">Настройки</param>
    public ReceiptSettingsViewModel(PosTerminalChannelSettings settings)
    {
        // Select is lazy: the wrappers are created once, when the list view model's constructor
        // copies the sequence into its collection.
        var startReceiptSubstrings = settings.ReceiptStartingSubstrings.Select(text => new ReceiptSubstringViewModel(text));
        StartReceiptSubstringsListVm = new ReceiptSubstringListViewModel(startReceiptSubstrings, Strings.Plugins.Integration.PosTerminal.Settings.ReceiptStart);

        var endReceiptSubstrings = settings.ReceiptEndingSubstrings.Select(text => new ReceiptSubstringViewModel(text));
        EndReceiptSubstringsListVm = new ReceiptSubstringListViewModel(endReceiptSubstrings, Strings.Plugins.Integration.PosTerminal.Settings.ReceiptEnd);

        // Stored as given, since the setter accepts any int, and BuildSettings writes the value
        // back unchanged.
        ReceiptEndingTimeoutSeconds = settings.ReceiptEndingTimeoutSeconds;
    }

    /// <summary>
    /// Модель представления списка начал чеков
    /// </summary>
    public ReceiptSubstringListViewModel StartReceiptSubstringsListVm
    {
        get { return NotifyPropertyGet(() => StartReceiptSubstringsListVm); }
        // The private setter means each list is assigned only in the constructor; the UI edits a
        // list's contents, never replaces the list.
        private set { NotifyPropertySet(() => StartReceiptSubstringsListVm, value); }
    }

    /// <summary>
    /// Модель представления списка концов чеков
    /// </summary>
    public ReceiptSubstringListViewModel EndReceiptSubstringsListVm
    {
        get { return NotifyPropertyGet(() => EndReceiptSubstringsListVm); }
        private set { NotifyPropertySet(() => EndReceiptSubstringsListVm, value); }
    }

    /// <summary>
    /// Время ожидания конца фискального чека (в секундах)
    /// </summary>
    public int ReceiptEndingTimeoutSeconds
    {
        get { return NotifyPropertyGet(() => ReceiptEndingTimeoutSeconds); }
        set { NotifyPropertySet(() => ReceiptEndingTimeoutSeconds, value); }
    }
}
