// Stand-in for SQLite.Net-PCL's SQLiteConnectionString, SQLiteConnection and SQLiteConnectionWithLock:
// a connection to the database file through Microsoft.Data.Sqlite that reads and writes mapped classes.
// SQL takes positional '?' parameters. With storeDateTimeAsTicks false a DateTime is stored as sortable
// text, else as ticks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLite.Net.Interop;

namespace SQLite.Net
{
	public class SQLiteConnectionString
	{
		public SQLiteConnectionString(string databasePath, bool storeDateTimeAsTicks)
		{
			DatabasePath = databasePath;
			StoreDateTimeAsTicks = storeDateTimeAsTicks;
		}

		internal string DatabasePath { get; }
		internal bool StoreDateTimeAsTicks { get; }
	}

	public class SQLiteConnectionWithLock : SQLiteConnection
	{
		/// <summary>
		/// The platform argument is ignored in this stub, which always opens the file through
		/// Microsoft.Data.Sqlite; in SQLite.Net-PCL the platform supplies the native SQLite calls.
		/// </summary>
		public SQLiteConnectionWithLock(ISQLitePlatform sqlitePlatform, SQLiteConnectionString connectionString)
			: base(connectionString)
		{
		}
	}

	public class SQLiteConnection : IDisposable
	{
		const string DateFormat = "yyyy-MM-dd HH:mm:ss.fffffff";
		readonly SqliteConnection _db;
		readonly bool _ticks;

