using System;

namespace Server.Management
{
    /// <summary>
    /// A registered desktop client: the host it signed on from, its SignalR connection and when
    /// its registration runs out.
    /// </summary>
    public class GAClient
    {
        /// <summary>
        /// Seconds a client stays registered after its last verified call.
        /// </summary>
        public static readonly int DEFAULT_EXPIRETIME = 600;

        public string ID { get; set; }
        public string Host { get; set; }
        public string ConnectionID { get; set; }
        public string SignalRTransport { get; set; }
        public int ConnectCount { get; set; }
        public string ClientType { get; set; }
        public DateTime Expire { get; set; }

        public GAClient()
        {
            ID = Guid.NewGuid().ToString("N");
            Expire = DateTime.Now.AddSeconds(DEFAULT_EXPIRETIME);
        }
    }
}
