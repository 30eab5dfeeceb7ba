/*
 * Turns writes to certain output numbers into record-mode changes for the channel. Output ids 1000
 * to 1004 each select one RecordMode, which is sent through a RecordModeWriter. Every other id
 * goes to the base IO port control. The state argument is not used for mode commands.
 */
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.CALLEVEL.DVR.DVR_HV_V2.Archive;

// Переключает режим записи канала по командам выходов
internal class RecordModeController : PsiaIoPortControl
{
    public RecordModeController(ConnectionParameters conParams) : base(conParams)
    {
    }

    public override void SetOutput(int outputId, int state)
    {
        // A writer is created on every call, even when the id falls through to the default branch.
        RecordModeWriter writer = new RecordModeWriter(ConParams);
        // Casting any int to the enum succeeds, so ids that match no member reach the default
        // branch.
        switch ((RecordModeChangeCommand)outputId)
        {
            case RecordModeChangeCommand.AlarmDetectedRecordMode:
                writer.SetRecordMode(RecordMode.AlarmDetectedRecordMode);
                return;
            case RecordModeChangeCommand.AlarmAndMotionDetectedRecordMode:
                writer.SetRecordMode(RecordMode.AlarmAndMotionDetectedRecordMode);
                return;
            case RecordModeChangeCommand.EventDetectedRecordMode:
                writer.SetRecordMode(RecordMode.EventDetectedRecordMode);
                return;
            case RecordModeChangeCommand.MotionDetectedRecordMode:
                writer.SetRecordMode(RecordMode.MotionDetectedRecordMode);
                return;
            case RecordModeChangeCommand.ContiniousRecordMode:
                writer.SetRecordMode(RecordMode.ContiniousRecordMode);
                return;
            default:
                // Only here are the output id and state handled as a real IO port write.
                base.SetOutput(outputId, state);
                return;
        }
    }

    // номера выходов, которые означают команды смены режима записи
    private enum RecordModeChangeCommand
    {
        AlarmDetectedRecordMode = 1000,
        AlarmAndMotionDetectedRecordMode = 1001,
        EventDetectedRecordMode = 1002,
        MotionDetectedRecordMode = 1003,
        ContiniousRecordMode = 1004,
    }
}
