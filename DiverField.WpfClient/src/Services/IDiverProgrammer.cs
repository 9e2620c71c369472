/*
 * Operations on a Logger: program settings or a hub UID, sync the clock with a UTC offset, get a
 * future start time, and start now, start later or stop. All but the time query report success as
 * a bool. SyncClock is the blocking counterpart of SyncClockAsync.
 */
using DiverOffice.BL;
using System;
using System.Threading.Tasks;

namespace DiverField.WpfClient.Services
{
	public interface IDiverProgrammer
	{
		Task<DateTime> GetSmartFutureStartTimeAsync(Logger logger);
		Task<bool> Program(ProgramDiverSettings settings, Logger logger);
		Task<bool> ProgramDiverHubUid(string diverHubUid, Logger logger);
		Task<bool> StartLoggerInFutureAsync(DateTime dtFutureDateTime, Logger logger);
		Task<bool> SyncClockAsync(DateTime dateTime, double utcOffset, Logger logger);
		Task<bool> StopLoggerAsync(Logger logger);
		bool SyncClock(DateTime dateTime, double utcOffset, Logger logger);
		Task<bool> StartLoggerAsync(Logger logger);
	}
}
