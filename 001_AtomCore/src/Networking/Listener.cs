using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Atom.Core.Networking
{
    /// <summary>
    /// This class represents a socket listener.
    /// </summary>
    public class Listener
    {
        /// <summary>
        /// Gets the active listeners.
        /// </summary>
        public static Collections.List<Listener> ActiveListeners = new Collections.List<Listener>();

        /// <summary>
        /// Gets the IP address of the listener.
        /// </summary>
        string IPAddress;
        /// <summary>
        /// Gets the port of the listener.
        /// </summary>
        int Port;
        /// <summary>
        /// Gets the socket of the listener.
        /// </summary>
        System.Net.Sockets.Socket Socket;
        /// <summary>
        /// Gets whether the socket is shutdown or not.
        /// </summary>
        public bool IsShutdown { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Listener"/> class.
        /// </summary>
        public Listener(string ipAddress, int port)
        {
            Listener.ActiveListeners.Add(this);

            this.IPAddress = ipAddress;
            this.Port = port;
            this.Socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);

            InitSocket();
        }

        /// <summary>
        /// Initializes the socket.
        /// </summary>
        private void InitSocket()
        {
            try
            {
                this.Socket.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Parse(IPAddress), Port));
                this.Socket.Listen(128);
                WaitForConnectionAttempt();
                Diagnostics.Log.Info(string.Format("Listener started: {0}:{1}", IPAddress, Port));
            }
            catch
            {
                Diagnostics.Log.Warning(string.Format("Could not start the socket on {0}:{1}", IPAddress, Port));
                Shutdown();
            }
        }

        /// <summary>
        /// Waits for incoming connections.
        /// </summary>
        private void WaitForConnectionAttempt()
        {
            if (IsShutdown) return;

            Socket.BeginAccept(new AsyncCallback(ConnectionAttempted), Socket);
        }

        /// <summary>
        /// Handles accepted connections.
        /// </summary>
        private void ConnectionAttempted(IAsyncResult e)
        {
            if (IsShutdown) return;

            try
            {
                new Client(Socket.EndAccept(e));
            }
            catch (Exception)
            {
                Diagnostics.Log.Warning(string.Format("Could not accept a connection on {0}:{1}", IPAddress, Port));
            }

            try { WaitForConnectionAttempt(); }
            catch (ObjectDisposedException) { }
        }


        /// <summary>
        /// Shutdowns the listener.
        /// </summary>
        public void Shutdown()
        {
            if (IsShutdown) return;

            IsShutdown = true;
            ActiveListeners.Remove(this);

            this.Socket.Close();
            this.Socket.Dispose();
        }
    }
}
