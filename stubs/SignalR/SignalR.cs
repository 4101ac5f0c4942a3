// Stand-in for the ASP.NET SignalR 2 server (Microsoft.AspNet.SignalR), which cannot be restored
// on these machines. It keeps the members that ClientHub and ClientManagement use: Hub with its
// Context and Clients, and the hub context from GlobalHost.ConnectionManager. Clients talk to it
// over plain HTTP under /signalr/ (connect, reconnect, send, poll, disconnect), not SignalR's wire
// protocol; every message sent to a client is queued for its poll and written to the server's
// output.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR
{
    public class NameValues
    {
        private readonly NameValueCollection values;

        public NameValues(NameValueCollection values)
        {
            this.values = values;
        }

        public string Get(string key)
        {
            return values[key];
        }

        public string this[string key]
        {
            get { return values[key]; }
        }
    }

    public class HubRequest
    {
        public IDictionary<string, object> Environment { get; set; }
    }

    public class HubCallerContext
    {
        public string ConnectionId { get; set; }
        public NameValues Headers { get; set; }
        public NameValues QueryString { get; set; }
        public HubRequest Request { get; set; }
    }

    /// <summary>
    /// Sends a call to a set of connections: any method called on it becomes a message.
    /// </summary>
    public class ClientProxy : DynamicObject
    {
        private readonly Func<string, bool> target;

        public ClientProxy(Func<string, bool> target)
        {
            this.target = target;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            string message = JsonConvert.SerializeObject(new { M = binder.Name, A = args });
            foreach (KeyValuePair<string, ConcurrentQueue<string>> connection in HubDispatcher.Connections.Where(c => target(c.Key)))
            {
                connection.Value.Enqueue(message);
                Console.WriteLine("SignalR to {0}: {1}", connection.Key, message);
            }
            result = null;
            return true;
        }
    }

    public class HubConnectionContext
    {
        public dynamic All
        {
            get { return new ClientProxy(id => true); }
        }

        public dynamic AllExcept(params string[] excluded)
        {
            return new ClientProxy(id => !excluded.Contains(id));
        }
    }

    public class HubCallerConnectionContext : HubConnectionContext
    {
        private readonly string caller;

        public HubCallerConnectionContext(string caller)
        {
            this.caller = caller;
        }

        public dynamic Others
        {
            get { return AllExcept(caller); }
        }
    }

    public interface IHubContext
    {
        HubConnectionContext Clients { get; }
    }

    public class HubContext : IHubContext
    {
        public HubConnectionContext Clients { get; } = new HubConnectionContext();
    }

    public class ConnectionManager
    {
        /// <summary>
        /// The type argument is ignored here: every call returns a new context whose Clients reach
        /// every open connection of any hub. In SignalR, the context reaches only the clients of
        /// hub T.
        /// </summary>
        public IHubContext GetHubContext<T>() where T : Hub
        {
            return new HubContext();
        }
    }

    public static class GlobalHost
    {
        public static ConnectionManager ConnectionManager { get; } = new ConnectionManager();
    }

    public abstract class Hub
    {
        public HubCallerContext Context { get; set; }
        public HubCallerConnectionContext Clients { get; set; }

        public virtual Task OnConnected()
        {
            return Task.FromResult(0);
        }

        public virtual Task OnReconnected()
        {
            return Task.FromResult(0);
        }

        public virtual Task OnDisconnected(bool stopCalled)
        {
            return Task.FromResult(0);
        }
    }

    /// <summary>
    /// /signalr/{connect|reconnect|send|poll|disconnect}?hub=&amp;connectionId=&amp;method= ; send
    /// takes the method's arguments as a JSON array in the body.
    /// </summary>
    public class HubDispatcher : IHttpHandler, IRouteHandler
    {
        public static readonly ConcurrentDictionary<string, ConcurrentQueue<string>> Connections = new ConcurrentDictionary<string, ConcurrentQueue<string>>();

        public bool IsReusable
        {
            get { return true; }
        }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return this;
        }

        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            string action = request.Path.Substring(request.Path.LastIndexOf('/') + 1).ToLower();
            string id = action == "connect" ? Guid.NewGuid().ToString() : request.QueryString["connectionId"];
            ConcurrentQueue<string> queue;
            if (action == "connect")
            {
                Connections[id] = new ConcurrentQueue<string>();
            }
            else if (id == null || !Connections.TryGetValue(id, out queue))
            {
                context.Response.StatusCode = 404;
                return;
            }

            object result = null;
            switch (action)
            {
                case "poll":
                    List<string> messages = new List<string>();
                    string message;
                    while (Connections[id].TryDequeue(out message)) { messages.Add(message); }
                    result = messages.Select(JToken.Parse);
                    break;
                case "connect":
                case "reconnect":
                    try
                    {
                        Hub connected = CreateHub(context, id);
                        (action == "connect" ? connected.OnConnected() : connected.OnReconnected()).Wait();
                    }
                    catch
                    {
                        // A hub that throws while connecting refuses the connection.
                        Connections.TryRemove(id, out queue);
                        context.Response.StatusCode = 403;
                        return;
                    }
                    result = action == "connect" ? new { ConnectionId = id } : null;
                    break;
                case "disconnect":
                    CreateHub(context, id).OnDisconnected(true).Wait();
                    Connections.TryRemove(id, out queue);
                    break;
                case "send":
                    Hub hub = CreateHub(context, id);
                    // Matching here is stricter than in SignalR. The method name must match its
                    // case exactly, and the hub is found by its class name alone, so a HubName
                    // attribute has no effect. SignalR matches method names without regard to case
                    // and honours HubName.
                    var method = hub.GetType().GetMethod(request.QueryString["method"]);
                    JArray args = JArray.Parse(new StreamReader(request.InputStream).ReadToEnd());
                    result = method.Invoke(hub, method.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray());
                    break;
                default:
                    context.Response.StatusCode = 404;
                    return;
            }
            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(result));
        }

        private static Hub CreateHub(HttpContext context, string id)
        {
            string name = context.Request.QueryString["hub"];
            // The hubs are looked for in the application's own assembly, the one Global.asax inherits from.
            Type type = context.ApplicationInstance.GetType().BaseType.Assembly.GetTypes()
                .First(t => t.IsSubclassOf(typeof(Hub)) && t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            Hub hub = (Hub)Activator.CreateInstance(type);
            // Request.Environment holds only server.RemoteIpAddress here, whereas the OWIN
            // environment that SignalR exposes carries the whole request.
            hub.Context = new HubCallerContext
            {
                ConnectionId = id,
                Headers = new NameValues(context.Request.Headers),
                QueryString = new NameValues(context.Request.QueryString),
                Request = new HubRequest { Environment = new Dictionary<string, object> { { "server.RemoteIpAddress", context.Request.UserHostAddress } } }
            };
            hub.Clients = new HubCallerConnectionContext(id);
            return hub;
        }
    }

    /// <summary>
    /// Matches /signalr/... only, and never builds an URL, so MVC's links are left alone.
    /// </summary>
    public class HubRoute : RouteBase
    {
        public override RouteData GetRouteData(HttpContextBase httpContext)
        {
            return httpContext.Request.AppRelativeCurrentExecutionFilePath.StartsWith("~/signalr/", StringComparison.OrdinalIgnoreCase)
                ? new RouteData(this, new HubDispatcher()) : null;
        }

        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values)
        {
            return null;
        }
    }

    public static class RouteExtensions
    {
        public static void MapSignalR(this RouteCollection routes)
        {
            routes.Add(new HubRoute());
        }
    }
}
