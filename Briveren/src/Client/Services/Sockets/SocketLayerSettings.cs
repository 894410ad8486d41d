using System.Net;

namespace Briveren.Client.Services.Sockets
{
    /// <summary>
    /// Nothing here is validated. The int settings default to 0 and EndPoint stays null until
    /// assigned, so callers must set every value.
    /// </summary>
    public class SocketLayerSettings
    {
        IPEndPoint endPoint;

        public SocketLayerSettings()
        {
        }

        /// <summary>
        /// Gets or sets the maximum connections.
        /// </summary>
        public int MaxConnections { get; set; }

        /// <summary>
        /// Gets or sets the backlog.
        /// </summary>
        public int Backlog { get; set; }

        /// <summary>
        /// Gets or sets the maximum accept ops.
        /// </summary>
        public int MaxAcceptOps { get; set; }

        /// <summary>
        /// Gets or sets the buffer size.
        /// </summary>
        /// <value>The buffer size.</value>
        public int BufferSize { get; set; }

        public IPEndPoint EndPoint
        {
            get { return this.endPoint; }
            // Stores the caller's IPEndPoint reference, so later changes to that object show
            // through here.
            set { this.endPoint = value; }
        }
    }
}
