namespace Alvalio
{
    public static class AppSettings
    {
        /// <summary>
        /// The API's address, ending with a slash; by default the backend stand-in on this machine.
        /// </summary>
        public static string ApiBaseUrl { get; set; } = "http://127.0.0.1:5080/";
    }
}
