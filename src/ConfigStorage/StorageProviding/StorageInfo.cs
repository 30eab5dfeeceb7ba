/*
 * Serializable record of the storage a server is attached to: its id, credentials and location,
 * plus two legacy URL fields. The constructor fills the legacy URLs from the location. After
 * deserialization, a record without a location has one rebuilt from those URLs, so StorageLocation
 * is usable whichever set of fields was stored.
 */
using System;
using System.Runtime.Serialization;
using Gardalor;
using Gardalor.ClientServer;

namespace ConfigStorage.StorageProviding
{
    [Serializable]
    [GardalorSerializable]
    public class StorageInfo
    {
        /// <summary>
        /// OptionalField lets records that lack any of these fields still deserialize, with the
        /// missing ones left at their defaults.
        /// </summary>
        [OptionalField] private readonly Guid _storageId;
        [OptionalField] private readonly String _storageUrl;
        [OptionalField] private readonly String _externalStorageUrl;
        [OptionalField] private readonly AuthInfo _storageAuthInfo;
        /// <summary>
        /// Not readonly because OnDeserializedMethod may assign it after deserialization.
        /// </summary>
        [OptionalField] private ServerLocation _storageLocation;

        /// <summary>
        /// The legacy URL fields are copied from the location here, so the obsolete StorageUrl
        /// property keeps returning the HTTP address.
        /// </summary>
        public StorageInfo(AuthInfo storageAuthInfo, ServerLocation storageLocation, Guid storageId)
        {
            _storageAuthInfo = storageAuthInfo;
            _storageUrl = storageLocation.HttpUrl;
            _externalStorageUrl = storageLocation.HttpExternalUrl;
            _storageLocation = storageLocation;
            _storageId = storageId;
        }

        public Guid StorageId => _storageId;

        [Obsolete("Используйте StorageLocation для получения HTTP и HTTPS адреса хранилища")]
        public string StorageUrl => _storageUrl;

        public ServerLocation StorageLocation => _storageLocation;

        public AuthInfo StorageAuthInfo => _storageAuthInfo;

        /// <summary>
        /// Runs after deserialization and builds a location only when the stored data had none.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            //Преобразование старых версий StorageInfo в новую структуру со StorageLocation
            if (_storageLocation == null)
            {
                var host = Gardalor.Util.UrlHelper.GetHostFromUrl(_storageUrl);
                var hostExternal = Gardalor.Util.UrlHelper.GetHostFromUrl(_externalStorageUrl);
                // The P2P addresses have no stored source, so they are built from each URL's host
                // with the default workstation port.
                var p2pLocalUrl = UrlBuilder.BuildUrl(host, UrlBuilder.DefaultLocalWorkStationPort, Gardalor.Network.NetworkProtocol.P2P);
                var p2pExternalUrl = UrlBuilder.BuildUrl(hostExternal, UrlBuilder.DefaultLocalWorkStationPort, Gardalor.Network.NetworkProtocol.P2P);
                _storageLocation = new ServerLocation(_storageUrl, p2pLocalUrl, _externalStorageUrl, p2pExternalUrl);
            }
        }

        /// <summary>
        /// Placeholder for "no storage", with empty credentials, an empty location and Guid.Empty
        /// as its id. GetStorageInfo returns it when the stored record cannot be read.
        /// </summary>
        public static StorageInfo Empty { get; } = new StorageInfo(AuthInfo.CreateFromStrings("", ""), new ServerLocation(String.Empty, String.Empty), Guid.Empty);
    }
}
