// Stand-in for SQLite.Net-PCL's SQLite.Net.Async (not served): SQLiteAsyncConnection over a connection factory and
// AsyncTableQuery, handing on to sqlite-net-pcl. Like the old library, each call takes a connection from the factory
// and runs on the thread pool; the connection is closed when the call ends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace SQLite.Net.Async
{
    public class SQLiteAsyncConnection
    {
        private readonly Func<SQLiteConnectionWithLock> _sqliteConnectionFunc;

        public SQLiteAsyncConnection(Func<SQLiteConnectionWithLock> sqliteConnectionFunc)
        {
            _sqliteConnectionFunc = sqliteConnectionFunc;
        }

        internal Task<T> RunAsync<T>(Func<SQLiteConnection, T> function, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() =>
            {
                // Unlike SQLite.Net-PCL, which holds the connection's lock while a call runs, no
                // lock is taken here. The connection the factory gives is disposed as soon as the
                // function returns, so the factory has to hand out a new one for each call.
                using (var connection = _sqliteConnectionFunc())
                {
                    return function(connection);
                }
            }, cancellationToken);
        }

        public Task<T> GetAsync<T>(object pk) where T : class
        {
            return RunAsync(connection => (T)connection.Get(pk, AttributeMappings.Map(typeof(T))));
        }

        public AsyncTableQuery<T> Table<T>() where T : class
        {
            return new AsyncTableQuery<T>(this, query => query);
        }

        public Task<List<T>> QueryAsync<T>(string sql, params object[] args) where T : class
        {
            return RunAsync(connection => connection.Query<T>(sql, args));
        }

        public Task<int> ExecuteAsync(string query, params object[] args)
        {
            return RunAsync(connection => connection.Execute(query, args));
        }

        public Task<int> InsertOrReplaceAsync(object item)
        {
            return RunAsync(connection => connection.InsertOrReplace(item));
        }

        public Task<int> DeleteAsync(object item)
        {
            return RunAsync(connection => connection.Delete(item));
        }

        public Task RunInTransactionAsync(Action<SQLiteConnection> action, CancellationToken cancellationToken = default(CancellationToken))
        {
            return RunAsync(connection =>
            {
                connection.RunInTransaction(() => action(connection));
                return 0;
            }, cancellationToken);
        }
    }

    public class AsyncTableQuery<T> where T : class
    {
        private readonly SQLiteAsyncConnection _connection;
        private readonly Func<TableQuery<T>, TableQuery<T>> _query;

        internal AsyncTableQuery(SQLiteAsyncConnection connection, Func<TableQuery<T>, TableQuery<T>> query)
        {
            _connection = connection;
            _query = query;
        }

        public AsyncTableQuery<T> Where(Expression<Func<T, bool>> predExpr)
        {
            return new AsyncTableQuery<T>(_connection, query => _query(query).Where(predExpr));
        }

        public AsyncTableQuery<T> OrderByDescending<TValue>(Expression<Func<T, TValue>> orderExpr)
        {
            return new AsyncTableQuery<T>(_connection, query => _query(query).OrderByDescending(orderExpr));
        }

        public Task<List<T>> ToListAsync()
        {
            return RunAsync(query => query.ToList());
        }

        public Task<int> CountAsync()
        {
            return RunAsync(query => query.Count());
        }

        public Task<T> FirstAsync()
        {
            return RunAsync(query => query.First());
        }

        public Task<T> FirstOrDefaultAsync()
        {
            return RunAsync(query => query.FirstOrDefault());
        }

        private Task<TResult> RunAsync<TResult>(Func<TableQuery<T>, TResult> function)
        {
            return _connection.RunAsync(connection => function(_query(connection.Table<T>())));
        }
    }
}
