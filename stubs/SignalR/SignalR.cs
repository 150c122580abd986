// Plain stand-in for ASP.NET SignalR 2, which cannot run without OWIN (not served here): hubs, their groups and
// the hub contexts the application pushes through, delivering each call in process to the connections it knows.
// There is no browser transport: a connection is opened in process with HubConnections.Connect.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub : IDisposable
    {
        public HubCallerContext Context { get; set; }
        public IHubCallerConnectionContext<dynamic> Clients { get; set; }
        public IGroupManager Groups { get; set; }

        public virtual Task OnConnected() { return Task.FromResult(0); }
        public virtual Task OnReconnected() { return Task.FromResult(0); }
        public virtual Task OnDisconnected(bool stopCalled) { return Task.FromResult(0); }

        public void Dispose()
        {
        }
    }

    public class HubCallerContext
    {
        public HubCallerContext(string connectionId, IPrincipal user)
        {
            ConnectionId = connectionId;
            User = user;
        }

        public string ConnectionId { get; private set; }
        public IPrincipal User { get; private set; }
    }

    public interface IGroupManager
    {
        Task Add(string connectionId, string groupName);
        Task Remove(string connectionId, string groupName);
    }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
        IGroupManager Groups { get; }
    }

    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : Hub;
    }

    public static class GlobalHost
    {
        private static readonly IConnectionManager connectionManager = new HubConnections.Manager();

        public static IConnectionManager ConnectionManager { get { return connectionManager; } }
    }

    /// <summary>Marks hub methods for signed-in callers; the in-process connections carry their user.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthorizeAttribute : Attribute
    {
    }

    /// <summary>The connections of each hub, opened in process, and the delivery of calls to them.</summary>
    public static class HubConnections
    {
        private class Connection
        {
            public Type HubType;
            public IPrincipal User;
            public Action<string, object[]> Receive;
            public readonly HashSet<string> Groups = new HashSet<string>();
        }

        private static readonly ConcurrentDictionary<string, Connection> connections = new ConcurrentDictionary<string, Connection>();

        /// <summary>Opens a connection to the hub; every call pushed to it is handed to receive (method name, arguments).</summary>
        public static string Connect<THub>(IPrincipal user, Action<string, object[]> receive) where THub : Hub, new()
        {
            var id = Guid.NewGuid().ToString();
            connections[id] = new Connection { HubType = typeof(THub), User = user, Receive = receive };
            Run<THub>(id, hub => hub.OnConnected());
            return id;
        }

        /// <summary>Calls a client-callable method of the hub for the connection.</summary>
        public static object Invoke<THub>(string connectionId, string method, params object[] arguments) where THub : Hub, new()
        {
            object result = null;
            Run<THub>(connectionId, hub =>
            {
                // The method is looked up by name alone and invoked whatever its attributes, so
                // AuthorizeAttribute is never checked here, unlike SignalR, which refuses callers
                // that its Authorize rules reject.
                result = typeof(THub).GetMethod(method, BindingFlags.Public | BindingFlags.Instance).Invoke(hub, arguments);
                return result as Task;
            });
            return result;
        }

        public static void Disconnect<THub>(string connectionId) where THub : Hub, new()
        {
            Run<THub>(connectionId, hub => hub.OnDisconnected(true));
            Connection removed;
            connections.TryRemove(connectionId, out removed);
        }

        private static void Run<THub>(string connectionId, Func<THub, Task> call) where THub : Hub, new()
        {
            var connection = connections[connectionId];
            using (var hub = new THub())
            {
                hub.Context = new HubCallerContext(connectionId, connection.User);
                hub.Clients = new Clients(typeof(THub), connectionId);
                hub.Groups = new GroupManager();
                call(hub)?.Wait();
            }
        }

        private static IEnumerable<Connection> Of(Type hubType, Func<KeyValuePair<string, Connection>, bool> match)
        {
            return connections.Where(c => c.Value.HubType == hubType && match(c)).Select(c => c.Value).ToList();
        }

        internal class Manager : IConnectionManager
        {
            public IHubContext GetHubContext<T>() where T : Hub
            {
                return new Context(typeof(T));
            }
        }

        private class Context : IHubContext
        {
            public Context(Type hubType)
            {
                Clients = new Clients(hubType, null);
            }

            public IHubConnectionContext<dynamic> Clients { get; private set; }
            public IGroupManager Groups { get { return new GroupManager(); } }
        }

        private class GroupManager : IGroupManager
        {
            public Task Add(string connectionId, string groupName)
            {
                Connection connection;
                if (connections.TryGetValue(connectionId, out connection))
                    lock (connection.Groups) connection.Groups.Add(groupName);
                return Task.FromResult(0);
            }

            public Task Remove(string connectionId, string groupName)
            {
                Connection connection;
                if (connections.TryGetValue(connectionId, out connection))
                    lock (connection.Groups) connection.Groups.Remove(groupName);
                return Task.FromResult(0);
            }
        }

        private class Clients : IHubCallerConnectionContext<object>
        {
            private readonly Type hubType;
            private readonly string callerId;

            public Clients(Type hubType, string callerId)
            {
                this.hubType = hubType;
                this.callerId = callerId;
            }

            public object All { get { return new Proxy(Of(hubType, c => true)); } }
            public object Caller { get { return Client(callerId); } }
            public object Client(string connectionId) { return new Proxy(Of(hubType, c => c.Key == connectionId)); }
            public object Group(string groupName) { return new Proxy(Of(hubType, c => { lock (c.Value.Groups) return c.Value.Groups.Contains(groupName); })); }
        }

        /// <summary>A call on the clients: handed to each target connection.</summary>
        private class Proxy : DynamicObject
        {
            private readonly IEnumerable<Connection> targets;

            public Proxy(IEnumerable<Connection> targets)
            {
                this.targets = targets;
            }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                foreach (var target in targets)
                {
                    // Each target's receive runs synchronously on the pushing thread, and an
                    // exception from it reaches the code that pushed the call, unlike SignalR,
                    // which hands the message to the transport; the Task returned is already
                    // complete.
                    target.Receive(binder.Name, args);
                }
                result = Task.FromResult(0);
                return true;
            }
        }
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName)
        {
            HubName = hubName;
        }

        public string HubName { get; private set; }
    }

    public interface IHubConnectionContext<T>
    {
        T All { get; }
        T Client(string connectionId);
        T Group(string groupName);
    }

    public interface IHubCallerConnectionContext<T> : IHubConnectionContext<T>
    {
        T Caller { get; }
    }
}
