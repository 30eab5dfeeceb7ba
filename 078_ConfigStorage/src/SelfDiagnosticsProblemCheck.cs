/*
 * Client command processor that holds a self-diagnostics service and a public Problem text, which
 * starts empty.
 */
using Gardalor.Config;

internal class SelfDiagnosticsProblemCheck : ClientCommandProcessorBase
{
    readonly SelfDiagnostics2 _selfDiagnostics;
    public string Problem = string.Empty;

    public SelfDiagnosticsProblemCheck(ICommonConfigReader commonConfigReader, SelfDiagnostics2 selfDiagnostics)
        : base(commonConfigReader)
    {
        _selfDiagnostics = selfDiagnostics;
    }
}
