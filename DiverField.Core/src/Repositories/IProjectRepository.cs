/*
 * Extends the generic Project repository with one asynchronous field-work-done update.
 */
using DiverField.Core.Domain;
using System.Threading.Tasks;

namespace DiverField.Core.Repositories
{
    public interface IProjectRepository : IRepository<Project, int>
    {
        Task SetFieldWorkIsDone(Project project);
    }
}
