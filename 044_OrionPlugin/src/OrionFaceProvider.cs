/*
 * Wraps a SOAP client for a remote access-control service as a face and group provider for data
 * synchronization. CreateAsync builds the HTTP or HTTPS binding, opens the client and logs in
 * once, storing a token that every later query passes back. Person queries page on the server and
 * drop dismissed persons, while group queries fetch the whole company list and page it locally.
 * Each query turns an unsuccessful service reply into ExternalSystemException and maps
 * communication or timeout failures to ExternalSystemConnectionException, so callers can tell lost
 * connectivity from other errors. Dispose closes the client, falling back to Abort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ExternalSystemSync;
using ExternalSystemDataSync.Common;
using Localization;
using OrionPlugin.FaceSync.Settings;
using OrionWsdlService;
using Strings = Localization.Strings;

/// <summary>
/// One instance owns one client and one login token; it is built only through CreateAsync, so no
/// query runs before login.
/// </summary>
internal class OrionFaceProvider
  : IExternalFaceProvider,
    IDisposable
{
  private const int TimeoutMilliseconds = 60000;
  private const int MaxReceivedMessageSize = 16777216;
  private readonly OrionProClient _orionClient;
  private readonly Guid _synchronizationId;
  /// <summary>
  /// Set only by LoginAsync, which runs once in CreateAsync; no code here renews it, so every query
  /// reuses the first token.
  /// </summary>
  private string _lastLoginToken;
  private bool _isDisposed;
  /// <summary>
  /// Computed once per instance and attached to every converted person, with or without photo.
  /// </summary>
  private readonly string _additionalInfo = $"{Strings.ExternalSystemDataSync.Orion.SynchronizationAdditionalInfo}";

  /// <summary>
  /// Private so that callers go through CreateAsync, which logs in before handing the provider out.
  /// </summary>
  private OrionFaceProvider(OrionProClient orionClient, Guid synchronizationId)
  {
    this._orionClient = orionClient;
    this._synchronizationId = synchronizationId;
  }

  public void Dispose()
  {
    // Repeated Dispose calls are ignored, so Close runs at most once; a Close that throws, as on
    // a faulted channel, is followed by Abort.
    if (this._isDisposed)
      return;
    this._isDisposed = true;
    try
    {
      this._orionClient.Close();
    }
    catch (Exception)
    {
      this._orionClient.Abort();
    }
  }

  /// <summary>
  /// The provider is returned already logged in. If login throws, the client created here is
  /// aborted.
  /// </summary>
  public static async Task<IExternalFaceProvider> CreateAsync(
    OrionSettings settings,
    Guid synchronizationId)
  {
    OrionProClient orionClient = OrionFaceProvider.CreateOrionClient(settings.GetUrl());
    OrionFaceProvider provider = new OrionFaceProvider(orionClient, synchronizationId);
    try
    {
      await provider.LoginAsync(settings.Login, settings.Password);
    }
    catch
    {
      // The provider is not returned on this path, so the client is aborted here rather than
      // through Dispose; throw keeps the original exception and stack.
      orionClient.Abort();
      throw;
    }
    return (IExternalFaceProvider) provider;
  }

  private static OrionProClient CreateOrionClient(string integrationModuleUrl)
  {
    HttpBindingBase httpBindingBase = OrionFaceProvider.CreateHttpBinding(integrationModuleUrl);
    // The service endpoint is the configured base URL followed by a fixed SOAP path.
    EndpointAddress remoteAddress = new EndpointAddress(integrationModuleUrl + "/soap/IOrionPro");
    return new OrionProClient((Binding) httpBindingBase, remoteAddress);
  }

  private static HttpBindingBase CreateHttpBinding(string urlApi)
  {
    HttpBindingBase endpointBinding;
    if (urlApi.Contains("https://"))
      endpointBinding = (HttpBindingBase) new BasicHttpsBinding()
      {
        Security = {
          Mode = BasicHttpsSecurityMode.Transport,
          Transport = {
            ClientCredentialType = HttpClientCredentialType.None
          }
        }
      };
    else
      endpointBinding = (HttpBindingBase) new BasicHttpBinding(BasicHttpSecurityMode.None);
    // 60000 ms is 60 s, applied to open, send, receive and close.
    TimeSpan timeSpan = TimeSpan.FromMilliseconds(TimeoutMilliseconds);
    endpointBinding.OpenTimeout = timeSpan;
    endpointBinding.ReceiveTimeout = timeSpan;
    endpointBinding.SendTimeout = timeSpan;
    endpointBinding.CloseTimeout = timeSpan;
    // 16777216 bytes is 16 MiB. Responses carrying photos or
    // large person portions above this size fail with a communication error.
    endpointBinding.MaxReceivedMessageSize = MaxReceivedMessageSize;
    return endpointBinding;
  }

  public async Task<int> GetPersonsCountAsync()
  {
    try
    {
      // The stored token authenticates the call; a false Success flag becomes an exception
      // carrying the service error text.
      GetPersonsCountResponse response = await this._orionClient.GetPersonsCountAsync(this._lastLoginToken);
      if (!response.@return.Success)
        throw new ExternalSystemException("An error occured while try to get persons count from Orion Pro: " + $"{response.@return.ServiceError}:" + $"{response.@return.ServiceError.Description}:" + $"{response.@return.ServiceError.InnerExceptionMessage}");
      return response.@return.OperationResult;
    }
    catch (ExternalSystemException ex)
    {
      // Rethrown as is, so the error built inside the try is not wrapped again by the general
      // catch below.
      throw;
    }
    catch (Exception ex)
    {
      // Communication and timeout failures are reported as connection problems; every other
      // failure, such as an unexpected reply, becomes a plain ExternalSystemException.
      if (ex is CommunicationException || ex is TimeoutException)
        throw new ExternalSystemConnectionException($"An exception occured while try to get persons count from Orion Pro: {ex.Message}", ex);
      throw new ExternalSystemException($"An exception occured while try to get persons count from Orion Pro: {ex.Message}", ex);
    }
  }

  public async Task<IEnumerable<ExternalPersonDescription>> GetPersonsAsync(
    int offset,
    int portionSize)
  {
    try
    {
      GetPersonsResponse response = await this._orionClient.GetPersonsAsync(true, offset, portionSize, new string[0], false, false, this._lastLoginToken);
      if (!response.@return.Success)
        throw new ExternalSystemException("An error occured while try to get person portion from Orion Pro: " + $"{response.@return.ServiceError}:" + $"{response.@return.ServiceError.Description}:" + $"{response.@return.ServiceError.InnerExceptionMessage}");
      // Dismissed persons are removed after the server returns the portion, so a portion can come
      // back shorter than portionSize. For example, offset 0 and portionSize 100 with 3 dismissed
      // among the 100 returned yield 97 descriptions, and the next call still has to use offset
      // 100.
      return !response.@return.OperationResult.Any() ? (IEnumerable<ExternalPersonDescription>) new List<ExternalPersonDescription>() : (IEnumerable<ExternalPersonDescription>) response.@return.OperationResult.ToList<TPersonData>().Where<TPersonData>((Func<TPersonData, bool>) (personData => !personData.IsDismissed)).ToList<TPersonData>().ConvertAll<ExternalPersonDescription>(new Converter<TPersonData, ExternalPersonDescription>(this.ConvertToPersonFace));
    }
    catch (ExternalSystemException ex)
    {
      throw;
    }
    catch (Exception ex)
    {
      if (ex is CommunicationException || ex is TimeoutException)
        throw new ExternalSystemConnectionException($"An exception occured while try to get person portion from Orion Pro: {ex.Message}", ex);
      throw new ExternalSystemException($"An exception occured while try to get person portion from Orion Pro: {ex.Message}", ex);
    }
  }

  public async Task<ExternalPersonDescriptionWithPhoto> FindPersonWithPhotoByIdAsync(
    string orionIdString)
  {
    try
    {
      // Convert.ToInt32 throws on a non-numeric or out-of-range ID; that exception is neither a
      // communication nor a timeout error, so it reaches the caller as ExternalSystemException.
      GetPersonByIdResponse response = await this._orionClient.GetPersonByIdAsync(Convert.ToInt32(orionIdString), false, this._lastLoginToken);
      if (!response.@return.Success)
        throw new ExternalSystemException($"An error occured while try to get person data. External ID = {orionIdString} " + $"{response.@return.ServiceError}:" + $"{response.@return.ServiceError.Description}:" + $"{response.@return.ServiceError.InnerExceptionMessage}");
      if (response.@return.OperationResult == null)
        return (ExternalPersonDescriptionWithPhoto) null;
      TPersonData operationResult = response.@return.OperationResult;
      // A dismissed person yields null just like a missing one, so callers cannot tell the two
      // apart.
      return operationResult.IsDismissed ? (ExternalPersonDescriptionWithPhoto) null : OrionPlugin.FaceSync.ConvertToPersonFaceExtension.ConvertToPersonFaceWithPhoto(operationResult, this._synchronizationId, this._additionalInfo);
    }
    catch (ExternalSystemException ex)
    {
      throw;
    }
    catch (Exception ex)
    {
      if (ex is CommunicationException || ex is TimeoutException)
        throw new ExternalSystemConnectionException($"An error occured while try to get person data with photo. External ID = {orionIdString}", ex);
      throw new ExternalSystemException($"An error occured while try to get person data with photo. External ID = {orionIdString}", ex);
    }
  }

  public async Task<int> GetGroupsCountAsync()
  {
    try
    {
      GetCompaniesResponse response = await this._orionClient.GetCompaniesAsync(false, false, this._lastLoginToken);
      if (!response.@return.Success)
        throw new ExternalSystemException("An error occured while try to get companies count from Orion Pro " + $"{response.@return.ServiceError}:" + $"{response.@return.ServiceError.Description}:" + $"{response.@return.ServiceError.InnerExceptionMessage}");
      // The count is the length of the full company list, the same list GetGroupsAsync slices, so
      // counts and portions stay consistent.
      return response.@return.OperationResult.Length;
    }
    catch (ExternalSystemException ex)
    {
      throw;
    }
    catch (Exception ex)
    {
      if (ex is CommunicationException || ex is TimeoutException)
        throw new ExternalSystemConnectionException("An exception occured while try to get Groups count from Orion Pro", ex);
      throw new ExternalSystemException("An exception occured while try to get Groups count from Orion Pro", ex);
    }
  }

  public async Task<IEnumerable<ExternalGroupDescription>> GetGroupsAsync(
    int offset,
    int portionSize)
  {
    try
    {
      // Every call fetches the full company list, and offset and portionSize are applied locally
      // to select the requested portion.
      GetCompaniesResponse response = await this._orionClient.GetCompaniesAsync(false, false, this._lastLoginToken);
      if (!response.@return.Success)
        throw new ExternalSystemException("An error occured while try to get companies from Orion Pro" + $"{response.@return.ServiceError}:" + $"{response.@return.ServiceError.Description}:" + $"{response.@return.ServiceError.InnerExceptionMessage}");
      // Skip and Take do the paging: with 250 companies, offset 200 and portionSize 100 return the
      // last 50, and an offset of 250 or more returns an empty list.
      return !response.@return.OperationResult.Any<TCompany>() ? (IEnumerable<ExternalGroupDescription>) new List<ExternalGroupDescription>() : (IEnumerable<ExternalGroupDescription>) response.@return.OperationResult.Skip<TCompany>(offset).Take<TCompany>(portionSize).ToList<TCompany>().ConvertAll<ExternalGroupDescription>(new Converter<TCompany, ExternalGroupDescription>(this.ConvertToPersonGroup));
    }
    catch (ExternalSystemException ex)
    {
      throw;
    }
    catch (Exception ex)
    {
      if (ex is CommunicationException || ex is TimeoutException)
        throw new ExternalSystemConnectionException("An exception occured while try to get companies from Orion Pro", ex);
      throw new ExternalSystemException("An exception occured while try to get companies from Orion Pro", ex);
    }
  }

  public async Task<ExternalGroupDescriptionWithColor> FindGroupByIdAsync(string externalId)
  {
    try
    {
      // Unlike the person lookup, a company that is found is converted without a dismissed check;
      // only a null result maps to null.
      GetCompanyByIdResponse response = await this._orionClient.GetCompanyByIdAsync(Convert.ToInt32(externalId), false, false, this._lastLoginToken);
      if (!response.@return.Success)
        throw new ExternalSystemException($"An error occured while try to get company from Orion Pro. External ID = {externalId} " + $"{response.@return.ServiceError}:" + $"{response.@return.ServiceError.Description}:" + $"{response.@return.ServiceError.InnerExceptionMessage}");
      return response.@return.OperationResult == null ? (ExternalGroupDescriptionWithColor) null : CompanyGroupExtensions.ConvertToPersonGroupWithColor(response.@return.OperationResult, this._synchronizationId);
    }
    catch (ExternalSystemException ex)
    {
      throw;
    }
    catch (Exception ex)
    {
      if (ex is CommunicationException || ex is TimeoutException)
        throw new ExternalSystemConnectionException($"An error occured while try to get company from Orion Pro. External ID = {externalId}", ex);
      throw new ExternalSystemException($"An error occured while try to get company from Orion Pro. External ID = {externalId}", ex);
    }
  }

  private async Task LoginAsync(string login, string password)
  {
    // The service receives the hash from MD5Helper, not the password itself.
    string passwordHash = Gardalor.MD5Helper.MD5Hash(password);
    try
    {
      GetLoginTokenResponse response = await this._orionClient.GetLoginTokenAsync(login, passwordHash);
      // A login rejected by the service is reported as a connection problem, since no token can be
      // obtained and no later call can succeed.
      if (!response.@return.Success)
        throw new ExternalSystemConnectionException("An error occured while try to connect to Orion Pro integration module");
      this._lastLoginToken = response.@return.OperationResult;
    }
    catch (ExternalSystemConnectionException ex)
    {
      throw;
    }
    catch (Exception ex)
    {
      // Only CommunicationException maps to a connection error here; a TimeoutException during
      // login becomes ExternalSystemException, unlike in the query methods.
      if (ex is CommunicationException)
        throw new ExternalSystemConnectionException("An exception occured while try to connect to Orion Pro integration module", ex);
      throw new ExternalSystemException("An exception occured while try to connect to Orion Pro integration module", ex);
    }
  }

  private ExternalPersonDescription ConvertToPersonFace(TPersonData personData)
  {
    // Used as the converter for person portions so each description carries this synchronization's
    // ID and the shared additional info.
    return OrionPlugin.FaceSync.ConvertToPersonFaceExtension.ConvertToPersonFace(personData, this._synchronizationId, this._additionalInfo);
  }

  private ExternalGroupDescription ConvertToPersonGroup(TCompany company)
  {
    // Used as the converter for group portions, stamping each group with this synchronization's
    // ID.
    return CompanyGroupExtensions.ConvertToPersonGroup(company, this._synchronizationId);
  }
}
