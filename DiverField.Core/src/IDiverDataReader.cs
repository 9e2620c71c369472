/*
 * Declares an asynchronous read of diver data, returned as an untyped object.
 */
using System.Threading.Tasks;

namespace DiverField.Core
{
    public interface IDiverDataReader
    {
        Task<object> GetDiverData();
    }
}
