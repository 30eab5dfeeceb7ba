/*
 * REST parameters for a scenario action that sends a mobile push message to named users. ToAction
 * validates the fields and builds a MobilePushServiceAction, injecting its dependencies before
 * adding the users by name.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Rest.Exceptions;

namespace ConfigStorage.Rest.Configure.Objects.Channels.Scenarios
{
    [Serializable]
    internal class RestMobilePushMessageActionParams : RestActionParams
    {
        #region Constructors

        public RestMobilePushMessageActionParams()
        {

        }

        #endregion

        public string TextToSend;
        public List<string> UsersList;

        public override RestScenarioActionType GetScenarioActionType()
        {
            return RestScenarioActionType.MobilePushMessage;
        }

        /// <summary>
        /// Throws RestParsingException when the user list is null or empty, or when the text is
        /// null or empty. Users are then added in list order, and any duplicates are passed on as
        /// given.
        /// </summary>
        public override Gardalor.Action_.IAction ToAction()
        {
            if (UsersList == null || UsersList?.Count == 0)
                throw new RestParsingException(string.Format("{0} cannot be null or empty", nameof(UsersList)));

            if (string.IsNullOrEmpty(TextToSend))
                throw new RestParsingException(string.Format("{0} cannot be null or empty", nameof(TextToSend)));

            var pushAction = new Gardalor.Action_.MobilePushServiceAction();
            pushAction.TextToSend = TextToSend;
            FieldDependenciesInjectorProvider.GetDependenciesInjector().InjectDependencies(pushAction);

            foreach (var userName in UsersList)
                pushAction.AddUserByName(userName);

            return pushAction;
        }
    }
}
