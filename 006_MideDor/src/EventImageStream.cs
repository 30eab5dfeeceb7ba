/*
 * Turns a camera's event-viewer web page into motion start and stop notifications. OpenStream
 * fetches the page once to record the newest listed image name without reporting anything.
 * PlaybackLoop then refetches it until cancelled, and ParseEventPage reports motion when that name
 * changes and no motion on the next fetch without a change.
 */
using System.Threading;
using System.Windows;

public class EventImageStream : FrameProviderBase3
{      
    private string _lastFileName;
    private bool _eventActive;

    /// <summary>
    /// A single region at origin (0,0) with width and height 1, sent with every motion report
    /// because parsing the page yields only an image name and no location.
    /// </summary>
    private Rect[] _fullFrameRegions = new Rect[] { new Rect(0, 0, 1, 1) };

    public EventImageStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        // The port falls back to 80 when the address carries none.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        Path2 = @"/cgi-bin/event/event_viewer.cgi?trigger=0";
        ContentBase = string.Format("http://{0}:{1}{2}", host, port, Path2);
    }

    protected override bool OpenStream(CancellationToken b)
    {
        // Clearing the name makes the first parse only record the current image, so an event
        // already listed on the page is not reported as motion.
        _lastFileName = "";
        PollEvents();
        return true;
    }
    
    protected override void ClearSources()
    {
    }

    protected override void PlaybackLoop(CancellationToken b)
    {
        while (!b.IsCancellationRequested)
        {
            PollEvents();
            ThreadHelper.Wait(3000);
        }
    }

    private void PollEvents()
    {
        string[] ar = CameraHttpClient3.GetLines(Credentials2, ContentBase);
        ParseEventPage(ar);
    }

    private void ParseEventPage(string[] ar)
    {
        var template = "<td bgcolor=\"#EEEFEF\" class=\"style2\"><span class=\"content_title\">Image</span></td></tr>";
        string newFileName = "";
        for (int i = 0; i < ar.Length; i++)
        {
            if (ar[i] == template)
            {
                newFileName = TextParser.GetFieldValue(ar[i + 1], "content", new[] { '>' }, new[] { '<' });
                if (!string.IsNullOrEmpty(_lastFileName))
                {
                    break;
                }
                _lastFileName = newFileName;
                return;
            }
        }
        if (!string.IsNullOrEmpty(newFileName) && _lastFileName != newFileName)
        {
            _eventActive = true;
            _lastFileName = newFileName;
            OnMotionDetected(_fullFrameRegions);
        }
        else
        {
            if (_eventActive)
            {
                _eventActive = false;
                OnNoMotionDetected();
            }
        }

    }
}
