using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.AspNet.SignalR;
using Server.Models;

namespace Server.Management
{
    /// <summary>
    /// The registered clients, and the changes sent to them through ClientHub.
    /// </summary>
    public static class ClientManagement
    {
        private static readonly ConcurrentDictionary<string, GAClient> clients = new ConcurrentDictionary<string, GAClient>();

        public static void Add(GAClient client)
        {
            clients[client.ID] = client;
        }

        /// <summary>
        /// The registered, unexpired client with this ID signed on from this host, else null. A
        /// verified call renews the registration.
        /// </summary>
        public static GAClient Verify(string id, string host)
        {
            GAClient client;
            if (id == null || !clients.TryGetValue(id, out client))
            {
                return null;
            }
            if (client.Expire < DateTime.Now)
            {
                clients.TryRemove(id, out client);
                return null;
            }
            if (!client.Host.Equals(host))
            {
                return null;
            }
            client.Expire = DateTime.Now.AddSeconds(GAClient.DEFAULT_EXPIRETIME);
            return client;
        }

        public static ICollection<GAClient> GetClients()
        {
            return clients.Values;
        }

        public static void NotifyMsgInsert(BaseObj obj, GAClient client = null)
        {
            Others(client).Insert(obj.GetType().Name, obj);
        }

        public static void NotifyMsgUpdate(BaseObj obj, GAClient client = null)
        {
            Others(client).Update(obj.GetType().Name, obj);
        }

        public static void NotifyMsgDelete(BaseObj obj, GAClient client = null)
        {
            Others(client).Delete(obj.GetType().Name, obj);
        }

        public static void NotifyLogMsg(Log log, GAClient client = null)
        {
            Others(client).Log(log);
        }

        /// <summary>
        /// Every connected client except the one that made the change.
        /// </summary>
        private static dynamic Others(GAClient client)
        {
            IHubContext hub = GlobalHost.ConnectionManager.GetHubContext<ClientHub>();
            if (client == null || client.ConnectionID == null)
            {
                return hub.Clients.All;
            }
            return hub.Clients.AllExcept(client.ConnectionID);
        }
    }
}
