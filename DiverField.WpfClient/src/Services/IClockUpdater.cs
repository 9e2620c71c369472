/*
 * Asynchronously syncs the clock of the given Logger and returns the response.
 */
using DiverOffice.BL;
using System.Threading.Tasks;

namespace DiverField.WpfClient.Services
{
	public interface IClockUpdater
	{
		Task<ClockSyncResponse> Sync(Logger logger);
	}
}
