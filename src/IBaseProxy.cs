/*
 * Declares the record calls that a proxy for one record type offers, each scoped to a session id:
 * reads by id, by SQL filter text in an Expression or by a LINQ predicate, and adds, updates and
 * removes of one record or many. Writes answer with a Boolean, and the tests expect false for a
 * taken Id or for a record that is not stored.
 */
using com.galnotia.sw.model;
using com.galnotia.sw.model.core.data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace com.galnotia.sw.client.proxy.standard
{
    /// <summary>
    /// The record calls of a proxy for one remote record type, so a caller can hold any proxy.
    /// </summary>
    public interface IBaseProxy<T> where T : BaseClass, new()
    {
        /// <summary>
        /// The record path that follows the session in each request URL, as DirectoryTests builds
        /// it.
        /// </summary>
        String AppUrl { get; }

        Task<IList<T>> GetAllAsync(Guid SessionId);
        Task<T> GetByIdAsync(Guid SessionId, Guid Id);
        Task<IList<T>> GetAsync(Guid SessionId, Expression Expression);
        /// <summary>
        /// Page counts from zero, and the back end pages only when PageSize is above zero.
        /// </summary>
        Task<IList<T>> GetAsync(Guid SessionId, System.Linq.Expressions.Expression<Func<T, bool>> Expression, int Page = 0, int PageSize = 0);
        Task<T> GetOneAsync(Guid SessionId, Expression Expression);
        Task<T> GetOneAsync(Guid SessionId, System.Linq.Expressions.Expression<Func<T, bool>> Expression);
        Task<Object> GetQueryAsync(Guid SessionId, Expression Expression);
        Task<Object> GetQueryAsync(Guid SessionId, System.Linq.Expressions.Expression<Func<T, bool>> Expression);
        Task<Boolean> AddAsync(Guid SessionId, T Entity);
        Task<Boolean> AddRangeAsync(Guid SessionId, IEnumerable<T> Entitys);
        Task<Boolean> RemoveAsync(Guid SessionId, Expression Expression);
        Task<Boolean> RemoveAsync(Guid SessionId, System.Linq.Expressions.Expression<Func<T, bool>> Expression);
        Task<Boolean> RemoveByIdAsync(Guid SessionId, Guid Id);
        Task<Boolean> RemoveRangeAsync(Guid SessionId, IEnumerable<T> Entitys);
        Task<Boolean> RemoveAllAsync(Guid SessionId);
        Task<Boolean> UpdateAsync(Guid SessionId, T Entity);
        Task<Boolean> UpdateRangeAsync(Guid SessionId, IEnumerable<T> Entitys);
    }
}
