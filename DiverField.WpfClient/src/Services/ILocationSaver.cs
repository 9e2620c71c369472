/*
 * Saves a location from a LocationSaveContext, with downloadDataDiverLink as a flag, and returns
 * an integer result.
 */
using System.Threading.Tasks;

namespace DiverField.WpfClient.Services
{
	public interface ILocationSaver
	{
		Task<int> Save(LocationSaveContext context, bool downloadDataDiverLink);
	}
}
