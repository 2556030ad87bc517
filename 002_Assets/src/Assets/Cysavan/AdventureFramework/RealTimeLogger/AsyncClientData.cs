using System.Net.Sockets;

namespace Assets.Cysavan.AdventureFramework.RealTimeLogger
{
    /// <summary>
    /// A socket and the text being sent on it.
    /// </summary>
    public class AsyncClientData
    {
        public Socket Client { get; set; }
        public string Data { get; set; }
    }
}