		/// <summary>
		/// Internal in this stub, so a connection is only made through SQLiteConnectionWithLock;
		/// SQLite.Net-PCL's SQLiteConnection has public constructors taking the platform and the
		/// database path.
		/// </summary>
		internal SQLiteConnection(SQLiteConnectionString connectionString)
		{
			_ticks = connectionString.StoreDateTimeAsTicks;
			// No pooling: a closed connection lets go of the file, which a factory reset deletes.
			_db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = connectionString.DatabasePath, Pooling = false }.ToString());
			_db.Open();
		}

		public void Dispose() => _db.Dispose();

		internal void CreateTable(Type type)
		{
			var map = TableMapping.Get(type);
			var columns = map.Columns.Select(c => "\"" + c.Name + "\" " + SqlType(c) + (c.IsPK ? " primary key" + (c.AutoInc ? " autoincrement" : "") + " not null" : ""));
			// A table that already exists is left unchanged here, whereas SQLite.Net-PCL's
			// CreateTable adds the columns the class has gained since.
			Execute("create table if not exists \"" + map.TableName + "\" (" + string.Join(", ", columns) + ")");
		}

		internal int Insert(object obj)
		{
			var map = TableMapping.Get(obj.GetType());
			var columns = map.Columns.Where(c => !c.AutoInc).ToArray();
			int rows = Execute(columns.Length == 0
				? "insert into \"" + map.TableName + "\" default values"
				: "insert into \"" + map.TableName + "\" (" + string.Join(", ", columns.Select(c => "\"" + c.Name + "\"")) + ") values (" + string.Join(", ", columns.Select(c => "?")) + ")",
				columns.Select(c => c.Prop.GetValue(obj)).ToArray());
			var id = ExecuteScalar<long>("select last_insert_rowid()");
			if (map.PK != null && map.PK.AutoInc)
			{
				map.PK.Prop.SetValue(obj, FromDb(id, map.PK.Prop.PropertyType));
			}
			return rows;
		}

		internal int Update(object obj)
		{
			var map = TableMapping.Get(obj.GetType());
			var pk = map.PK ?? throw new NotSupportedException("Cannot update " + map.TableName + ": it has no primary key");
			var columns = map.Columns.Where(c => c != pk).ToArray();
			return Execute("update \"" + map.TableName + "\" set " + string.Join(", ", columns.Select(c => "\"" + c.Name + "\" = ?")) + " where \"" + pk.Name + "\" = ?",
				columns.Select(c => c.Prop.GetValue(obj)).Concat(new[] { pk.Prop.GetValue(obj) }).ToArray());
		}

		internal int Delete(object obj)
		{
			var map = TableMapping.Get(obj.GetType());
			var pk = map.PK ?? throw new NotSupportedException("Cannot delete from " + map.TableName + ": it has no primary key");
			return Execute("delete from \"" + map.TableName + "\" where \"" + pk.Name + "\" = ?", pk.Prop.GetValue(obj));
		}

		internal List<T> Query<T>(string sql, params object[] args) where T : new()
		{
			var map = TableMapping.Get(typeof(T));
			var result = new List<T>();
			using (var cmd = Command(sql, args))
			using (var reader = cmd.ExecuteReader())
			{
				var columns = Enumerable.Range(0, reader.FieldCount).Select(i => map.ByName.TryGetValue(reader.GetName(i), out var c) ? c : null).ToArray();
				while (reader.Read())
				{
					var row = new T();
					for (int i = 0; i < columns.Length; i++)
					{
						if (columns[i] != null)
						{
							columns[i].Prop.SetValue(row, FromDb(reader.GetValue(i), columns[i].Prop.PropertyType));
						}
					}
					result.Add(row);
				}
			}
			return result;
		}

		internal List<T> Table<T>() where T : new() => Query<T>("select * from \"" + TableMapping.Get(typeof(T)).TableName + "\"");

		internal T ExecuteScalar<T>(string sql, params object[] args)
		{
			using (var cmd = Command(sql, args))
			{
				return (T)FromDb(cmd.ExecuteScalar(), typeof(T));
			}
		}

		internal int Execute(string sql, params object[] args)
		{
			using (var cmd = Command(sql, args))
			{
				return cmd.ExecuteNonQuery();
			}
		}

		// Each positional '?' outside quotes becomes the named parameter @pN that Microsoft.Data.Sqlite binds.
		SqliteCommand Command(string sql, object[] args)
		{
			var text = new StringBuilder();
			char quote = '\0';
			int n = 0;
			foreach (char ch in sql)
			{
				if (quote != '\0')
				{
					quote = ch == quote ? '\0' : quote;
				}
				else if (ch == '\'' || ch == '"')
				{
					quote = ch;
				}
				else if (ch == '?')
				{
					text.Append("@p" + ++n);
					continue;
				}
				text.Append(ch);
			}
			var cmd = _db.CreateCommand();
			cmd.CommandText = text.ToString();
			for (int i = 0; i < (args?.Length ?? 0); i++)
			{
				cmd.Parameters.AddWithValue("@p" + (i + 1), ToDb(args[i]));
			}
			return cmd;
		}

		string SqlType(TableMapping.Column column)
		{
			var type = Nullable.GetUnderlyingType(column.Prop.PropertyType) ?? column.Prop.PropertyType;
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
				case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
					return "integer";
				case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
					return "float";
				case TypeCode.String:
					return column.MaxLength.HasValue ? "varchar(" + column.MaxLength + ")" : "varchar";
				case TypeCode.DateTime:
					return _ticks ? "bigint" : "datetime";
			}
			if (type == typeof(byte[]))
			{
				return "blob";
			}
			// Guid and TimeSpan properties throw here, while SQLite.Net-PCL stores them, as text
			// and as ticks.
			throw new NotSupportedException("Don't know about " + type + " (" + column.Prop.DeclaringType.Name + "." + column.Prop.Name + ")");
		}

		object ToDb(object value)
		{
			if (value == null)
			{
				return DBNull.Value;
			}
			switch (Type.GetTypeCode(value.GetType()))
			{
				case TypeCode.Boolean: case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
				case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
					return Convert.ToInt64(value);
				case TypeCode.DateTime:
					var date = (DateTime)value;
					return _ticks ? (object)date.Ticks : date.ToString(DateFormat, CultureInfo.InvariantCulture);
			}
			return value;
		}

		object FromDb(object value, Type type)
		{
			var target = Nullable.GetUnderlyingType(type) ?? type;
			if (value == null || value is DBNull)
			{
				return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
			}
			if (target == typeof(DateTime))
			{
				if (value is string text)
				{
					return DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
						? date : DateTime.Parse(text, CultureInfo.InvariantCulture);
				}
				return new DateTime(Convert.ToInt64(value));
			}
			if (target.IsEnum)
			{
				return Enum.ToObject(target, Convert.ToInt64(value));
			}
			return target.IsInstanceOfType(value) ? value : Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
		}
	}
}
