using System;

namespace ALTALIX.Diver.Interfaces
{
    /// <summary>
    /// Interface for a connection
    /// </summary>
    public interface IConnection : IDisposable
    {
        /// <summary>
        /// Gets the default timeout for read and write operations.
        /// In seconds.
        /// </summary>
        int DefaultTimeoutInSeconds { get; }

        bool IsOpen { get; }

        bool DataAvailable { get; }

        string EndPoint { get; }

        /// <summary>
        /// Override of the write method
        /// </summary>
        /// <param name="data">data to write</param>
        /// <param name="offset">offset in data</param>
        /// <param name="count">count</param>
        void Write(byte[] data, int offset, int count);

        /// <summary>
        /// Read
        /// </summary>
        /// <param name="buffer">buffer</param>
        /// <param name="offset">offset</param>
        /// <param name="count">count</param>
        /// <returns></returns>
        int Read(byte[] buffer, int offset, int count);

        /// <summary>
        /// Read within a specifce timeout
        /// </summary>
        /// <param name="buffer">buffer</param>
        /// <param name="offset">offset</param>
        /// <param name="count">count</param>
        /// <param name="timeOutInSeconds">number of seconds before Timeout</param>        
        /// <returns></returns>
        int Read(byte[] buffer, int offset, int count, int timeOutInSeconds);

        void Close();
    }
}
