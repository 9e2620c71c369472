/*
 * Synchronises a logger's clock to the current project time and then schedules the logger to start
 * in the future. The outcome of both steps is reported in a ClockSyncResponse instead of being
 * thrown. Project time and UTC offset come from ProjectTimeProvider, and all device work goes
 * through IDiverProgrammer. If sync throws, scheduling is not attempted. A future start time at or
 * before project time is pushed forward by whole sample intervals using
 * Logger.GetSampleRateTimespan.
 */
using DiverField.WpfClient.Extensions;
using DiverOffice.BL;
using System;
using System.Threading.Tasks;

namespace DiverField.WpfClient.Services
{
    public class ClockUpdater : IClockUpdater
    {
        private readonly IDiverProgrammer _diverProgrammer;
        private readonly ProjectTimeProvider _projectTimeProvider;

        public ClockUpdater(ProjectTimeProvider projectTimeProvider, IDiverProgrammer diverProgrammer)
        {
            _projectTimeProvider = projectTimeProvider;
            _diverProgrammer = diverProgrammer;
        }

        /// <summary>
        /// The response starts with the logger's current Status. That status is replaced by
        /// FutureStart only when a future start has been issued.
        /// </summary>
        public async Task<ClockSyncResponse> Sync(Logger logger)
        {
            var response = new ClockSyncResponse();
            var dtProjectTime = _projectTimeProvider.GetCurrentProjectTime();
            var utcOffset = _projectTimeProvider.GetUtcOffsetFromCurrentProjectTime();
            bool clockSynced = false;

            var logState = logger.Status;
            response.LoggerStatus = logState;

            // When there is no project time, the clock sync is skipped and IsClockSynced stays
            // false, but the future start is still attempted.
            if (dtProjectTime != null)
            {
                // sync clock
                try
                {
                    clockSynced = await _diverProgrammer.SyncClockAsync(dtProjectTime.Value, utcOffset, logger);
                    response.IsClockSynced = clockSynced;
                }
                catch (Exception ex)
                {
                    // On a sync failure the exception is returned in the response rather than
                    // rethrown, and future start is marked as not done.
                    response.IsClockSynced = clockSynced;
                    response.IsLoggerFutureStarted = false;
                    response.Exception = ex;

                    return response;
                }
            }

            // Set start time in Future 
            bool futureStarted = false;
            try
            {
                DateTime dtFutureDateTime = await _diverProgrammer.GetSmartFutureStartTimeAsync(logger);
                
                // Comparing with a null project time is false, so a null time always goes to the
                // else branch.
                if (dtFutureDateTime > dtProjectTime)
                {
                    futureStarted = await _diverProgrammer.StartLoggerInFutureAsync(dtFutureDateTime, logger);
                    response.IsLoggerFutureStarted = futureStarted;
                    response.LoggerStatus = LoggerStatus.FutureStart;
                    response.FutureStart = dtFutureDateTime;
                }
                else
                {
                    // The loop adds whole intervals until the time is past project time. For
                    // example, a suggested 10:00 with project time 10:07 and a 5-minute rate
                    // becomes 10:05, then 10:10. With a null project time the loop condition is
                    // false after the first pass, so exactly one interval is added.
                    TimeSpan sampleRateInterval = logger.GetSampleRateTimespan();
                    do
                    {
                        // Future start time increment with sampling rate time
                        dtFutureDateTime += sampleRateInterval;
                    } while (dtFutureDateTime <= dtProjectTime);

                    futureStarted = await _diverProgrammer.StartLoggerInFutureAsync(dtFutureDateTime, logger);
                    response.IsLoggerFutureStarted = futureStarted;
                    response.LoggerStatus = LoggerStatus.FutureStart;
                    response.FutureStart = dtFutureDateTime;
                }
            }
            catch (Exception exc)
            {
                // The flags hold whatever was reached before the failure. If sync succeeded,
                // IsClockSynced stays true even though the future start failed.
                response.IsClockSynced = clockSynced;
                response.IsLoggerFutureStarted = futureStarted;
                response.Exception = exc;

                return response;
            }

            return response;
        }
    }

    /// <summary>
    /// Result of ClockUpdater.Sync. Exception is set only when a step threw. FutureStart is set
    /// only when a future start was issued.
    /// </summary>
    public class ClockSyncResponse
    {
        public bool IsClockSynced { get; set; }
        public bool IsLoggerFutureStarted { get; set; }
        public LoggerStatus LoggerStatus { get; set; }
        public DateTime? FutureStart { get; set; }
        public Exception Exception { get; set; }
    }
}
