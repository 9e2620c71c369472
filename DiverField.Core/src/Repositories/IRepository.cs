/*
 * Declares asynchronous CRUD over Entity subclasses. TId is contravariant, used only as input.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DiverField.Core.Domain;

namespace DiverField.Core.Repositories
{
    public interface IRepository<T, in TId> where T : Entity<TId>
    {
        Task<T> Get(TId id);
        Task<IList<T>> GetAll();
        Task Add(T entity);
        Task Update(T entity);
        Task Remove(T entity);
    }
}
