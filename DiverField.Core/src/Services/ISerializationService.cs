/*
 * Declares an async contract for writing an int-keyed entity to a named file, given application
 * settings.
 */
using DiverField.Core.Domain;
using System.Threading.Tasks;

namespace DiverField.Core.Services
{
    public interface ISerializationService<in T> where T : Entity<int>
    {
        Task Serialize(T serializationObject, string fileName, ApplicationSettings applicationSettings);
    }
}
