/*
 * Exception for a failed backup operation that keeps the operation's output and error text and
 * sorts the failure into a BackupErrorType. The type is chosen once, in the constructor, by
 * matching fixed substrings of the error text and, for one case, the Firebird error code of the
 * inner exception. Callers branch on ErrorType to decide whether and how to repair the database
 * state.
 */
using System;
using System.Text;
using Gardalor.Archiving.DatabaseBackup;

class BackupException
    : Exception
{
    public string Error { get; private set; }
    public string Output { get; private set; }
    public BackupErrorType ErrorType { get; private set; }
    /// <summary>
    /// Prints the message, output and error lines only, so the stack trace and inner exception do
    /// not appear.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendLine(base.Message);
        builder.AppendLine(string.Format("Output: {0}", Output));
        builder.AppendLine(string.Format("Error: {0}", Error));
        return builder.ToString();
            
    }

    /// <summary>
    /// error must be non-null, because the classification in EvaluateErrorType calls Contains on it
    /// during construction.
    /// </summary>
    public BackupException(string message, Exception innerException, string outPut, string error)
        : base(message, innerException)
    {
        Error = error;
        Output = outPut;
        EvaluateErrorType();
    }
    public BackupException(string message, string outPut, string error)
        : this(message, null, outPut, error)
    {
    }

    /// <summary>
    /// The patterns are tested in order and the first match wins, so error text that matches both a
    /// LevelMissing pattern and a later pattern is classed as LevelMissing.
    /// </summary>
    private void EvaluateErrorType()
    {
        if (
            (Error.Contains("Failure: Error")
            && Error.Contains("creating backup file")
            && Error.Contains("(80)"))
        ||
            (
            Error.Contains("Failure: Cannot find record for database")
            && Error.Contains("backup level")
            && Error.Contains("in the backup history")
            )
        ||
           Error.Contains("Failure: Cannot get backup guid clumplet from L0 backup")
           )
        {
            ErrorType = BackupErrorType.LevelMissing;
        }
        else if (
            (Error.Contains("I/O error during \"CreateFile(open)\" operation for file")
            && Error.Contains(".delta"))
            ||
            ((InnerException as FirebirdSql.Data.FirebirdClient.FbException)?.ErrorCode == 335544344)
            )
        {
            // Reached on a delta-file open error in the text, or on an inner FbException with this
            // code; any other inner exception type gives null in the comparison, which is false.
            ErrorType = BackupErrorType.DeltaMissing;
        }
        else if (Error.Contains("Failure: IO error (87) reading file:"))
        {
            ErrorType = BackupErrorType.WinApiError;
        }
        else
            ErrorType = BackupErrorType.Unknown;
    }
}
