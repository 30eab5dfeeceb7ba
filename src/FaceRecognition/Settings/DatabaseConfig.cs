namespace FaceRecognition.Settings
{
    /// <summary>The database server the system's host names (FirebirdConfig takes it when no dedicated server is set).</summary>
    public class DatabaseConfig
    {
        public string Ip { get; set; }
        public int Port { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }
}
