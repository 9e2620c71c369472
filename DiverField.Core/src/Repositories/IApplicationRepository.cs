/*
 * Extends the generic repository for Application with an asynchronous settings fetch.
 */
using System.Threading.Tasks;
using DiverField.Core.Domain;

namespace DiverField.Core.Repositories
{
    public interface IApplicationRepository : IRepository<Application, int>
    {
        Task<ApplicationSettings> GetApplicationSettings();
    }
}
