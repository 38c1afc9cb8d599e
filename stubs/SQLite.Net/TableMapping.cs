// Stand-in for SQLite.Net-PCL's table mapping: a class's table name and its stored properties, read
// from the SQLite.Net.Attributes marks ([Table] else the class name, [Column] else the property name).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite.Net.Attributes;

namespace SQLite.Net
{
	/// <summary>
	/// Internal in this stub; SQLite.Net-PCL's TableMapping is public and can be had from a
	/// connection's GetMapping.
	/// </summary>
	internal sealed class TableMapping
	{
		static readonly ConcurrentDictionary<Type, TableMapping> _mappings = new ConcurrentDictionary<Type, TableMapping>();

		internal string TableName { get; }
		internal Column[] Columns { get; }
		internal Column PK { get; }
		internal Dictionary<string, Column> ByName { get; }

		TableMapping(Type type)
		{
			TableName = type.GetCustomAttribute<TableAttribute>()?.Name ?? type.Name;
			Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanRead && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<IgnoreAttribute>() == null)
				.Select(p => new Column(p)).ToArray();
			PK = Columns.FirstOrDefault(c => c.IsPK);
			ByName = new Dictionary<string, Column>(StringComparer.OrdinalIgnoreCase);
			foreach (var c in Columns)
			{
				ByName[c.Name] = c;
			}
		}

		internal static TableMapping Get(Type type) => _mappings.GetOrAdd(type, t => new TableMapping(t));

		internal sealed class Column
		{
			internal Column(PropertyInfo prop)
			{
				Prop = prop;
				Name = prop.GetCustomAttribute<ColumnAttribute>()?.Name ?? prop.Name;
				IsPK = prop.GetCustomAttribute<PrimaryKeyAttribute>() != null;
				AutoInc = prop.GetCustomAttribute<AutoIncrementAttribute>() != null;
				MaxLength = prop.GetCustomAttribute<MaxLengthAttribute>()?.Value;
			}

			internal PropertyInfo Prop { get; }
			internal string Name { get; }
			internal bool IsPK { get; }
			internal bool AutoInc { get; }
			internal int? MaxLength { get; }
		}
	}
}
