// Stand-in for Android.Database of Mono.Android: the cursor a content resolver query returns.
namespace Android.Database
{
	public interface ICursor
	{
		bool MoveToFirst();
		int GetColumnIndex(string columnName);
		string GetString(int columnIndex);
		void Close();
	}

	internal class RowCursor : Java.Lang.Object, ICursor
	{
		readonly string[] _columns;
		readonly string[][] _rows;
		int _position = -1;

		public RowCursor(string[] columns, string[][] rows)
		{
			_columns = columns;
			_rows = rows;
		}

		public bool MoveToFirst()
		{
			_position = 0;
			return _rows.Length > 0;
		}

		public int GetColumnIndex(string columnName)
		{
			return System.Array.IndexOf(_columns, columnName);
		}

		public string GetString(int columnIndex)
		{
			// Before MoveToFirst this throws IndexOutOfRangeException, unlike Android, which
			// throws CursorIndexOutOfBoundsException.
			return _rows[_position][columnIndex];
		}

		public void Close()
		{
		}
	}
}
