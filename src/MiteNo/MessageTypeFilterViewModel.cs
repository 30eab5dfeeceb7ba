/*
 * Holds the message-type filter for one channel while it is being edited, and fetches from the
 * network service the full lists of log message types and subtypes that the filter can choose
 * from. The order of calls matters: LoadMessageTypesAsync must finish first, since it stores the
 * settings and the fetched lists and sets _settingsReceived. BuildTree then hands that stored data
 * to a tree builder. GetMsgTypeFilterSettings reads the user's choices back from that builder.
 * Until BuildTree has stored a builder, GetMsgTypeFilterSettings has none to read and throws.
 */
using GUISDK.Helpers;
using Localization;
using CalraTec;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MiteNo
{
    internal class MessageTypeFilterViewModel : INotifyPropertyChanged
    {
        private bool _allowAllEvents;
        /// <summary>
        /// Set only at the end of LoadMessageTypesAsync, after both lists have been fetched.
        /// BuildTree checks it so that a tree is never built from null lists.
        /// </summary>
        private bool _settingsReceived;

        private IEnumerable<LogMessageTypeSlimInfo> _messageTypesSlimInfos;
        private IEnumerable<LogMessageSubtypeSlimInfo> _messageSubTypesSlimInfos;

        private MsgTypeFilterSettings _currentSettings;

        /// <summary>
        /// Stays null until BuildTree runs after a load.
        /// </summary>
        private MsgTypeTreeViewBuilder _messageTypesTreeBuilder;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool AllowAllEvents
        {
            get
            {
                return _allowAllEvents;
            }

            set
            {
                if (value == _allowAllEvents)
                {
                    return;
                }

                _allowAllEvents = value;
                OnPropertyChanged(nameof(AllowAllEvents));
            }
        }

        /// <summary>
        /// Every value is read from the tree builder, not from this view model's AllowAllEvents.
        /// ToList copies the identifiers into new lists.
        /// </summary>
        public MsgTypeFilterSettings GetMsgTypeFilterSettings()
        {
            var settings = new MsgTypeFilterSettings()
            {
                AllowAllEvents = _messageTypesTreeBuilder.AreAllTypesAllowed,
                AllowedMsgSubTypes = _messageTypesTreeBuilder.GetAllowedSubTypeIdentifiers().ToList(),
                AllowedLogMsgTypes = _messageTypesTreeBuilder.GetAllowedTypeIdentifiers().ToList()
            };

            return settings;
        }

        /// <summary>
        /// The two requests are awaited one after the other, types first and then subtypes. If
        /// either request throws, _currentSettings and _settingsReceived are left unchanged, but
        /// AllowAllEvents has already been updated.
        /// </summary>
        public async Task LoadMessageTypesAsync(
            MsgTypeFilterSettings msgTypeFilterSettings,
            LNetworkServiceClient authorizedClient)
        {
            AllowAllEvents = msgTypeFilterSettings.AllowAllEvents;

            _messageTypesSlimInfos = await GetMessageTypesAsync( authorizedClient);

            _messageSubTypesSlimInfos = await GetMessageSubTypesAsync( authorizedClient);

            _currentSettings = msgTypeFilterSettings;

            _settingsReceived = true;
        }

        /// <summary>
        /// Called before a load completes, it returns without storing the builder. In that case a
        /// later GetMsgTypeFilterSettings has no builder to read.
        /// </summary>
        public void BuildTree(MsgTypeTreeViewBuilder messageTypesTreeBuilder)
        {
            if ( !_settingsReceived )
            {
                return;
            }

            _messageTypesTreeBuilder = messageTypesTreeBuilder;

            Invoking.InvokeIfRequired( 
                () => messageTypesTreeBuilder.BuildTree( _messageTypesSlimInfos, _messageSubTypesSlimInfos, _currentSettings ) );
        }

        private static async Task<IEnumerable<LogMessageSubtypeSlimInfo>> GetMessageSubTypesAsync(ILNetworkService client)
        {
            var subTypesRequest = new GetLogMessageSubtypesRequest();

            GetLogMessageSubtypesResponse subTypesResponse =
                await client.GetLogMessageSubtypesAsync( subTypesRequest );

            return subTypesResponse.GetLogMessageSubtypesResult;
        }

        private static async Task<IEnumerable<LogMessageTypeSlimInfo>> GetMessageTypesAsync(ILNetworkService client)
        {
            var messageTypeRequest = new GetLogMessageTypesRequest();

            GetLogMessageTypesResponse response = 
                await client.GetLogMessageTypesAsync( messageTypeRequest );

            return response.GetLogMessageTypesResult;
        }

        /// <summary>
        /// The AllowAllEvents setter passes the name explicitly. CallerMemberName supplies it only
        /// when a caller omits the argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
