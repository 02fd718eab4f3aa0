namespace peldavik.windows.dzfp.Common.Models
{
    /// <summary>
    /// Where a command channel connects: the platform's address and the socket.io path.
    /// </summary>
    public class EnvironmentConfig
    {
        public string BaseUrl { get; set; }

        public string Path { get; set; }
    }
}
