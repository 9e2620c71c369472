/*
 * Logs the start and the elapsed time of a block of work. Begin writes a STARTED entry and returns
 * an instance meant for a using block. That instance's Dispose writes an ENDED entry with the time
 * since construction. Without an explicit log, entries go to the shared "Performance" logger.
 */
using log4net;
using ALTALIX.Diver.Logging;
using System;
using System.Globalization;

namespace ALTALIX.Diver.Logging
{
    public class PerformanceLogger : IDisposable
    {
        private bool _disposed;
        private readonly string message;
        private readonly ILog _log;
        private readonly DateTime startTime = DateTime.Now;
        private static readonly ILog DEFAULT_LOG = LogManager.GetLogger("Performance");

        private PerformanceLogger(string message, ILog log)
        {
            this.message = message;
            this._log = log ?? DEFAULT_LOG;

            this._log.Info(string.Format("[STARTED] {0}", this.message));
        }

        ~PerformanceLogger()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose logs; the finalizer path just sets the flag, and repeat calls
        /// do nothing. Example: 65.25 seconds prints as 00:01:05.250.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    TimeSpan dur = DateTime.Now - startTime;

                    _log.Info(string.Format("[ENDED]   {0} : {1}", message, dur.ToString("hh\\:mm\\:ss\\.fff", CultureInfo.InvariantCulture)));
                }

                _disposed = true;
            }
        }

        public static PerformanceLogger Begin(string message, ILog log = null)
        {
            return new PerformanceLogger(message, log);
        }
    }
}
