/*
 * Wraps one shared SQLiteAsyncConnection as a typed repository for table T, using sqlite-net.
 * Reads start from db.Table<T>() and stack an optional filter, limit, offset and ordering onto one
 * AsyncTableQuery, which runs as a single SELECT when ToListAsync is called. Writes and raw SQL
 * pass straight to the connection's async methods. The nested ComparacaoLike visitor can turn a
 * filter's string equalities into SQL LIKE before the filter reaches the query.
 */
using GardaRen.Core.Helpers;
using Newtonsoft.Json.Linq;
using GardaRen.Core.Models;
using SQLite;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Reflection;
using Newtonsoft.Json;

namespace GardaRen.Core.Services
{
    public class DataService<T> : IDataService<T> where T : class, new()
    {
        private SQLiteAsyncConnection db;

        public DataService(SQLiteAsyncConnection db)
        {
            this.db = db;
        }

        public AsyncTableQuery<T> AsQueryable()
        {
            return db.Table<T>();
        }

        public async Task<List<T>> Get()
        {
            return await db.Table<T>().ToListAsync();
        }

        /// <summary>
        /// Reads only the key column of every row. The key is the first property of T marked
        /// [PrimaryKey], and the table is addressed by T's class name, so a class Cliente keyed by
        /// Id gives "SELECT Id AS Col FROM Cliente". The Col alias lets each row map onto Scalar,
        /// whose Col values are returned.
        /// </summary>
        public async Task<List<int>> GetIds()
        {
            Type type = typeof(T);
            string primaryKey = type.GetProperties().Where(w => w.CustomAttributes.Any(a => a.AttributeType == typeof(PrimaryKeyAttribute))).FirstOrDefault().Name;
            string col = "SELECT " + primaryKey + " AS Col FROM " + type.Name;
            return (await db.QueryAsync<Scalar>(col))?.Select(s => s.Col).ToList();
        }

        /// <summary>
        /// A null argument leaves its clause out of the SQL. sqlite-net gathers limit, offset and
        /// order into one statement, so the call order below does not change the result: limit 20
        /// with offset 40 yields rows 41 to 60 of the filtered, sorted set.
        /// </summary>
        public async Task<List<T>> Get<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null, int? limit = null, int? offset = null, bool orderAsc = true, bool useLike = false)
        {
            AsyncTableQuery<T> consulta = db.Table<T>();

            if (predicate != null)
            {
                // With useLike, x => x.Nome == "ana%" matches any Nome starting with "ana", and
                // SQLite LIKE ignores case for ASCII letters.
                consulta = consulta.Where(useLike ? (Expression<Func<T, bool>>)new ComparacaoLike().Visit(predicate) : predicate);
            }

            if (limit != null)
            {
                consulta = consulta.Take((int)limit);
            }

            if (offset != null)
            {
                consulta = consulta.Skip((int)offset);
            }

            if (orderBy != null)
            {
                if(orderAsc)
                {
                    consulta = consulta.OrderBy(orderBy);
                }
                else
                {
                    consulta = consulta.OrderByDescending(orderBy);
                }
            }

            return await consulta.ToListAsync();
        }

        public async Task<List<T>> Get<TValue, XValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null, int? limit = null, int? offset = null, bool orderAsc = true, Expression<Func<T, XValue>> segundoOrderBy = null)
        {
            AsyncTableQuery<T> consulta = db.Table<T>();

            if (predicate != null)
            {
                consulta = consulta.Where(predicate);
            }

            if (limit != null)
            {
                consulta = consulta.Take((int)limit);
            }

            if (offset != null)
            {
                consulta = consulta.Skip((int)offset);
            }

            if (orderBy != null)
            {
                if (orderAsc)
                {
                    consulta = consulta.OrderBy(orderBy);
                }
                else
                {
                    consulta = consulta.OrderByDescending(orderBy);
                }
            }

            if (segundoOrderBy != null)
            {
                // Appended after orderBy, so when both are set it only orders rows that tie on the
                // first key, always ascending; Data descending plus Nome gives ORDER BY Data desc,
                // Nome.
                consulta = consulta.OrderBy(segundoOrderBy);
            }

            return await consulta.ToListAsync();
        }

        /// <summary>
        /// Looks the row up by primary key; sqlite-net returns null when no row has that key.
        /// </summary>
        public async Task<T> Get(int id)
        {
            return await db.FindAsync<T>(id);
        }

        public async Task<T> Get(Expression<Func<T, bool>> predicate)
        {
            return await db.FindAsync(predicate);
        }

        /// <summary>
        /// Delegates to Get with TValue as object, so there is no limit, offset or LIKE, and the
        /// order is ascending.
        /// </summary>
        public async Task<List<T>> GetList(Expression<Func<T, bool>> predicate, Expression<Func<T, object>> orderBy, Configuracao config)
        {
            return await Get(predicate, orderBy);
        }

        public async Task<int> Insert(T entity)
        {
            return await db.InsertAsync(entity);
        }

        public async Task<int> InsertAll(IList<T> entityList)
        {
            return await db.InsertAllAsync(entityList);
        }

        public async Task<int> Update(T entity)
        {
            return await db.UpdateAsync(entity);
        }

        public async Task<int> UpdateAll(IList<T> entityList)
        {
            return await db.UpdateAllAsync(entityList);
        }

        public async Task<int> Delete(T entity)
        {
            return await db.DeleteAsync(entity);
        }

        /// <summary>
        /// Binds args to ? placeholders in order; result columns map onto X by name.
        /// </summary>
        public async Task<List<X>> Query<X>(string sql, params object[] args) where X : new()
        {
            return await db.QueryAsync<X>(sql, args);
        }

        public async Task<int> Execute(string sql, params object[] args)
        {
            return await db.ExecuteAsync(sql, args);
        }

        public async Task<List<T>> Query(string sql, params object[] args)
        {
            return await db.QueryAsync<T>(sql, args);
        }

        // Troca "texto == valor" por "texto LIKE valor" (sqlite-net traduz um método estático Like(a, b) em "a like b")
        private class ComparacaoLike : ExpressionVisitor
        {
            /// <summary>
            /// A string == becomes a call to Like unless its right side is the constant null, so
            /// null checks are not turned into LIKE. Other binary nodes go through base, which
            /// visits their operands, so equalities inside &amp;&amp; or || are rewritten too.
            /// </summary>
            protected override Expression VisitBinary(BinaryExpression node)
            {
                if (node.NodeType == ExpressionType.Equal && node.Left.Type == typeof(string) && !(node.Right is ConstantExpression c && c.Value == null))
                    return Expression.Call(typeof(ComparacaoLike).GetMethod(nameof(Like), BindingFlags.Static | BindingFlags.NonPublic), node.Left, node.Right);
                return base.VisitBinary(node);
            }

            /// <summary>
            /// Only the name and the two arguments matter to the SQL. The body runs only if the
            /// expression is evaluated in .NET, where it gives case-insensitive equality, false
            /// when either side is null, and no wildcards.
            /// </summary>
            private static bool Like(string valor, string padrao)
            {
                return valor != null && padrao != null && string.Equals(valor, padrao, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
