// Stand-in for SQLite.Net-PCL's platform types (SQLite.Net.Interop, SQLite.Net.Platform.XamarinAndroid):
// here Microsoft.Data.Sqlite is the platform, so they carry nothing.
namespace SQLite.Net.Interop
{
	public interface ISQLitePlatform
	{
	}
}

namespace SQLite.Net.Platform.XamarinAndroid
{
	public class SQLitePlatformAndroid : SQLite.Net.Interop.ISQLitePlatform
	{
	}
}
