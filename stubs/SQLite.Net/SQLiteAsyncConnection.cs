// Stand-in for SQLite.Net-PCL's SQLite.Net.Async: SQLiteAsyncConnection and AsyncTableQuery. Each call
// opens a connection from the factory, runs at once under one lock and returns a finished task, so
// nothing waits on another thread. InsertAsync answers the number of rows added, as SQLite.Net
// does, and sets the object's autoincrement key; Where filters in memory with the compiled predicate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SQLite.Net.Async
{
	public class SQLiteAsyncConnection
	{
		static readonly object _gate = new object();
		readonly Func<SQLiteConnectionWithLock> _connectionFactory;

		public SQLiteAsyncConnection(Func<SQLiteConnectionWithLock> connectionFactory)
		{
			_connectionFactory = connectionFactory;
		}

		internal async Task<TResult> Run<TResult>(Func<SQLiteConnection, TResult> action)
		{
			lock (_gate)
			{
				using (var connection = _connectionFactory())
				{
					return action(connection);
				}
			}
		}

		public Task CreateTablesAsync<T1, T2, T3, T4>()
			=> Run(c => { foreach (var type in new[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4) }) c.CreateTable(type); return 0; });

		public Task<int> InsertAsync(object item) => Run(c => c.Insert(item));

		public Task<int> UpdateAsync(object item) => Run(c => c.Update(item));

		public Task<int> DeleteAsync(object item) => Run(c => c.Delete(item));

		public Task<List<T>> QueryAsync<T>(string sql, params object[] args) where T : new() => Run(c => c.Query<T>(sql, args));

		public Task<T> ExecuteScalarAsync<T>(string sql, params object[] args) => Run(c => c.ExecuteScalar<T>(sql, args));

		public Task<int> ExecuteAsync(string sql, params object[] args) => Run(c => c.Execute(sql, args));

		public AsyncTableQuery<T> Table<T>() where T : new() => new AsyncTableQuery<T>(this, new Func<T, bool>[0]);
	}

	public class AsyncTableQuery<T> where T : new()
	{
		readonly SQLiteAsyncConnection _connection;
		readonly Func<T, bool>[] _predicates;

		internal AsyncTableQuery(SQLiteAsyncConnection connection, Func<T, bool>[] predicates)
		{
			_connection = connection;
			_predicates = predicates;
		}

		public AsyncTableQuery<T> Where(Expression<Func<T, bool>> predExpr)
			=> new AsyncTableQuery<T>(_connection, _predicates.Concat(new[] { predExpr.Compile() }).ToArray());

		public Task<List<T>> ToListAsync() => _connection.Run(c => Rows(c).ToList());

		public Task<T> FirstAsync() => _connection.Run(c => Rows(c).First());

		IEnumerable<T> Rows(SQLiteConnection connection) => connection.Table<T>().Where(row => _predicates.All(p => p(row)));
	}
}
