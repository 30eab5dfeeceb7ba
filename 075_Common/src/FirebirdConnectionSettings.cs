/*
 * Connection settings for a Firebird database, with public fields holding defaults for the file,
 * server, credentials, timeouts and statement limit. ResolveDatabasePath returns the constructor's
 * path unchanged while UseOriginalPath is true. Otherwise it keeps only the file name and places
 * it under TargetDirectory.
 */
using System.IO;

class FirebirdConnectionSettings
{
    public readonly string DatabasePath;

    public bool UseOriginalPath = true;

    public string DatabaseFile = @".\database\FRDatabase2.fdb";

    public string ServerHost = "127.0.0.1";
    public int ServerPort = 3050;

    public string UserName = "SYSDBA";
    public string Password = "masterkey";
    
    public string TargetDirectory = @"c:\";
    
    public int ConnectionTimeout = 60;
    public int ConnectionLifeTime = 0;
    public int ConcurrentStatements = 60;

    public FirebirdConnectionSettings(string fileName)
    {
        DatabasePath = fileName;
    }

    public string ResolveDatabasePath()
    {
        if( UseOriginalPath )
        {
            return DatabasePath;
        }
        // For example, DatabasePath d:\data\faces.fdb with TargetDirectory c:\ resolves to
        // c:\faces.fdb.
        var name = Path.GetFileName(DatabasePath);
        return Path.Combine(TargetDirectory, name);
    }

    public string GetDatabaseDirectory()
    {
        return Path.GetDirectoryName(ResolveDatabasePath());
    }
}
