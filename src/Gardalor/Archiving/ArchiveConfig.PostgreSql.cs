namespace Gardalor.Archiving
{
    /// <summary>
    /// The PostgreSQL server of the motion object store in the archive's settings (used by 088's InteractiveSearchWorker):
    /// an empty user means unset, and the defaults are taken (this machine's server on its standard port, user postgres).
    /// </summary>
    public partial class ArchiveConfig
    {
        public ArchivePostgreSqlConfig PostgreSqlConfig { get; set; } = new ArchivePostgreSqlConfig();

        public static ArchivePostgreSqlConfig GetDefaultPostgreSqlConfig()
        {
            return new ArchivePostgreSqlConfig { User = "postgres" };
        }

        public class ArchivePostgreSqlConfig
        {
            public string Ip { get; set; } = "127.0.0.1";
            public int Port { get; set; } = 5432;
            public string User { get; set; } = "";
            public string Password { get; set; } = "";
        }
    }
}
