/*
 * Wraps a serial port as a connection. The constructor fixes the line settings and timeouts and
 * opens the port, Read and Write pass straight through, and a per-call timeout can stand in for
 * the default for one read. Once Dispose has released and nulled the port, IsOpen and
 * DataAvailable report false. Close only closes the port and keeps it for a later Dispose.
 */
using ALTALIX.Diver.Interfaces;
using System;
using System.IO.Ports;

namespace ALTALIX.Diver.IO
{
    public class SerialPortConnection : IConnection, IDisposable
    {
        private SerialPort serialPort;

        private bool disposed;

        public int DefaultTimeoutInSeconds
        {
            get { return 10; }
        }

        public bool IsOpen
        {
            get { return this.serialPort != null && this.serialPort.IsOpen; }
        }

        public bool DataAvailable
        {
            get { return this.serialPort != null && this.serialPort.IsOpen && this.serialPort.BytesToRead > 0; }
        }

        public string EndPoint { get; private set; }

        public SerialPortConnection(string port)
            : this(new SerialPort(port))
        {
        }

        public SerialPortConnection(SerialPort port)
        {
            if (port == null)
            {
                throw new ArgumentNullException("Port");
            }

            this.serialPort = port;
            this.serialPort.BaudRate = 115200;
            this.serialPort.DataBits = 8;
            this.serialPort.StopBits = StopBits.One;
            this.serialPort.Parity = Parity.None;
            this.serialPort.Handshake = Handshake.None;
            // Timeouts are in milliseconds, so the 10-second default becomes 10000; -1 stays -1,
            // the port's value for waiting indefinitely.
            this.serialPort.ReadTimeout = DefaultTimeoutInSeconds == -1 ? -1 : (DefaultTimeoutInSeconds * 1000);
            this.serialPort.WriteTimeout = DefaultTimeoutInSeconds == -1 ? -1 : (DefaultTimeoutInSeconds * 1000);

            // A port handed in already open is used as is, since opening it again would throw.
            if (!this.serialPort.IsOpen)
            {
                this.serialPort.Open();
            }

            this.EndPoint = port.PortName;
        }

        ~SerialPortConnection()
        {
            Dispose(false);
        }

        public void Write(byte[] data, int offset, int count)
        {
            try
            {
                this.serialPort.Write(data, offset, count);
            }
            catch (Exception exc)
            {
                // On an I/O or invalid-operation failure the port is closed before rethrowing, so
                // IsOpen turns false and callers see the link is gone.
                if (exc is System.IO.IOException || exc is InvalidOperationException)
                {
                    if (this.serialPort.IsOpen)
                    {
                        this.serialPort.Close();
                    }
                }

                throw;
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return this.serialPort.Read(buffer, offset, count);
        }

        /// <summary>
        /// Both timeouts switch to timeOutInSeconds for this one read, e.g. 30 becomes 30000 ms,
        /// and then return to the default.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count, int timeOutInSeconds)
        {
            this.serialPort.ReadTimeout = timeOutInSeconds == -1 ? -1 : (timeOutInSeconds * 1000);
            this.serialPort.WriteTimeout = timeOutInSeconds == -1 ? -1 : (timeOutInSeconds * 1000);
            try
            {
                return this.Read(buffer, offset, count);
            }
            finally
            {
                this.serialPort.ReadTimeout = DefaultTimeoutInSeconds == -1 ? -1 : (DefaultTimeoutInSeconds * 1000);
                this.serialPort.WriteTimeout = DefaultTimeoutInSeconds == -1 ? -1 : (DefaultTimeoutInSeconds * 1000);
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Close errors are swallowed so the port is still disposed; the flag makes later calls do
        /// nothing.
        /// </summary>
        protected void Dispose(bool dispose)
        {
            if (!this.disposed)
            {
                if (dispose && this.serialPort != null)
                {
                    try { this.serialPort.Close(); } catch { }
                    this.serialPort.Dispose();
                    this.serialPort = null;
                }

                this.disposed = true;
            }
        }

        public void Close()
        {
            if (this.serialPort != null && this.serialPort.IsOpen)
            {
                try { this.serialPort.Close(); }
                catch { }
            }
        }
    }
}
