/*
 * Writes a project as JSON to the given file using a default Newtonsoft serializer, running the
 * blocking file I/O on a thread-pool task; File.CreateText replaces any existing file of that
 * name.
 */
using DiverField.Core.Domain;
using Newtonsoft.Json;
using System.IO;
using System.Threading.Tasks;

namespace DiverField.Core.Services
{
    public class JsonSerializationService : ISerializationService<Project>
    {
        public async Task Serialize(Project serializationObject, string fileName, ApplicationSettings applicationSettings)
        {
            await Task.Run(() =>
            {
                using (StreamWriter sw = File.CreateText(fileName))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(sw, serializationObject);
                }
            });
        }
    }
}
