using System;
using System.Threading.Tasks;
using GUISDK.Helpers;
using ParsecPlugin.Parsec;
using ParsecPlugin.Parsec.Exceptions;
using ParsecPlugin.Settings.GeneralSettings;

namespace ParsecPlugin.GUI.Pages
{
  /// <summary>
  ///   Вспомогательный класс для описания соединения с доменом.
  /// </summary>
  internal class DomainConnectionSettingsWizardViewModel : BaseViewModel
  {
    #region Events

    /// <summary>
    ///   Изменение выбранности соединения.
    /// </summary>
    public event Action<DomainConnectionSettingsWizardViewModel> IsSelectedChanged;

    #endregion

    #region Constructors

    /// <summary>
    ///   Создает экземпляр соединения.
    /// </summary>
    /// <param name="domainConnectionSettings"> Настройки. </param>
    public DomainConnectionSettingsWizardViewModel(DomainConnectionSettings domainConnectionSettings)
    {
      DomainName = domainConnectionSettings.DomainName;
      UserName = domainConnectionSettings.UserName;
      Password = domainConnectionSettings.Password;
    }

    /// <summary>
    /// Presets default credentials, but DomainName stays null until it is assigned.
    /// </summary>
    public DomainConnectionSettingsWizardViewModel()
    {
      UserName = "parsec";
      Password = "parsec";
    }

    #endregion

    #region Properties

    public string DomainName
    {
      get { return domainName; }

      // DomainName is kept in a plain field and is not routed through NotifyPropertySet like the
      // other properties.
      set { domainName = value; }
    }

    public bool IsSelected
    {
      get { return this.NotifyPropertyGet(() => IsSelected); }
      set
      {
        this.NotifyPropertySet(() => IsSelected, value);
        // The event is invoked on every set, including a set to the same value, and only after
        // NotifyPropertySet has stored the value, so handlers read the new state.
        IsSelectedChanged?.Invoke(this);
      }
    }

    public string UserName
    {
      get { return this.NotifyPropertyGet(() => UserName); }
      set { this.NotifyPropertySet(() => UserName, value); }
    }

    public string Password
    {
      get { return this.NotifyPropertyGet(() => Password); }
      set { this.NotifyPropertySet(() => Password, value); }
    }

    public bool IsConnecting
    {
      get { return this.NotifyPropertyGet(() => IsConnecting); }
      set { this.NotifyPropertySet(() => IsConnecting, value); }
    }

    public TerritoriesDownloadingStatus TerritoriesDownloadingStatus
    {
      get { return this.NotifyPropertyGet(() => TerritoriesDownloadingStatus); }
      set { this.NotifyPropertySet(() => TerritoriesDownloadingStatus, value); }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Builds a snapshot of the current property values, so later edits do not affect the returned
    /// object.
    /// </summary>
    public DomainConnectionSettings ToDomainConnectionSettings()
    {
      return new DomainConnectionSettings(DomainName, UserName, Password);
    }

    /// <summary>
    ///   Возвращает территории текущего домена.
    /// </summary>
    /// <param name="parsecClient"> Клиент ParsecGeneral. </param>
    /// <returns> Территории текущего домена. </returns>
    public async Task<TreeItemTerritory> GetDomainTerritories(IntegrationServiceSoapClient parsecClient)
    {
      try
      {
        // Set before any await; the finally block clears it whether the download succeeds or
        // throws.
        IsConnecting = true;
        var domainConnectionSettings = ToDomainConnectionSettings();
        var session = await parsecClient.OpenSession(domainConnectionSettings);
        var result = await session.GetAllTerritoriesAsync();
        // Reached only when both opening the session and fetching the territories have completed
        // without an exception.
        TerritoriesDownloadingStatus = TerritoriesDownloadingStatus.DownloadingSuccess;
        return result;
      }
      catch (Exception exception)
      {
        // Catches any failure, including a ParsecException raised when the server refuses the
        // session. The method then returns null, so callers must check the result before using it.
        TerritoriesDownloadingStatus = TerritoriesDownloadingStatus.DownloadingError;
        ParsecLogger.LogException(
          exception,
          $"The error occured while receiving territories of the domain \"{DomainName}\"");
        return null;
      }
      finally
      {
        IsConnecting = false;
      }
    }

    #endregion

    #region Fields

    /// <summary>
    ///   Полное имя домена.
    /// </summary>
    private string domainName;

    #endregion
  }
}
