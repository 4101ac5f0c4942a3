/*
 * A SignalR hub that relays messages only between connections bound to a verified client. On
 * connect and on reconnect, Verify checks the auth header and the remote IP through
 * ClientManagement and records the connection ID on the matching client. Send accepts only
 * connections whose ID is recorded on a registered client, and it forwards the message to all
 * other connections.
 */
using System;
using System.Linq;
using System.Web;
using Microsoft.AspNet.SignalR;

namespace Server.Management
{
    public class ClientHub : Hub
    {
        public void Send(string msg)
        {
            // Only a connection bound to a registered client may pass messages on.
            if (!ClientManagement.GetClients().Any(c => Context.ConnectionId.Equals(c.ConnectionID)))
            {
                throw new UnauthorizedAccessException("request failed, client is not verified.");
            }
            // Clients.Others leaves out the sender's own connection.
            Clients.Others.Broadcast(msg);
        }

        public override System.Threading.Tasks.Task OnReconnected()
        {
            Verify();
            return base.OnReconnected();
        }

        public override System.Threading.Tasks.Task OnConnected()
        {
            Verify();
            return base.OnConnected();
        }

        /// <summary>
        /// Throws to refuse the connection when the auth header is missing, when no string remote
        /// IP is found, or when ClientManagement.Verify rejects the credentials.
        /// </summary>
        private void Verify()
        {
            string value = Context.Headers.Get(WebApiApplication.HEADER_Auth);
            string clientType = Context.Headers.Get(WebApiApplication.HEADER_TYPE);
            string transport = Context.QueryString["transport"];
            if (value != null)
            {
                //获取请求的IP地址
                string ip = null;
                object address = null;
                if (Context.Request.Environment.TryGetValue("server.RemoteIpAddress", out address))
                {
                    if (address != null)
                        ip = address as string;
                }

                if (ip != null)
                {
                    GAClient client = ClientManagement.Verify(value, ip);
                    if (client != null)
                    {
                        //客户端ID
                        client.ConnectionID = Context.ConnectionId;
                        // Storing the connection ID above is what lets Send accept this connection
                        // later; the transport name is kept in upper case.
                        client.SignalRTransport = transport.ToUpper();
                        //客户端上线这个值更新
                        ++client.ConnectCount;
                        client.ClientType = clientType;
                        return;
                    }
                }
            }
            // A connection that is not bound to a registered client is refused.
            throw new UnauthorizedAccessException("request failed, client is not verified.");
        }
    }
}
