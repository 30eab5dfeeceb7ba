/*
 * Simulates people-counting analytics. Each cycle sends four alarm types a second apart, then a
 * counters update built from locally kept totals that grow each cycle. The totals live in
 * PlaybackLoop, so they restart at zero whenever the loop is entered again.
 */
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Basic.Data;
using Basic.Device.Analysts.PeopleCounting;

class PeopleCountingEventSimulator : CameraStreamBase
{
    public PeopleCountingEventSimulator(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        return true;
    }

    protected override void ClearSources()
    {
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        int personsIn = 0;
        int personsOut = 0;
        bool overcrowded = false;
        while (!token.IsCancellationRequested && !isRunning)
        {
            SendCameraBuiltInAnalystEvent(new CameraBuiltInPeopleCountingAlarmEvent(PeopleCountingAlarmType.PassagewayBlockage));
            Thread.Sleep(1000);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInPeopleCountingAlarmEvent(PeopleCountingAlarmType.PersonInGap));
            Thread.Sleep(1000);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInPeopleCountingAlarmEvent(PeopleCountingAlarmType.PersonsInExitAreaExceeded));
            Thread.Sleep(1000);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInPeopleCountingAlarmEvent(PeopleCountingAlarmType.PersonsInAreaExceeded));
            Thread.Sleep(1000);


            // Sends in, out, in minus out and in plus out, each with the same overcrowded flag.
            // Cycle one sends 0, 0, 0, 0 with false, cycle two sends 2, 1, 1, 3 with true, and
            // cycle three sends 4, 2, 2, 6 with false.
            SendCameraBuiltInAnalystEvent(new CameraBuiltInPeopleCountersUpdatedEvent(personsIn, overcrowded, personsOut, overcrowded,
                personsIn - personsOut, overcrowded, personsIn + personsOut, overcrowded));
            personsIn += 2;
            personsOut += 1;
            // The flag alternates every cycle. No sleep follows the update, so the next cycle's
            // first alarm is sent at once.
            overcrowded = !overcrowded;
        }
    }
}
