/*
 * Holds Firebird connection settings with defaults: an embedded database stored locally, server
 * address and port, credentials, storage path, and connection timeout and lifetime in seconds.
 */
namespace PlateRecognition.Common.Database
{
    public class FirebirdConfig
    {
        public bool IsEmbedded = true;
        public bool IsLocalDatabaseStorage = true;
        public string DataBaseName = @"Databases\PRDatabase.fdb";
        public string Ip = @"127.0.0.1";
        public int Port = 3050;
        public string User = "SYSDBA";
        public string Password = "masterkey";
        public string DatabaseStoragePath = @"c:\";
        public int ConnectionTimeoutSeconds = 60;
        public int ConnectionLifeTimeSeconds = 60;
    }
}
