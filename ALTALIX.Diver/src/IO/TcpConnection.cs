/*
 * Wraps an already connected TcpClient as a connection shaped like the serial one. It turns
 * Nagle's delay off and sets 60-second send and receive timeouts. Reads and writes go through the
 * client's network stream, and a per-call read timeout is set and then restored.
 */
using ALTALIX.Diver.Interfaces;
using System;
using System.Net;
using System.Net.Sockets;

namespace ALTALIX.Diver.IO
{
    public class TcpConnection : IConnection, IDisposable
    {
        private TcpClient socket;

        private bool disposed;

        public int DefaultTimeoutInSeconds
        {
            get { return 60; }
        }

        public bool IsOpen
        {
            get { return this.socket != null && this.socket.Connected; }
        }

        public bool DataAvailable
        {
            get { return this.socket != null && this.socket.Available > 0; }
        }

        public string EndPoint { get; private set; }

        public TcpConnection(TcpClient socket)
        {
            if (socket == null)
            {
                throw new ArgumentNullException("Socket");
            }

            this.socket = socket;
            this.socket.NoDelay = true;
            this.socket.ReceiveTimeout = DefaultTimeoutInSeconds == -1 ? -1 : DefaultTimeoutInSeconds * 1000;
            this.socket.SendTimeout = DefaultTimeoutInSeconds == -1 ? -1 : DefaultTimeoutInSeconds * 1000;
            // RemoteEndPoint needs a connected socket, so the client must be connected before
            // construction; EndPoint has the form address:port.
            this.EndPoint = string.Format("{0}:{1}", (this.socket.Client.RemoteEndPoint as IPEndPoint).Address, (this.socket.Client.RemoteEndPoint as IPEndPoint).Port);
        }

        /// <summary>
        /// Bounded by the send timeout set in the constructor.
        /// </summary>
        public void Write(byte[] data, int offset, int count)
        {
            this.socket.GetStream().Write(data, offset, count);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return this.socket.GetStream().Read(buffer, offset, count);
        }

        /// <summary>
        /// Sets both timeouts to timeOutInSeconds in milliseconds for one read, then returns them
        /// to 60000.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count, int timeOutInSeconds)
        {
            this.socket.ReceiveTimeout = timeOutInSeconds == -1 ? -1 : timeOutInSeconds * 1000;
            this.socket.SendTimeout = timeOutInSeconds == -1 ? -1 : timeOutInSeconds * 1000;
            int retVal;
            try
            {
                retVal = this.Read(buffer, offset, count);
            }
            finally
            {
                this.socket.ReceiveTimeout = DefaultTimeoutInSeconds == -1 ? -1 : DefaultTimeoutInSeconds * 1000;
                this.socket.SendTimeout = DefaultTimeoutInSeconds == -1 ? -1 : DefaultTimeoutInSeconds * 1000;
            }
            return retVal;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Closing releases the socket; nulling it makes IsOpen and DataAvailable report false
        /// afterwards.
        /// </summary>
        protected void Dispose(bool dispose)
        {
            if (!this.disposed)
            {
                if (dispose && this.socket != null)
                {
                    this.socket.Close();
                    this.socket = null;
                }

                this.disposed = true;
            }
        }

        public void Close()
        {
            this.socket.Close();
        }
    }
}
