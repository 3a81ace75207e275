using GardaRen.Core.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GardaRen.Core.Services
{
    /// <summary>
    /// Data access for one SQLite table per entity type. The new() constraint lets rows be built
    /// into T; callers that pass no orderBy still have to name some TValue type argument.
    /// </summary>
    public interface IDataService<T> where T : class, new()
    {
        /// <summary>
        /// Get all the IDs in the table
        /// </summary>
        /// <returns>List with the ids</returns>
        Task<List<int>> GetIds();

        /// <summary>
        /// Get all elements
        /// </summary>
        /// <returns>List with all type T stored in the table</returns>
        Task<List<T>> Get();

        /// <summary>
        /// Consultas<br>
        /// Algumas exemplos de query:<br>
        /// *SELECT WHERE OBJECTNAME LIKE '%TE%'*<br>
        /// _x => x.OBJECTNAMEPROPERTY.contains("TE")_<br>
        /// 
        /// *SELECT (EM_OPLIST && (ID_NOTA > 111668 OR ID_NOTA < 111672))*<br>
        /// _x => x.ID_NOTA > 111668 || x.ID_NOTA < 111672 && x.EM_OPLIST?_<br><br>
        /// 
        /// *x=>(mov.ID_NOTA==O.ID_NOTA || mov.ID_NOTA==O.ID_NOTA_CARTAO)*
        /// x=>mov.ID_NOTA==O.ID_NOTA || mov.ID_NOTA== O.ID_NOTA_CARTAO
        /// </summary>
        /// <typeparam name="TValue">The OrderBy return type</typeparam>
        /// <param name="predicate">Your query</param>
        /// <param name="orderBy">Order by</param>
        /// <param name="limit">Number of registers</param>
        /// <param name="offset">Number to skip</param>
        /// <param name="orderAsc">A->Z</param>
        /// <returns>List with elements that fits the query</returns>
        Task<List<T>> Get<TValue>(
            Expression<Func<T, bool>> predicate = null,
            Expression<Func<T, TValue>> orderBy = null,
            int? limit = null,
            int? offset = null,
            bool orderAsc = true,
            bool useLike = false
        );

        /// <summary>
        /// Overload with a second ordering expression, segundoOrderBy, and no useLike flag. When
        /// segundoOrderBy is left null, XValue cannot be inferred, so both type arguments must be
        /// written out.
        /// </summary>
        Task<List<T>> Get<TValue, XValue>(
            Expression<Func<T, bool>> predicate = null,
            Expression<Func<T, TValue>> orderBy = null,
            int? limit = null,
            int? offset = null,
            bool orderAsc = true,
            Expression<Func<T, XValue>> segundoOrderBy = null
        );


        /// <summary>
        /// Get element by id
        /// </summary>
        /// <param name="id">Element id</param>
        /// <returns>One element of type T</returns>
        Task<T> Get(int id);

        /// <summary>
        /// Query by one element.
        /// Make sure the query returns a single element.
        /// </summary>
        /// <param name="predicate">The query expected to return one element</param>
        /// <returns>List of one element of type T</returns>
        Task<T> Get(Expression<Func<T, bool>> predicate);

        /// <summary>
        /// Unlike Get, orderBy here returns object, so a value-type key such as an int reaches the
        /// expression tree wrapped in a conversion node.
        /// </summary>
        Task<List<T>> GetList(Expression<Func<T, bool>> predicate, Expression<Func<T, object>> orderBy, Configuracao config);


        /// <summary>
        /// Gets the query, be carefull, this returns the actual sqlite table
        /// </summary>
        /// <returns>The table query</returns>
        AsyncTableQuery<T> AsQueryable();

        /// <summary>
        /// Insert one element
        /// </summary>
        /// <param name="entity">The element</param>
        /// <returns>Return the inserted elements, 1 in this case</returns>
        Task<int> Insert(T entity);

        /// <summary>
        /// Insert multiple elements
        /// </summary>
        /// <param name="entity">The list of elements</param>
        /// <returns>The number of inserted elements</returns>
        Task<int> InsertAll(IList<T> entity);

        /// <summary>
        /// Update one element
        /// </summary>
        /// <param name="entity">The element</param>
        /// <returns>The number of updated elements, 1 in this case</returns>
        Task<int> Update(T entity);

        /// <summary>
        /// Update multiple elements
        /// </summary>
        /// <param name="entity">The list of elements</param>
        /// <returns>The number of updated elements</returns>
        Task<int> UpdateAll(IList<T> entity);

        /// <summary>
        /// Delete element
        /// </summary>
        /// <param name="entity">The element expected to be deleted</param>
        /// <returns>The number of deleted elements, 1 in this case</returns>
        Task<int> Delete(T entity);

        /// <summary>
        /// Query using the raw sql asyncronously.
        /// <br>
        /// This table should use the sql language actually SQLITE, or write raw SQL if using another db handlers as REALM or SQLITEPCL.Bate.
        /// <br>
        /// WARN: If your table should use transactions or encyption, this function wont.
        /// <br>To do this use directly the AsQueryable()
        /// </summary>
        /// <typeparam name="X">Type object of result from this query</typeparam>
        /// <param name="sql">The sql raw query: ("Select * from Cliente") or ("Select * from Cliente where Codigo = ?",1)</param>
        /// <param name="args">Optional. Args for the sql filters.</param>
        /// <returns>The list with the result of your query</returns>
        Task<List<X>> Query<X>(string sql, params object[] args) where X : new();
        /// <summary>
        /// Maps rows straight to T; use Query&lt;X&gt; when the selected columns do not match T.
        /// </summary>
        Task<List<T>> Query(string sql, params object[] args);

        /// <summary>
        /// Execute the sql query asyncronously.
        /// <br>
        /// This table should use the sql language actually SQLITE, or write raw SQL if using another db handlers as REALM or SQLITEPCL.Bate.
        /// <br>
        /// WARN: If your table should use transactions or encyption, this function wont.
        /// <br>To do this use directly the AsQueryable()
        /// </summary>
        /// <typeparam name="X">Type object of result from this query</typeparam>
        /// <param name="sql">The sql raw query: ("DELETE from Cliente") or ("DELETE from Cliente where Codigo = ?",1)</param>
        /// <param name="args">Optional. Args for the sql filters.</param>
        /// <returns>The number of row changed</returns>
        Task<int> Execute(string sql, params object[] args);
    }
}
