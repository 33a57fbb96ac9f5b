/*
 * Wraps one TCP connection, either accepted from a listener or opened outward with retries, and
 * keeps it in the shared ActiveClients list until Disconnect removes it. Receiving is a chain of
 * asynchronous reads: each read appends bytes to ReceiveStream, every complete length-prefixed
 * frame is cut out, decrypted and dispatched to the handler for its protocol, and then the next
 * read starts. Sending writes raw bytes synchronously.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Atom.Core.Networking
{
    using Collections;
    using Networking.Messages.Structures.Misc;
    using Networking.Messages;
    using Game;
    using Diagnostics;
    using Mathematics;

    /// <summary>
    /// This class represents an incoming client connection.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Gets the socket associated with this client.
        /// </summary>
        System.Net.Sockets.Socket Socket;
        /// <summary>
        /// Gets the client buffer.
        /// </summary>
        byte[] ReceiveBuffer;
        /// <summary>
        /// Gets the receive stream.
        /// </summary>
        MemoryStream ReceiveStream;
        /// <summary>
        /// Gets the active clients.
        /// </summary>
        public static List<Client> ActiveClients = new List<Client>();
        /// <summary>
        /// Gets whether the client is currently connected or not.
        /// </summary>
        public bool IsConnected { get => Socket.Connected; }
        /// <summary>
        /// Gets or sets encryption table.
        /// </summary>
        public EncryptionTable EncryptionTable { get; set; }
        /// <summary>
        /// Gets or sets handle.
        /// </summary>
        public ushort Handle { get; set; }
        /// <summary>
        /// Gets or sets account.
        /// </summary>
        public Account Account { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Client"/> class.
        /// </summary>
        public Client(System.Net.Sockets.Socket socket)
        {
            // Registration comes first and under the list lock, because other threads, such as
            // Stop, copy and walk this list.
            lock (ActiveClients) ActiveClients.Add(this);

            this.Socket = socket;
            this.ReceiveBuffer = new byte[NetworkMessage.MaxMessageSize];
            this.ReceiveStream = new MemoryStream();

            // Next(ushort.MaxValue) yields 0 to 65534, so the handle is never 65535.
            this.Handle = (ushort)MathUtils.Rnd.Next(ushort.MaxValue);

            // The seed is 0 to 497. The table exists before the seed acknowledgement goes out and
            // before any read starts, so frames are decrypted with it from the first read.
            SetEncryptionTableIndex((ushort)MathUtils.Rnd.Next(498));
            new PROTO_NC_MISC_SEED_ACK(EncryptionTable.Index).Send(this);

            WaitForBytes();
        }

        /// <summary>
        /// Outgoing connection: no encryption table is created here, so received frames pass
        /// through undecrypted until SetEncryptionTableIndex is called.
        /// </summary>
        public Client(string targetIP, int targetPort)
        {
            lock (ActiveClients) ActiveClients.Add(this);

            this.Socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            this.ReceiveBuffer = new byte[NetworkMessage.MaxMessageSize];
            this.ReceiveStream = new MemoryStream();

            this.Handle = (ushort)MathUtils.Rnd.Next(ushort.MaxValue);

            TryConnect(targetIP, targetPort);
        }

        /// <summary>
        /// Sets the encryption table index.
        /// </summary>
        public void SetEncryptionTableIndex(ushort seed)
        {
            if (EncryptionTable == null)
            {
                EncryptionTable = new EncryptionTable();
            }

            EncryptionTable.SetIndex(seed);
        }

        private void TryConnect(string targetIP, int targetPort)
        {
            Log.Info(string.Format("Attempting to connect to the remote socket at {0}:{1}", targetIP, targetPort));

            // The address and port travel as an object array in the async state, so Connected can
            // retry the same endpoint.
            Socket.BeginConnect(new System.Net.IPEndPoint(System.Net.IPAddress.Parse(targetIP), targetPort), new AsyncCallback(Connected), new object[] { targetIP, targetPort });
        }

        private void Connected(IAsyncResult e)
        {
            try
            {
                Socket.EndConnect(e);

                WaitForBytes();

                Log.Info("Connection opened to the remote socket");
            }
            catch
            {
                Log.Warning("Remote socket connection attempt failed. Trying again");
                // The retry sleeps three seconds on the callback thread, then starts a new
                // attempt, with no limit on the number of attempts.
                Thread.Sleep(3000);

                TryConnect((string)((object[])e.AsyncState)[0], (int)((object[])e.AsyncState)[1]);
            }
        }

        #region Client Receiver

        /// <summary>
        /// Sends bytes to the client.
        /// </summary>
        public void SendBytes(byte[] bytes)
        {
            if (!IsConnected) return;

            int expected = bytes.Length, sent = 0;

            if (expected > NetworkMessage.MaxMessageSize)
            {
                Log.CriticalError("Exceeded max message size while sending data to the client.");
                Disconnect();
            }
            else
            {
                // Socket.Send may accept fewer bytes than asked, so the loop resends from the
                // offset already sent until the whole array is written.
                while (sent < expected)
                {
                    sent += Socket.Send(bytes, sent, expected - sent, System.Net.Sockets.SocketFlags.None);

                    if (sent > expected)
                    {
                        Log.Warning("Socket", string.Format("BUFFER OVERFLOW OCCURRED - Sent {0} bytes more than expected.", sent - expected));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Waits for bytes from the client.
        /// </summary>
        private void WaitForBytes()
        {
            if (!IsConnected) return;

            // A fresh buffer per read; ReceivedBytes has already copied out the previous contents.
            ReceiveBuffer = new byte[NetworkMessage.MaxMessageSize];
            Socket.BeginReceive(ReceiveBuffer, 0, ReceiveBuffer.Length, System.Net.Sockets.SocketFlags.None, new AsyncCallback(ReceivedBytes), Socket);
        }

        /// <summary>
        /// Handles the bytes received from the client.
        /// </summary>
        private void ReceivedBytes(IAsyncResult e)
        {
            if (!IsConnected) { Disconnect(); return; }

            int receivedCount;
            try { receivedCount = Socket.EndReceive(e); }
            catch { Disconnect(); return; }

            // A read of zero bytes means the peer closed the connection.
            if (receivedCount <= 0)
            {
                Disconnect();
            }
            else if (receivedCount > ushort.MaxValue)
            {
                Log.CriticalError("Received too many bytes from the client.");
                Disconnect();
            }
            else
            {
                byte[] receivedBuffer = new byte[receivedCount];
                Array.Copy(ReceiveBuffer, 0, receivedBuffer, 0, receivedCount);

                this.CreateMessages(receivedBuffer);

                // The next read starts only after every frame from this read was handled, so one
                // client's handlers run one at a time, in arrival order.
                WaitForBytes();
            }
        }

        /// <summary>
        /// Creates a message based on the received bytes.
        /// </summary>
        private void CreateMessages(byte[] bytes)
        {
            ReceiveStream.Write(bytes, 0, bytes.Length);

            // One read may hold several frames; parsing repeats until a frame is incomplete or the
            // stream is empty.
            while (TryParseMessage()) { }
        }

        /// <summary>
        /// Attempts to parse a message from the receive stream.
        /// </summary>
        private bool TryParseMessage()
        {
            // Parsing always restarts at the start of the stream, because TrimReceiveStream keeps
            // only unconsumed bytes.
            ReceiveStream.Position = 0;

            if (ReceiveStream.Length < 1)
            {
                return false;
            }

            byte[] buffer;

            byte[] header = new byte[1];
            ReceiveStream.Read(header, 0, 1);

            // A nonzero first byte is the body length (1 to 255). A zero byte is followed by a
            // two-byte length in BitConverter's host byte order. Example: 05 plus five bytes gives
            // a 5-byte body; on a little-endian host, 00 2C 01 gives a 300-byte body.
            if (header[0] == 0)
            {
                if (ReceiveStream.Length - ReceiveStream.Position < 2)
                {
                    // Returning false leaves the partial frame in the stream for a later read to
                    // complete.
                    return false;
                }

                header = new byte[2];
                ReceiveStream.Read(header, 0, 2);

                var length = BitConverter.ToUInt16(header, 0);

                if (ReceiveStream.Length - ReceiveStream.Position < length)
                {
                    return false;
                }

                buffer = new byte[length];
                ReceiveStream.Read(buffer, 0, length);
            }
            else
            {
                var length = header[0];

                if (ReceiveStream.Length - ReceiveStream.Position < length)
                {
                    return false;
                }

                buffer = new byte[length];
                ReceiveStream.Read(buffer, 0, length);
            }

            // Only the body goes through the table; the length prefix is read as it arrived.
            this.EncryptionTable?.CryptBytes(buffer, 0, buffer.Length);

            NetworkMessage message = new NetworkMessage(buffer)
            {
                Client = this,
            };

            MessageHandlerDelegate handler;

            // Frames with no registered handler are logged and dropped, but still consumed from
            // the stream.
            if(!MessageHandlerLoader.CanGetHandler(message.Protocol, out handler)) {
                Log.Warning(string.Format("Unk: {0}", message));
            } else {
                Log.Info(string.Format("Received: {0}", message));
                handler(message);
            }

            // Trimming runs after the handler, while Position still marks the end of this frame.
            this.TrimReceiveStream();

            return true;
        }

        /// <summary>
        /// Trims the receive stream.
        /// </summary>
        private void TrimReceiveStream()
        {
            if(ReceiveStream.Position == ReceiveStream.Length) {
                ReceiveStream = new MemoryStream();
            } else {
                // Bytes after the consumed frame move to a new stream. Its Position ends after the
                // written data, so the next Write appends behind them.
                byte[] data = new byte[ReceiveStream.Length - ReceiveStream.Position];
                ReceiveStream.Read(data, 0, data.Length);

                ReceiveStream = new MemoryStream();
                ReceiveStream.Write(data, 0, data.Length);
            }
        }
        #endregion

        /// <summary>
        /// Disconnects the client.
        /// </summary>
        public void Disconnect()
        {
            // Remove returns false once the client is gone, so only the first call tears down the
            // connection and later calls return at once.
            lock (ActiveClients) if (!ActiveClients.Remove(this)) return;

            Log.Info("Disconnecting client");

            Socket.Close();
            ReceiveBuffer = new byte[0];
            ReceiveStream.Close();
            ReceiveStream.Dispose();

            Account?.Characters?.Clear();

            GC.SuppressFinalize(this);

            Log.Info("Client disconnected");
        }
    }
}
