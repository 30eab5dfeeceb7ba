/// <summary>
/// Contract for anything that accepts plain text messages through Report.
/// </summary>
public interface IReportSink
{

    void Report(string message);

}
