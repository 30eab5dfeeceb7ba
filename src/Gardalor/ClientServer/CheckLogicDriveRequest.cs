using System;
using Gardalor.Config;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A configuring client asks whether an archive may be added on a drive's folder, reserved there, or deleted from
    /// it (CheckLogicDriveRequestProcessor): the answer is a CheckLogicDriveAnswer (keep-alive events while a folder is
    /// being deleted), with the id of the folder's logic drive when the operation succeeded.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class CheckLogicDriveRequest : ServerRequest
    {
        public enum CheckLogicDriveRequestType
        {
            AddNewArchive,
            ReserveArchive,
            DeleteArchvie
        }

        public enum CheckLogicDriveAnswerResult
        {
            OperationCompliteSuccess,
            OperationCompliteUnSuccess,
            DriveNotAvailable,
            DriveNotFoundInDrivesList,
            DriveIdAlreadyInDrivesList,
            DriveUsedByAnotherServerInstance,
            DriveIsCorrupted
        }

        /// <summary>The processor's answer: the operation asked, its result and the logic drive's id.</summary>
        [Serializable]
        [GardalorSerializable]
        public class CheckLogicDriveAnswer
        {
            public CheckLogicDriveAnswer(CheckLogicDriveRequestType requestType, CheckLogicDriveAnswerResult result)
                : this(requestType, result, Guid.Empty)
            {
            }

            public CheckLogicDriveAnswer(CheckLogicDriveRequestType requestType, CheckLogicDriveAnswerResult result, Guid logicDriveId)
            {
                RequestType = requestType;
                Result = result;
                LogicDriveId = logicDriveId;
            }

            public CheckLogicDriveRequestType RequestType { get; private set; }

            public CheckLogicDriveAnswerResult Result { get; private set; }

            public Guid LogicDriveId { get; private set; }
        }

        public CheckLogicDriveRequest(string serverUrl, AuthInfo authInfo, ArchiveDriveSettings drive, CheckLogicDriveRequestType requestType)
            : base(serverUrl, authInfo)
        {
            this.drive = drive;
            checkLogicDriveRequestType = requestType;
        }

        /// <summary>The drive and folder the archive is to be on.</summary>
        public ArchiveDriveSettings drive;

        public CheckLogicDriveRequestType checkLogicDriveRequestType;
    }
}
