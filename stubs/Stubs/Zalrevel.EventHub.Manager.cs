// Stands in for Zalrevel.EventHub.Manager, the maker's client of its cloud event hub (a server).
// Plain stand-in: nothing leaves the machine; every event the client is sent is kept, in order,
// in ZalrevelEventHubClient.SentEvents, where a test can read it.
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalrevel.Events.Models.Base;
using Zalrevel.EventHub.Manager.Services.ZalrevelEventHubClientService;

namespace Zalrevel.EventHub.Manager
{
    public class ZalrevelEventHubClientBuilder
    {
        private string _connectionString;

        public ZalrevelEventHubClientBuilder UseCaching(bool useCaching) => this;

        public ZalrevelEventHubClientBuilder SetConnectionString(string connectionString)
        {
            _connectionString = connectionString;
            return this;
        }

        public ZalrevelEventHubClientBuilder DisableEventHubClienConnectionTest() => this;

        public IZalrevelEventHubClient Build() => new ZalrevelEventHubClient(_connectionString);
    }
}

namespace Zalrevel.EventHub.Manager.Services.ZalrevelEventHubClientService
{
    public interface IZalrevelEventHubClient
    {
        Task SendEventsAsync<T>(Event<T> first, params Event<T>[] events) where T : class;
    }

    public class ZalrevelEventHubClient : IZalrevelEventHubClient
    {
        /// <summary>Every event sent by any client, oldest first (each an Event&lt;T&gt;).</summary>
        public static readonly List<object> SentEvents = new List<object>();

        public ZalrevelEventHubClient(string connectionString) => ConnectionString = connectionString;

        public string ConnectionString { get; }

        public Task SendEventsAsync<T>(Event<T> first, params Event<T>[] events) where T : class
        {
            lock (SentEvents)
            {
                SentEvents.Add(first);
                SentEvents.AddRange(events);
            }
            return Task.CompletedTask;
        }
    }
}
