/*
 * Extends the generic Location repository with queries by project and detail. It adds targeted
 * updates for diver action status, completion, field notes and reprogramming. It also adds a batch
 * reset and an error update on a real-time time record.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DiverField.Core.Domain;

namespace DiverField.Core.Repositories
{
    public interface ILocationRepository : IRepository<Location, int>
    {
        Task<int> Save(Location location, bool downloadDataDiverLink);
        Task<int> SaveAfterReprogram(Location location);
        Task<IList<Location>> GetByProjectId(int projectId);
        Task<Location> GetDetails(int locationId);
        Task UpdateDiverStatusAfterReprogram(int locationId);
        Task UpdateActionDiverCompleted(int locationId, bool actionDiverCompleted);
        Task AppendToFieldNotes(int locationId, string fieldNotes);
        Task UpdateActionDiverStatus(int locationId, string actionDiverStatus);
        Task ResetLocationProperties(IList<Location> locations);
        /// <summary>
        /// The id refers to a RealTimeTime row, not a Location. The second argument is a resource
        /// key rather than message text.
        /// </summary>
        Task UpdateProcessingError(int realTimeTimeId, string processingErrorResourceKey);
    }
}
