/*
 * SQLite row that records a cloud playlist path and when it was last checked.
 */
using System;
using SQLite.Net.Attributes;

namespace MelroLix
{
    [SQLite.Net.Attributes.Table("TblCloudPlaylists")]
    public class TblCloudPlaylists
    {
        public TblCloudPlaylists()
        {
        }
        /// <summary>
        /// The database assigns Id on insert.
        /// </summary>
        [SQLite.Net.Attributes.PrimaryKey, SQLite.Net.Attributes.AutoIncrement]
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// Declared as a column of at most 250 characters.
        /// </summary>
        [MaxLength(250)]
        public string CloudPath
        {
            get;
            set;
        }

        public DateTime LastTimeChecked
        {
            get;
            set;
        }


    }
}
