/*
 * Reads persons and companies from an Orion Pro integration module over SOAP and turns them into
 * external person and group descriptions for one synchronization run. The static factory builds a
 * WCF client whose binding depends on the URL, then logs in with an MD5 hash of the password and
 * keeps the returned token, which every later request passes. Each query method checks the
 * response Success flag and reports service errors as ExternalSystemException. Communication and
 * timeout failures are mapped to ExternalSystemConnectionException. Dispose closes the client once
 * and aborts it if closing throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using ExternalSystemDataSync.Common;
using Localization;
using OrionPlugin.FaceSync.Settings;
using OrionWsdlService;

namespace Gardalor.ExternalSystemSync
{
	/// <summary>
	/// The constructor is private, so instances come only from CreateAsync, which returns them
	/// already logged in with a token set.
	/// </summary>
	internal class
	OrionExternalFaceProvider : IExternalFaceProvider
	{
		// ReSharper disable once InconsistentNaming
		private const int DefaultTimeout = 60000;

		// ReSharper disable once InconsistentNaming
		private const int DefaultMaxReceivedMessageSize = 16777216;

		private readonly OrionProClient _orionClient;
		private readonly Guid _synchronizationId;

		/// <summary>
		/// Passed to the person converters with every converted person; its value comes from the
		/// localized string resources.
		/// </summary>
		private readonly string _externalSystemKeyWord =
			$"{Strings.ExternalSystemDataSync.Orion.SynchronizationAdditionalInfo}";

		/// <summary>
		/// Null until ConnectAsync succeeds; each query sends it as the session credential.
		/// </summary>
		private string _token;

		/// <summary>
		/// Makes Dispose idempotent so the client is closed at most once.
		/// </summary>
		private bool _disposed;

		private OrionExternalFaceProvider(OrionProClient orionClient, Guid synchronizationId)
		{
			_orionClient = orionClient;
			_synchronizationId = synchronizationId;
		}

		public void Dispose()
		{
			if (_disposed)
				return;

			// Set before closing, so a repeated call returns at once even if Close threw the first
			// time.
			_disposed = true;
			try
			{
				_orionClient.Close();
			}
			catch (Exception)
			{
				// Close can throw on a faulted channel; Abort then tears the channel down without
				// the graceful handshake.
				_orionClient.Abort();
			}
		}

		/// <summary>
		/// Создает объект <see cref="IExternalFaceProvider"/>.
		/// </summary>
		/// <param name="synchronizationSettings">Настройки синхронизации.</param>
		/// <param name="synchronizationId">Идентификатор текущей синхронизации.</param>
		/// <returns>Объект <see cref="IExternalFaceProvider"/>.</returns>
		public static async Task<IExternalFaceProvider> CreateAsync(OrionSettings synchronizationSettings,
			Guid synchronizationId)
		{
			// The URL is taken from the settings; it decides both the endpoint address and whether
			// transport security is used.
			string integrationModuleUrl = synchronizationSettings.GetUrl();

			OrionProClient orionClient = CreateOrionClient(integrationModuleUrl);
			var orionExternalFaceProvider = new OrionExternalFaceProvider(orionClient, synchronizationId);
			try
			{
				await orionExternalFaceProvider.ConnectAsync(synchronizationSettings.Login,
					synchronizationSettings.Password);
			}
			catch
			{
				// On a failed login the half-built provider is disposed so its channel is not left
				// open, and the original exception is rethrown to the caller.
				orionExternalFaceProvider.Dispose();
				throw;
			}

			return orionExternalFaceProvider;
		}

		private static OrionProClient CreateOrionClient(string integrationModuleUrl)
		{
			HttpBindingBase binding = CreateBinding(integrationModuleUrl);

			var endpointAddress = new EndpointAddress($"{integrationModuleUrl}/soap/IOrionPro");

			var orionClient = new OrionProClient(binding, endpointAddress);

			return orionClient;
		}

		private static HttpBindingBase CreateBinding(string integrationModuleUrl)
		{
			HttpBindingBase binding;

			if (integrationModuleUrl.Contains("https://"))
				binding = new BasicHttpsBinding {Security = new BasicHttpsSecurity()};
			else
				binding = new BasicHttpBinding(BasicHttpSecurityMode.None);

			var timeout = TimeSpan.FromMilliseconds(DefaultTimeout);

			binding.OpenTimeout = timeout;
			binding.ReceiveTimeout = timeout;
			binding.SendTimeout = timeout;
			binding.CloseTimeout = timeout;
			binding.MaxReceivedMessageSize = DefaultMaxReceivedMessageSize;

			return binding;
		}

		private async Task ConnectAsync(string login, string password)
		{
			// The module is sent the MD5 hash of the password, not the password itself.
			string passwordHash = MD5Helper.MD5Hash(password);

			try
			{
				GetLoginTokenResponse exportPersonResponse = await _orionClient.GetLoginTokenAsync(login, passwordHash);
				// A reply with Success false counts as a failed connection, not as a generic
				// external error.
				if (!exportPersonResponse.@return.Success)
					throw new ExternalSystemConnectionException(
						"An error occured while try to connect to Orion Pro integration module");

				_token = exportPersonResponse.@return.OperationResult;
			}
			catch (Exception exception)
			{
				// Connection exceptions raised just above pass through unchanged;
				// CommunicationException becomes a connection exception, and anything else,
				// including TimeoutException here, becomes a generic ExternalSystemException.
				if (exception is ExternalSystemConnectionException)
					throw;

				if (exception is CommunicationException)
					throw new ExternalSystemConnectionException(
						"An exception occured while try to connect to Orion Pro integration module", exception);

				throw new ExternalSystemException(
					"An exception occured while try to connect to Orion Pro integration module", exception);
			}
		}

		public async Task<int> GetPersonsCountAsync()
		{
			try
			{
				GetPersonsCountResponse exportPersonResponse =
					await _orionClient.GetPersonsCountAsync(_token);

				// The message joins the ServiceError object, its description and its inner
				// exception message, separated by colons.
				if (!exportPersonResponse.@return.Success)
					throw new ExternalSystemException($"An error occured while try to get persons count from Orion Pro: " +
					                                  $"{exportPersonResponse.@return.ServiceError}:" +
					                                  $"{exportPersonResponse.@return.ServiceError.Description}:" +
					                                  $"{exportPersonResponse.@return.ServiceError.InnerExceptionMessage}");

				int personsCount = exportPersonResponse.@return.OperationResult;

				return personsCount;
			}
			catch (Exception exception)
			{
				// An exception already built above is rethrown as is, so it is not wrapped a
				// second time.
				if (exception is ExternalSystemException)
					throw;

				if (exception is CommunicationException || exception is TimeoutException)
					throw new ExternalSystemConnectionException(
						$"An exception occured while try to get persons count from Orion Pro: {exception.Message}",
						exception);

				throw new ExternalSystemException(
					$"An exception occured while try to get persons count from Orion Pro: {exception.Message}",
					exception);
			}
		}

		public async Task<IEnumerable<ExternalPersonDescription>> GetPersonsAsync(int offset, int portionSize)
		{
			try
			{
				// Paging is done by the service through offset and portionSize; the other flags
				// and the empty array are passed as fixed values.
				GetPersonsResponse getPersonsResponse = await _orionClient.GetPersonsAsync(
					true,
					offset,
					portionSize,
					new string[0],
					false,
					false,
					_token);

				if (!getPersonsResponse.@return.Success)
					throw new ExternalSystemException(
						$"An error occured while try to get person portion from Orion Pro: " +
						$"{getPersonsResponse.@return.ServiceError}:" +
						$"{getPersonsResponse.@return.ServiceError.Description}:" +
						$"{getPersonsResponse.@return.ServiceError.InnerExceptionMessage}");

				// An empty page gives an empty list rather than null.
				if (!getPersonsResponse.@return.OperationResult.Any())
					return new List<ExternalPersonDescription>();

				List<TPersonData>
					personDataArray = getPersonsResponse.@return.OperationResult.ToList();

				// Dismissed persons are dropped after the page is fetched, so a page can be short
				// even when more data remains; a portion of 100 with 3 dismissed persons returns
				// 97, and an all-dismissed page returns an empty list.
				List<TPersonData> activePersonData = personDataArray.Where(personData => !personData.IsDismissed).ToList();

				var externalPersonDescription =
					activePersonData.ConvertAll(ConvertToPersonFace);

				return externalPersonDescription;
			}
			catch (Exception exception)
			{
				if (exception is ExternalSystemException)
					throw;

				if (exception is CommunicationException || exception is TimeoutException)
					throw new ExternalSystemConnectionException(
						$"An exception occured while try to get person portion from Orion Pro: {exception.Message}",
						exception);

				throw new ExternalSystemException(
					$"An exception occured while try to get person portion from Orion Pro: {exception.Message}",
					exception);
			}
		}

		public async Task<ExternalPersonDescriptionWithPhoto> FindPersonWithPhotoByIdAsync(string orionIdString)
		{
			try
			{
				// A non-numeric id throws FormatException, which the catch below wraps into
				// ExternalSystemException; a null string converts to 0.
				var orionId = Convert.ToInt32(orionIdString);
				GetPersonByIdResponse exportPersonResponse =
					await _orionClient.GetPersonByIdAsync(orionId, false, _token);

				if (!exportPersonResponse.@return.Success)
					throw new ExternalSystemException($"An error occured while try to get person data. External ID = {orionIdString} " +
					                                  $"{exportPersonResponse.@return.ServiceError}:" +
					                                  $"{exportPersonResponse.@return.ServiceError.Description}:" +
					                                  $"{exportPersonResponse.@return.ServiceError.InnerExceptionMessage}");

				// A missing person gives null, the same result as a dismissed one below, so
				// callers cannot tell the two apart.
				if (exportPersonResponse.@return.OperationResult == null)
				{
					return null;
				}

				TPersonData personData = exportPersonResponse.@return.OperationResult;

				if (personData.IsDismissed)
				{
					return null;
				}

				ExternalPersonDescriptionWithPhoto externalPersonDescriptionWithPhoto =
					OrionPersonConverter.ConvertToPersonFaceWithPhoto(personData, _synchronizationId, _externalSystemKeyWord);

				return externalPersonDescriptionWithPhoto;
			}
			catch (Exception exception)
			{
				if (exception is ExternalSystemException)
					throw;

				if (exception is CommunicationException || exception is TimeoutException)
					throw new ExternalSystemConnectionException(
						$"An error occured while try to get person data with photo. External ID = {orionIdString}",
						exception);

				throw new ExternalSystemException(
					$"An error occured while try to get person data with photo. External ID = {orionIdString}",
					exception);
			}
		}

		public async Task<int> GetGroupsCountAsync()
		{
			try
			{
				// No count call is used; the whole company list is fetched and its length
				// returned.
				GetCompaniesResponse companiesDataResponse =
					await _orionClient.GetCompaniesAsync(false, false, _token);

				if (!companiesDataResponse.@return.Success)
					throw new ExternalSystemException($"An error occured while try to get companies count from Orion Pro " +
					                                  $"{companiesDataResponse.@return.ServiceError}:" +
					                                  $"{companiesDataResponse.@return.ServiceError.Description}:" +
					                                  $"{companiesDataResponse.@return.ServiceError.InnerExceptionMessage}");

				int groupsCount = companiesDataResponse.@return.OperationResult.Length;

				return groupsCount;
			}
			catch (Exception exception)
			{
				if (exception is ExternalSystemException)
					throw;

				if (exception is CommunicationException || exception is TimeoutException)
					throw new ExternalSystemConnectionException(
						"An exception occured while try to get Groups count from Orion Pro", exception);

				throw new ExternalSystemException(
					"An exception occured while try to get Groups count from Orion Pro", exception);
			}
		}

		public async Task<IEnumerable<ExternalGroupDescription>> GetGroupsAsync(int offset, int portionSize)
		{
			try
			{
				GetCompaniesResponse companiesDataResponse =
					await _orionClient.GetCompaniesAsync(false, false, _token);

				if (!companiesDataResponse.@return.Success)
					throw new ExternalSystemException(
						$"An error occured while try to get companies from Orion Pro" +
						$"{companiesDataResponse.@return.ServiceError}:" +
						$"{companiesDataResponse.@return.ServiceError.Description}:" +
						$"{companiesDataResponse.@return.ServiceError.InnerExceptionMessage}");

				if (!companiesDataResponse.@return.OperationResult.Any())
					return new List<ExternalGroupDescription>();

				// Paging here is client-side: every call downloads the whole company list and then
				// skips and takes from it. With 250 companies, offset 200 and portion 100 return
				// 50 items, and offset 300 returns none.
				List<TCompany>
					companiesArrayDataResult = companiesDataResponse.@return.OperationResult.Skip(offset).Take(portionSize).ToList();

				var personGroupDescription =
					companiesArrayDataResult.ConvertAll(ConvertToPersonGroup);

				return personGroupDescription;
			}
			catch (Exception exception)
			{
				if (exception is ExternalSystemException)
					throw;

				if (exception is CommunicationException || exception is TimeoutException)
					throw new ExternalSystemConnectionException(
						"An exception occured while try to get companies from Orion Pro", exception);

				throw new ExternalSystemException(
					"An exception occured while try to get companies from Orion Pro", exception);
			}
		}

		public async Task<ExternalGroupDescriptionWithColor> FindGroupByIdAsync(string externalId)
		{
			try
			{
				// Same conversion rules as for persons: a non-numeric id ends up as
				// ExternalSystemException and null becomes 0.
				var companyRequestIdForRequest = Convert.ToInt32(externalId);

				GetCompanyByIdResponse getCompanyByIdResponse =
					await _orionClient.GetCompanyByIdAsync(companyRequestIdForRequest, false, false, _token);

				if (!getCompanyByIdResponse.@return.Success)
					throw new ExternalSystemException($"An error occured while try to get company from Orion Pro. External ID = {externalId} " +
					                                  $"{getCompanyByIdResponse.@return.ServiceError}:" +
					                                  $"{getCompanyByIdResponse.@return.ServiceError.Description}:" +
					                                  $"{getCompanyByIdResponse.@return.ServiceError.InnerExceptionMessage}");

				// An unknown company id gives null rather than an exception.
				if (getCompanyByIdResponse.@return.OperationResult == null)
				{
					return null;
				}

				TCompany companyData = getCompanyByIdResponse.@return.OperationResult;

				ExternalGroupDescriptionWithColor externalGroupDescriptionWithColor =
					OrionGroupConverter.ConvertToPersonGroupWithColor(companyData, _synchronizationId);

				return externalGroupDescriptionWithColor;
			}
			catch (Exception exception)
			{
				if (exception is ExternalSystemException)
					throw;

				if (exception is CommunicationException || exception is TimeoutException)
					throw new ExternalSystemConnectionException(
						$"An error occured while try to get company from Orion Pro. External ID = {externalId}",
						exception);

				throw new ExternalSystemException(
					$"An error occured while try to get company from Orion Pro. External ID = {externalId}",
					exception);
			}
		}

		/// <summary>
		/// Used as a method group for ConvertAll so that every converted person carries this
		/// provider's synchronization id and keyword.
		/// </summary>
		private ExternalPersonDescription ConvertToPersonFace(TPersonData personData)
		{
			return OrionPersonConverter.ConvertToPersonFace(personData, _synchronizationId, _externalSystemKeyWord);
		}

		/// <summary>
		/// Used as a method group for ConvertAll; binds the synchronization id to each converted
		/// company.
		/// </summary>
		private ExternalGroupDescription ConvertToPersonGroup(TCompany company)
		{
			return OrionGroupConverter.ConvertToPersonGroup(company, _synchronizationId);
		}
	}
}
