/*
 * Declares per-location data series queries: a settings-dependent graph and a downloaded check.
 */
using System.Threading.Tasks;
using DiverField.Core.Domain;

namespace DiverField.Core.Repositories
{
    public interface IDataSeriesRepository
    {
        Task<DataSeriesGraph> GetGraphByLocationId(int locationId, ApplicationSettings settings);
        Task<bool> IsLastDataSeriesDownloaded(int locationId);
    }
}
