/*
 * REST parameters for a scenario action that sends an email. ToAction requires non-empty sender
 * and recipient addresses, throwing RestParsingException otherwise, and copies every field onto a
 * new SendEmailAction.
 */
using System;
using Gardalor.Rest.Exceptions;

namespace ConfigStorage.Rest.Configure.Objects.Channels.Scenarios
{
    [Serializable]
    [GardalorSerializable]
    internal class RestSendingEmailActionParams : RestActionParams
    {
        #region Constructors

        public RestSendingEmailActionParams()
        {

        }

        #endregion

        /// <summary>
        /// The server index is passed through without a range check.
        /// </summary>
        public int EmailServerIndex;
        public string EmailFrom;
        public string EmailTo;
        /// <summary>
        /// The body may be null or empty; it is not validated.
        /// </summary>
        public string EmailBody;

        /// <summary>
        /// Both frame flags are copied as they are and not checked against each other.
        /// </summary>
        public bool FrameAttachmentEnabled;
        public bool UseFrameFromArchive;

        public override RestScenarioActionType GetScenarioActionType()
        {
            return RestScenarioActionType.SendingEmail;
        }

        /// <summary>
        /// Only EmailFrom and EmailTo are validated, and only for emptiness, so any non-empty
        /// string passes as an address.
        /// </summary>
        public override Gardalor.Action_.IAction ToAction()
        {
            if (string.IsNullOrEmpty(EmailFrom))
                throw new RestParsingException(string.Format("{0} cannot be null or empty", nameof(EmailFrom)));

            if (string.IsNullOrEmpty(EmailTo))
                throw new RestParsingException(string.Format("{0} cannot be null or empty", nameof(EmailTo)));

            var emailAction = new Gardalor.Action_.SendEmailAction();
            emailAction.ServerIndex = EmailServerIndex;
            emailAction.AdressFrom = EmailFrom;
            emailAction.AdressTo = EmailTo;
            emailAction.MailMessage = EmailBody;
            emailAction.AttachFrame = FrameAttachmentEnabled;
            emailAction.UseFrameFromArchive = UseFrameFromArchive;

            return emailAction;
        }
    }
}
