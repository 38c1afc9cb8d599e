// Stand-in for SQLite.Net-PCL's SQLite.Net.Attributes: the marks that map a class to a table.
using System;

namespace SQLite.Net.Attributes
{
	[AttributeUsage(AttributeTargets.Class)]
	public class TableAttribute : Attribute
	{
		public TableAttribute(string name) { Name = name; }
		/// <summary>
		/// Internal in this stub; in SQLite.Net-PCL the attribute's Name is public.
		/// </summary>
		internal string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class ColumnAttribute : Attribute
	{
		public ColumnAttribute(string name) { Name = name; }
		internal string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class MaxLengthAttribute : Attribute
	{
		public MaxLengthAttribute(int length) { Value = length; }
		internal int Value { get; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class PrimaryKeyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Property)]
	public class AutoIncrementAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Property)]
	public class IgnoreAttribute : Attribute { }
}
