namespace SolbeRio
{
    public class Constants
    {
        // local area network IP address
        public const string LAN_IP = "10.0.1.42";
        /// <summary>
        /// Fixed LAN endpoint; the port pairs with LAN_IP above.
        /// </summary>
        public const int LAN_PORT = 25000;


        /// <summary>
        /// Ends with a slash so that paths can be appended directly.
        /// </summary>
        public const string BASE_HTTP_URL = "http://app.example/";
    }
}
