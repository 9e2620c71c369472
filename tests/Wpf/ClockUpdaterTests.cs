/*
 * Checks that ClockUpdater.Sync restarts a started Diver: it sets the Diver's clock to project
 * time and then schedules a future start on the Diver's next sample after that time. The serial
 * link is replaced by an in-memory IDiverProgrammer that only records the clock and the future
 * start it is given. The project uses system time, so the project time read before the call and
 * the one Sync uses should differ by at most the time the call takes. The Diver's preset
 * next-sample time, together with the logger's M15 rate, fixes which future start the assertions
 * expect.
 */
using System;
using System.Threading.Tasks;
using DiverField.Core.Domain;
using DiverField.WpfClient;
using DiverField.WpfClient.Services;
using DiverOffice.BL;
using Xunit;
using Logger = DiverOffice.BL.Logger;
using Project = DiverField.Core.Domain.Project;

namespace Tests.Wpf
{
    public class ClockUpdaterTests
    {
        /// <summary>The Diver's side of a restart, kept in memory: the serial link itself needs a Diver on a port.</summary>
        private class DiverOnTheBench : IDiverProgrammer
        {
            public DateTime SmartFutureStart { get; set; }
            /// <summary>
            /// Stays null until SyncClockAsync is called, so a Sync that never sets the clock fails
            /// the InRange check with a null value.
            /// </summary>
            public DateTime? ClockSetTo { get; private set; }
            public DateTime? FutureStartSetTo { get; private set; }

            /// <summary>
            /// Gives back the preset SmartFutureStart whatever logger is passed, so the expected
            /// future start depends only on the test's own numbers.
            /// </summary>
            public Task<DateTime> GetSmartFutureStartTimeAsync(Logger logger) => Task.FromResult(SmartFutureStart);
            public Task<bool> SyncClockAsync(DateTime dateTime, double utcOffset, Logger logger)
            {
                ClockSetTo = dateTime;
                return Task.FromResult(true);
            }
            public Task<bool> StartLoggerInFutureAsync(DateTime dtFutureDateTime, Logger logger)
            {
                FutureStartSetTo = dtFutureDateTime;
                return Task.FromResult(true);
            }
            /// <summary>
            /// Members that a restart is not expected to call throw NotSupportedException, so
            /// reaching any of them fails the test.
            /// </summary>
            public Task<bool> Program(ProgramDiverSettings settings, Logger logger) => throw new NotSupportedException();
            public Task<bool> ProgramDiverHubUid(string diverHubUid, Logger logger) => throw new NotSupportedException();
            public Task<bool> StopLoggerAsync(Logger logger) => throw new NotSupportedException();
            public bool SyncClock(DateTime dateTime, double utcOffset, Logger logger) => throw new NotSupportedException();
            public Task<bool> StartLoggerAsync(Logger logger) => throw new NotSupportedException();
        }

        [Fact]
        public async Task RestartSyncsTheClockAndStartsAtTheFirstSampleAfterTheProjectTime()
        {
            var context = new ApplicationContext { CurrentProject = new Project { ProjectTimeType = (int)ProjectTimeType.SystemTime } };
            var projectTime = new ProjectTimeProvider(context).GetCurrentProjectTime().Value;
            // The Diver's own next sample lies 67 minutes before project time.
            var diver = new DiverOnTheBench { SmartFutureStart = projectTime.AddHours(-1).AddMinutes(-7) };
            var logger = new Logger { SampleRate = "M15", Status = LoggerStatus.Started };

            ClockSyncResponse response = await new ClockUpdater(new ProjectTimeProvider(context), diver).Sync(logger);

            Assert.Null(response.Exception);
            Assert.True(response.IsClockSynced);
            // The clock must be set at or after the project time read above, and no more than a
            // minute later, which allows for the time Sync itself takes.
            Assert.InRange(diver.ClockSetTo.Value, projectTime, projectTime.AddMinutes(1));
            Assert.True(response.IsLoggerFutureStarted);
            Assert.Equal(LoggerStatus.FutureStart, response.LoggerStatus);
            Assert.Equal(diver.FutureStartSetTo, response.FutureStart);
            // Worked through: 67 minutes back at 15-minute samples, five steps (75 minutes) are
            // the first to pass project time, so the start falls 8 minutes after it.
            Assert.Equal(diver.SmartFutureStart.AddMinutes(75), response.FutureStart);
        }
    }
}
